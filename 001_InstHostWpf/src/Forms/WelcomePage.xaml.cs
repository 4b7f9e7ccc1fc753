/*
 * Runs the installer's first page: it shows the product name, version and license agreement, then
 * chooses the next page from the status that InstructionLoader gave the product. Prepare fills the
 * labels and switches between the install and uninstall layouts, then shrinks the name font until
 * the name fits the label. The Next handler sends Unknown status to an error page (or straight on
 * in silent mode), Uninstall to the installation or uninstall-options page, and every other status
 * to software inspection. In silent mode DoWork ticks the license box and presses Next on the UI
 * thread, or exits when the license was not accepted.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstHostWpf.Services;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page, IPage
    {
        /// <summary>
        /// Navigator used for page changes and error pages; only the constructor that takes it
        /// assigns it, so it stays null after the parameterless constructor alone.
        /// </summary>
        private PageControl control;
        /// <summary>
        /// Page identity, passed as the origin of the error page and written to the log when the
        /// license link is opened.
        /// </summary>
        private PageName id;

        public WelcomePage()
        {
            InitializeComponent();
            nextButton.Content = UserAreaLocalization.Welcome_Button_Next;
            // The license sentence contains the link text; removing it leaves the plain part of
            // the sentence in the run, and the link text goes into the hyperlink below instead.
            LicenseTextRun.Text = UserAreaLocalization.Welcome_TermLicense.Replace(UserAreaLocalization.Welcome_TermLicenseLink, "");
            // Cleared first so the hyperlink holds only the localized link text and not what the
            // markup declared.
            LicenseLink.Inlines.Clear();
            LicenseLink.Inlines.Add(UserAreaLocalization.Welcome_TermLicenseLink);
        }

        /// <summary>
        /// Первоначальные настройки
        /// Вызывается перед визуализацией 
        /// </summary>
        public WelcomePage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.WelcomePage;
        }

        /// <summary>
        /// Returns true only in silent mode, the same condition DoWork acts on.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        /// <summary>
        ///     Кнопка "Next"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var product = InstructionLoader.GetInstance().product;

            // A path given to the silent installer replaces the path InstructionLoader chose, such
            // as the old folder on reinstall.
            if (!string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
            {
                InstructionLoader.GetInstance().ChoosenPath = SilentInstallerService.InputInstallPath;
            }

            // Unknown is the status InstructionLoader sets when another product with the same name
            // is installed and this instruction may not update it.
            if (product.Status == ProductInstructionStatusEnum.Unknown)
            {
                if (SilentInstallerService.IsSilentMode)
                {
                    control.NextPage(PageName.SoftwareInspectionPage, null);
                }
                else
                {
                    // Interactive mode shows a non-repeatable error, but its extra button still
                    // lets the user continue to software inspection.
                    control.ErrorPage(id, new ErrorPageInfo
                    {
                        Title = string.Format(UserAreaLocalization.Common_UI_Error_Title, product.ProductDescription.Name),
                        Message = UserAreaLocalization.Common_UI_Error_Message,
                        IsRepeatable = false,
                        AdditionalButtonName = UserAreaLocalization.Common_UI_Error_Additional_Button_Name,
                        AdditionalButtonAction = (o, args) => { control.NextPage(PageName.SoftwareInspectionPage, null); }
                    });
                }
            }
            else if (product.Status == ProductInstructionStatusEnum.Uninstall)
            {
                // Either custom flag, compared against the exact string "true", makes the
                // uninstall also clear Program Files and skips the options page.
                if (product.GetCustomParam("IsUninstallDeleteFromProgramFiles") == "true" || product.GetCustomParam("IsUninstall_ProgramFilesEmptyAfterClient") == "true")
                {
                    InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = true;
                    control.NextPage(PageName.InstallationPage, null);
                }
                else
                {
                    control.NextPage(PageName.UninstallOptions, null);
                }
            }
            else
            {
                control.NextPage(PageName.SoftwareInspectionPage, null);
            }
        }

        /// <summary>
        /// Обработка визуализации страницы
        /// Здесь все функции, выполняющиеся сразу после открытия страницы
        /// </summary>
        public void Prepare(object param = null)
        {
            var product = InstructionLoader.GetInstance().product;
            productNameLabel.Text = product.ProductDescription.Name;
            // The version line is formatted from the locale and the version string.
            productInfoLabel.Text = string.Format(UserAreaLocalization.Welcome_Version, product.ProductDescription.Locale,
                product.ProductDescription.Version);

            if (product.Status == ProductInstructionStatusEnum.Uninstall)
            {
                nextButton.Content = UserAreaLocalization.Welcome_Button_Uninstall;
                licenseAgree.Visibility = Visibility.Hidden;
                nextButton.IsEnabled = true;
                // The checkbox that normally enables Next is hidden for uninstall, so the button
                // is enabled here and moved to a fixed margin.
                nextButton.Margin = new Thickness(358, 163, 32, 192);
            }
            else
            {
                // The enabled state is not reset here; it follows the license checkbox handler.
                nextButton.Content = UserAreaLocalization.Welcome_Button_Next;
                licenseAgree.Visibility = Visibility.Visible;
            }

            //Задаем размер шрифта, при котором не происходит обрезки текста
            while (IsTextTrimmed())
            {
                // Lowers the size by one unit per pass and measures again, until the measured
                // width no longer exceeds the label width.
                --productNameLabel.FontSize;
            }
        }

        /// <summary>
        /// Measures the label text with the label's current font settings and compares the result
        /// with the label's fixed Width; if Width is unset it is NaN, the comparison is false, and
        /// the loop in Prepare stops at once.
        /// </summary>
        private bool IsTextTrimmed()
        {
            var typeface = new Typeface(productNameLabel.FontFamily,
                productNameLabel.FontStyle, productNameLabel.FontWeight, productNameLabel.FontStretch);
            var formattedText = new FormattedText(
                productNameLabel.Text,
                Thread.CurrentThread.CurrentCulture,
                productNameLabel.FlowDirection,
                typeface,
                productNameLabel.FontSize,
                productNameLabel.Foreground);

            return (formattedText.Width > productNameLabel.Width);
        }

        /// <summary>
        /// Pause and Continue have no work on this page.
        /// </summary>
        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
            //Если бесшумная установка, то нажимаем "Далее" за пользователя
            if (SilentInstallerService.IsSilentMode)
            {
                // Dispatcher.Invoke runs the block synchronously on the page's UI thread, where
                // the checkbox and the click handler must be used.
                Dispatcher.Invoke(() =>
                {
                    if (SilentInstallerService.AcceptLicense)
                    {
                        // Ticks the box as a user would, then runs the same handler as a real Next
                        // click.
                        licenseAgree.IsChecked = true;
                        NextButton_Click(this, new RoutedEventArgs());
                    }
                    else
                    {
                        SilentInstallerService.ExitWithError("The licence agreement was not accepted (/acceptlicense)", false);
                    }
                });
            }
        }

        /// <summary>
        /// Ссылка на лицензионное соглашение
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to open the license link is logged instead of thrown, so the page stays
            // usable.
            try
            {
                Logger.Write("Перешли по ссылке указанной на странице " + id.ToString());
                System.Diagnostics.Process.Start("https://www.vendor.example/en/policy.html");
            }
            catch (Exception ex)
            {
                Logger.Write("Ошибка при открытии ссылки на лицензионное соглашение", ex);
            }
        }

        /// <summary>
        /// Блокируем кнопку, если не установили флаг "Согласен с лицензионным соглашением"
        /// </summary>
        private void LicenseAgree_OnChecked(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) check state counts as not agreed, so Next stays disabled.
            nextButton.IsEnabled = licenseAgree.IsChecked ?? false;
        }
    }
}
