// Stand-in for the DevExpressMvvm package, which no registry here serves: only what WindowToast
// calls. A plain stand-in for a Windows toast: ShowAsync writes the notification's texts to the
// console and answers NotificationResult.TimedOut, a toast that nobody clicked.
using System;
using System.Threading.Tasks;

namespace DevExpress.Mvvm
{
    public enum NotificationResult
    {
        Activated,
        TimedOut
    }

    public interface INotification
    {
        Task<NotificationResult> ShowAsync();
    }
}

namespace DevExpress.Mvvm.UI
{
    public enum PredefinedNotificationDuration
    {
        Default
    }

    public enum NotificationTemplate
    {
        ShortHeaderAndTwoTextFields
    }

    public class NotificationService
    {
        public string ApplicationId { get; set; }
        public bool UseWin8NotificationsIfAvailable { get; set; }
        public PredefinedNotificationDuration PredefinedNotificationDuration { get; set; }
        public NotificationTemplate PredefinedNotificationTemplate { get; set; }

        public INotification CreatePredefinedNotification(string text1, string text2, string text3, object image = null)
        {
            return new ConsoleNotification { texts = new[] { text1, text2, text3 } };
        }

        class ConsoleNotification : INotification
        {
            public string[] texts;

            public Task<NotificationResult> ShowAsync()
            {
                Console.WriteLine(string.Join(" | ", texts));
                return Task.FromResult(NotificationResult.TimedOut);
            }
        }
    }
}
