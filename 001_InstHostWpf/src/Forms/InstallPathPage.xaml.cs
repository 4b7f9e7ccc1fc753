/*
 * Wizard page where the user picks the destination folder, and which then chooses the next page
 * from the product. Prepare fills in the default path and takes the shared validation service.
 * After that, every text change sends the path to the service and either shows an error or enables
 * Continue, depending on the returned state. Continue stores the accepted path in the instruction
 * loader and routes to the external-assemblies, login, registration or installation page. In
 * silent mode DoWork fills the path from the input and presses Continue itself when validation has
 * allowed it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using InstInterface;
using InstHostWpf.Services;
using Microsoft.Win32;

namespace InstHostWpf.Forms
{
    public partial class InstallPathPage : Page, IPage
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Assigned by Prepare, not by the constructor. Until then PathValidation does nothing, and
        /// ConfirmButton_Click would dereference null.
        /// </summary>
        private PathValidationService service;

        public InstallPathPage()
        {
            this.InitializeComponent();
            this.title.Text = CLanguageService.CurrentLanguage.IPPageLabelText;
            this.messageLabel.Text = CLanguageService.CurrentLanguage.IPPageChooseDestinationFolderText;
            this.ChooseButton.Content = CLanguageService.CurrentLanguage.IPPageButtonChooseText;
            this.continueButton.Content = CLanguageService.CurrentLanguage.IPPageButtonContinueText;
        }

        public InstallPathPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.InstallPathPage;
            // The error label starts hidden and appears only when validation reports an incorrect
            // path or too little space.
            this.errorLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Work is requested only in silent mode, where DoWork completes the page without the user.
        /// </summary>
        public bool IsWorkNeeded() => SilentInstallerService.IsSilentMode;

        public void DoWork()
        {
            if (SilentInstallerService.IsSilentMode)
            {
                // Runs on the UI thread because it touches controls. Setting PathLabel.Text fires
                // TextChanged, which validates synchronously, so the IsEnabled check below already
                // reflects the new path.
                this.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                    {
                        this.PathLabel.Text = SilentInstallerService.InputInstallPath;
                    }

                    // If the silent path failed validation, Continue stays disabled and the page
                    // is not advanced.
                    if (this.continueButton.IsEnabled)
                    {
                        this.ConfirmButton_Click(this, new RoutedEventArgs());
                    }
                });
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the path the validation service last received, which PathValidation copied
            // from the text box.
            InstructionLoader.GetInstance().ChoosenPath = this.service.Path;
            var product = InstructionLoader.GetInstance().product;
            var name = product.ProductDescription.Name;
            var status = InstructionLoader.GetInstance().product.Status;

            // A fresh install of a product whose name contains any of these four substrings may go
            // through the external-assemblies page. Every other case, including reinstall and
            // update, takes the else branch.
            if ((name.Contains("Эксперт") || name.Contains("Time") || 
                name.Contains("АРМ") || name.Contains("Generic")) && 
                    status == ProductInstructionStatusEnum.Install)
            {
                // External assemblies are offered only when some registered program folder exists.
                // Otherwise the NoLogin custom parameter equal to "true" picks registration over
                // login.
                if (this.NeedShowEaPage())
                {
                    control.NextPage(PageName.ExternalAssemblies);
                }
                else
                {
                    control.NextPage(product.GetCustomParam("NoLogin") == "true" ? PageName.RegistrationPage : PageName.LoginPage);
                }
            }
            else
            {
                // SkipLoginPage equal to "true" jumps straight to installation and takes
                // precedence over NoLogin.
                if (InstructionLoader.GetInstance().product
                        .GetCustomParam("SkipLoginPage") == "true")
                {
                    control.NextPage(PageName.InstallationPage);
                    return;
                }

                if (product.GetCustomParam("NoLogin") == "true")
                {
                    this.control.NextPage(PageName.RegistrationPage);
                }
                else
                {
                    control.NextPage(PageName.LoginPage);
                }
            }
        }

        /// <summary>
        /// Walks HKCU\Software three key levels deep and returns true at the first InstallPath
        /// folder that exists and holds at least one .exe anywhere below it. Any registry or
        /// file-system exception is logged and treated as false, so the page falls back to the
        /// login or registration route.
        /// </summary>
        private bool NeedShowEaPage()
        {
            try
            {
                foreach (var manufacturerKey in RegistryActions.GetSubKeys(
                    Registry.CurrentUser.OpenSubKey(@"Software\")))
                    foreach (var productKey in RegistryActions.GetSubKeys(manufacturerKey))
                        foreach (var versionKey in RegistryActions.GetSubKeys(productKey))
                        {
                            // Null-conditional access keeps a missing key or value from throwing.
                            // The trailing backslash is appended in every case.
                            var folder = versionKey?.GetValue("InstallPath")?.ToString() + @"\";
                            if (Directory.Exists(folder) && 
                                Directory.GetFiles(folder, "*.exe", SearchOption.AllDirectories).Length != 0)
                            {
                                return true;
                            }
                        }
                return false;
            }
            catch (Exception ex)
            {
                Logger.WriteE(CLanguageService.CurrentLanguage.AnErrorOccuredLogMessage + ex.Message +
                    ". " + CLanguageService.CurrentLanguage.CurrentLocationLogMessage + ex.StackTrace);
                return false;
            }
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write(CLanguageService.CurrentLanguage.OpenFolderDialogLogMessage);
            try
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = CLanguageService.CurrentLanguage.IPPageFolderDialogDescriptionText;

                    // Only an OK result replaces the text, and that replacement triggers
                    // validation through TextChanged.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        this.PathLabel.Text = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while showing the dialog is logged and ends the installer through
                // ExitWithError.
                Logger.Write(CLanguageService.CurrentLanguage.ErrorInFolderDialogLogMessage, ex);
                control.ExitWithError();
            }
        }

        private void PathLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            PathValidation();
        }

        /// <summary>
        /// Maps the service's path state onto the UI. FolderNotFound counts as valid, just like
        /// Correct. Incorrect and NotEnoughMemory each show their own message and disable Continue.
        /// </summary>
        private void PathValidation() 
        {
            // The service is null until Prepare runs, so text changes made earlier are ignored.
            if (service != null)
            {
                this.service.Path = PathLabel.Text;

                switch(this.service.CurrentPathState)
                {
                    case PathState.FolderNotFound:
                    case PathState.Correct:
                        this.errorLabel.Visibility = Visibility.Hidden;
                        this.continueButton.IsEnabled = true;
                        break;
                    case PathState.Incorrect:
                        this.errorLabel.Content = CLanguageService.CurrentLanguage.IPPageLabelErrorTextIncorrect;
                        this.errorLabel.Visibility = Visibility.Visible;
                        this.continueButton.IsEnabled = false;
                        break;
                    case PathState.NotEnoughMemory:
                        this.errorLabel.Content = CLanguageService.CurrentLanguage.IPPageLabelErrorTextNotEnoughMemory;
                        this.errorLabel.Visibility = Visibility.Visible;
                        this.continueButton.IsEnabled = false;
                        break;
                }
            }  
        }

        /// <summary>
        /// This page has no background work to suspend, so pausing and resuming do nothing.
        /// </summary>
        public void Pause() { }
        public void Continue() { }

        public void Prepare(object param = null)
        {
            this.errorLabel.Visibility = Visibility.Hidden;
            // On the first call, the TextChanged fired here arrives before the service is
            // assigned, so validation is skipped at that point.
            this.PathLabel.Text = PathValidationService.DefaultPath;
            this.service = PathValidationService.GetInstance();

            // Continue is disabled first so that the explicit validation call below enables it
            // only for an accepted default path.
            this.continueButton.IsEnabled = false;
            PathValidation();
        }
    }
}
