/*
 * WPF dialog that shows a title and text with up to two captioned buttons, running onOk or
 * onCancel before it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace pelreNo
{
    /// <summary>
    /// URMessageBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class URMessageBox : Window
    {
        /// <summary>
        /// Assigned by the caller after construction and before a click; both may stay null, and
        /// then the buttons just close the window.
        /// </summary>
        public Action onOk { get; set; }
        public Action onCancel { get; set; }
        
        public URMessageBox(string content, string title = "알림", string ok = "확인", string cancel = "취소")
        {
            InitializeComponent();
            lbTitle.Content = title;
            txtContent.Text = content;

            // A null or empty caption hides that button, which gives a one-button or button-less
            // dialog.
            if (string.IsNullOrEmpty(ok))
                btnOk.Visibility = Visibility.Collapsed;
            else
                btnOk.Content = ok;

            if (string.IsNullOrEmpty(cancel))
                btnCancel.Visibility = Visibility.Collapsed;
            else
                btnCancel.Content = cancel;

            btnCancel.Content = cancel;

            btnOk.Click += (s, e) =>
            {
                onOk?.Invoke();
                Close();
            };

            btnCancel.Click += (s, e) =>
            {
                if (onCancel != null)
                {
                    onCancel.Invoke();
                }
                Close();
            };

            // The close button runs onCancel as well, so dismissing the dialog this way counts as
            // cancelling.
            btnClose.Click += (s, e) =>
            {
                onCancel?.Invoke();
                Close();
            };

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
