/*
 * Shows an error that another wizard page reports through the page control. SetError stores the
 * report, and the page remembers which page sent it. It offers up to three ways out: try again,
 * which sends the sender's name back to PageControl.NextPage; an optional extra button that runs a
 * handler from the report; and close, which ends the installer with an error. Every change to the
 * controls goes through Dispatcher.Invoke, so callers on any thread can use it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Shows an error. The page queue calls it off the UI thread, so it hands its work to its own
    /// dispatcher.
    /// </summary>
    public partial class ErrorPage : Page, IPage
    {
        /// <summary>
        /// The control is used to navigate away from the page. The info and sender fields hold the
        /// last report, so the button handlers can act on it.
        /// </summary>
        private readonly PageControl control;
        private ErrorPageInfo info;
        private PageName sender;

        public ErrorPage(PageControl control)
        {
            InitializeComponent();
            this.control = control;
        }

        /// <summary>
        /// Clears the last report and hides both optional buttons, so a stale error cannot appear
        /// the next time the page is shown.
        /// </summary>
        public void ResetState()
        {
            Dispatcher.Invoke(() =>
            {
                info = null;
                title.Text = string.Empty;
                message.Text = string.Empty;
                messages.ItemsSource = null;
                additionalButton.Visibility = Visibility.Collapsed;
                repeatButton.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// The error is logged on the calling thread before the UI is updated. Invoke blocks that
        /// thread until the controls have been filled.
        /// </summary>
        public void SetError(ErrorPageInfo info, PageName sender)
        {
            Logger.Write($"Error page from {sender}: {info.Title} {info.Message}", Logger.MessageStatus.Error);
            Dispatcher.Invoke(() =>
            {
                this.info = info;
                this.sender = sender;
                title.Text = info.Title;
                message.Text = info.Message;
                // The list is filled only when IsManyMessages is set. Otherwise any Messages are
                // ignored.
                messages.ItemsSource = info.IsManyMessages ? info.Messages : null;
                repeatButton.Visibility = info.IsRepeatable ? Visibility.Visible : Visibility.Collapsed;
                additionalButton.Content = info.AdditionalButtonName;
                additionalButton.Visibility = info.AdditionalButtonAction != null ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// The page has no background step, so its DoWork and lifecycle methods do nothing.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return false;
        }

        public void DoWork()
        {
        }

        public void Prepare(object param = null)
        {
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        /// <summary>
        /// This sends the page queue back to the page that reported the error, so that page runs
        /// its step again.
        /// </summary>
        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            control.NextPage(this.sender);
        }

        private void AdditionalButton_Click(object sender, RoutedEventArgs e)
        {
            // If the page has been reset, info is null and the click does nothing. The handler
            // receives the button as its sender.
            info?.AdditionalButtonAction?.Invoke(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            control.ExitWithError();
        }

        /// <summary>
        /// Opens the link in the system's default handler. A failure is only logged, so the page
        /// stays open.
        /// </summary>
        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logger.Write("The link could not be opened", ex);
            }
        }
    }
}
