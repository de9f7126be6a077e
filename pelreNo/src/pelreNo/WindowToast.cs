/*
 * Shows desktop notifications through the DevExpress NotificationService, using Windows 8 style
 * toasts where they are available. PushToast shows a title, a text and the current time along with
 * the application icon. When the toast's task completes, a continuation runs the optional action,
 * but only if the user activated the toast.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace pelreNo
{
    public class WindowToast
    {

        public NotificationService service;
        public BitmapImage bitmapImage;
        public WindowToast()
        {
            service = new NotificationService();
            service.ApplicationId = "com.example.launcher";
            service.UseWin8NotificationsIfAvailable = true;
            service.PredefinedNotificationDuration = PredefinedNotificationDuration.Default;
            service.PredefinedNotificationTemplate = NotificationTemplate.ShortHeaderAndTwoTextFields;

            bitmapImage = new BitmapImage(new Uri("/Resources/icon.ico", UriKind.RelativeOrAbsolute));
        }
        public void PushToast(string title, string text,Action resultAction = null)
        {
            // DateTime.Now.ToString() fills the third text field, so the time appears in the
            // current culture's format.
            service.CreatePredefinedNotification(title, text, DateTime.Now.ToString(), bitmapImage).ShowAsync().ContinueWith(resultTask => this.ProcessToastNotificationClicked(resultTask, null, resultAction));
        }
        void ProcessToastNotificationClicked(Task<NotificationResult> resultTask, object parameter, Action resultAction)
        {
             // Any result other than Activated skips the action.
             if (resultTask.Result == NotificationResult.Activated)
             {
                if (resultAction != null)
                  resultAction.Invoke();
             }
        }
    }
}
