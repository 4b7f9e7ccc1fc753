/*
 * Shows a localized dialog asking whether to leave the installer, taking the title, question and
 * button captions from the current language; a true dialog result means the user confirmed.
 */
using System.Windows;
using InstInterface;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
    public partial class ExitConfirm : Window
    {
        public ExitConfirm()
        {
            InitializeComponent();
            this.Question.Text = $"{CLanguageService.CurrentLanguage.Page12LabelQuestionText}?";
            this.YesButton.Content = $"{CLanguageService.CurrentLanguage.Page12ButtonYesText}";
            this.NoButton.Content = $"{CLanguageService.CurrentLanguage.Page12ButtonNoText}";
            this.Title = $"{CLanguageService.CurrentLanguage.Page12WindowTitleText}";
        }


        /// <summary>
        /// Runs the parameterless constructor first, then replaces only the question with the
        /// uninstall wording, so the title and buttons stay the same.
        /// </summary>
        public ExitConfirm(bool isUninstallMod = false) : this()
        {
            if (isUninstallMod)
            {
                this.Question.Text = CLanguageService.CurrentLanguage.Page12LabelUninstallQuestionText;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
