/*
 * Wizard page that runs the product's install, reinstall, update or uninstall actions and shows
 * progress and rollback. Prepare reads the product status to set the target path, the uninstall
 * mode and the captions. DoWork registers the product under the current user's registry, runs the
 * product's actions on a separate thread and waits for that thread to finish. ReportProgress,
 * InstallProcessError and InstallProcessDone update the bar, start a rollback and move to the
 * success or error page. Pause and Continue gate ReportProgress through a reset event, so progress
 * halts while the exit dialog is open.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstHostWpf.Services;
using InstInterface;
using Microsoft.Win32;

namespace InstHostWpf.Forms
{
    public partial class InstallationPage : Page, IPage, IProductInstallInstructionProcessor
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Set by the first InstallProcessError after Prepare, so a second error report does not
        /// start another rollback.
        /// </summary>
        private bool abortPending;

        public InstallationPage()
        {
            this.InitializeComponent();
            this.messageLabel.Text = CLanguageService.CurrentLanguage.InstallationPageInstallingWaitText;
            this.errorType = CLanguageService.CurrentLanguage.ErrorText;
            this.reverseType = CLanguageService.CurrentLanguage.RollingbackText;
        }

        public InstallationPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.InstallationPage;
        }

        public string InstallPath { get; set; }

        public string ChosenPath { get; set; }

        public bool IsAbortedByUser { get; set; }

        public bool IsWorkNeeded() => true;

        /// <summary>
        /// Assigned in DoWork. InstallProcessError, SendErrorMessage and ResetState read it, so
        /// they rely on DoWork having run.
        /// </summary>
        private IProductInstallInstruction product;
        public AuthorizationService authorizationService;
        /// <summary>
        /// Written only by InstallProcessDone. DoWork reads it after the worker thread finishes to
        /// decide whether to mark the product installed and create shortcuts.
        /// </summary>
        private bool isSuccess;

        /// <summary>
        /// Detail text from the last InstallProcessError, shown on the error page when
        /// InstallProcessDone reports a failure that was not a user abort.
        /// </summary>
        private string lastErrorMessage;

        /// <summary>
        /// Chosen by Prepare: errorType goes into the error page title and reverseType into the
        /// rollback caption. Uninstall switches both to removal wording.
        /// </summary>
        private string errorType;
        private string reverseType;

        private bool uninstallMode;

        private Thread installThread;
        /// <summary>
        /// Starts signalled, so ReportProgress passes through until Pause resets it.
        /// </summary>
        private readonly ManualResetEventSlim notPaused = new ManualResetEventSlim(true);

        public void DoWork()
        {
            this.product = InstructionLoader.GetInstance().product;
            RegistryKey regKey = null;

            try
            {
                // Регистрируем продукт
                var path = $@"Software\{this.product.ProductDescription.Manufacturer}\{this.product.ProductDescription.Locale}\{this.product.ProductDescription.Name}\{this.product.ProductDescription.Version}";
                // Opens HKCU\Software\Manufacturer\Locale\Name\Version for writing; the result is
                // null when the key does not exist yet.
                regKey = Registry.CurrentUser.OpenSubKey(path, true);

                // Uninstall neither creates the key nor adds a license, so regKey may stay null.
                // The later writes need a successful run that is not an uninstall.
                if (uninstallMode)
                {
                    Logger.Write(CLanguageService.CurrentLanguage.SkipRegistrationMessage);
                }
                else
                {
                    if (regKey == null)
                        regKey = Registry.CurrentUser.CreateSubKey(path);

                    // Installed is written false before the actions run and switched to true only
                    // after success, so a failed run leaves the key marked as not installed.
                    regKey.SetValue("Installed", false);
                    Logger.Write(CLanguageService.CurrentLanguage.RegisterMessage);
                    // Adds the authorized license to the product's list; ResetState clears the
                    // list after a failed run.
                    product.Licenses.Add(AuthorizationService.GetInstance().ProductLicense);
                }
                // Start followed by Join makes DoWork block until the product's actions return, so
                // isSuccess is read only afterwards.
                installThread = new Thread(product.DoActions);
                installThread.Start();
                installThread.Join();

                if (!uninstallMode && this.isSuccess)
                {
                    // For a reinstall, the handle is closed and the key is reopened by path before
                    // Installed is written.
                    if (product.Status == ProductInstructionStatusEnum.Reinstall)
                    {
                        regKey.Close();
                        regKey = Registry.CurrentUser.OpenSubKey(path, true);
                    }

                    regKey.SetValue("Installed", true);

                    ProductShortcut.CreateShortcuts(product, this, product.ProductShortcuts);
                }
            }
            catch (Exception ex)
            {
                // The first argument is only the log message: uninstall logs the recovery text and
                // other modes log the general error text. The error page is not repeatable.
                string type;
                if (uninstallMode)
                {
                    type = CLanguageService.CurrentLanguage.ProcessWillBeRecoveredText;
                }
                else
                {
                    type = CLanguageService.CurrentLanguage.ErrorText;
                }
                SendErrorMessage(type, ex.Message, false, ex);
            }
            finally
            {
                // Runs on both success and failure. regKey is null when uninstalling a product
                // that was never registered.
                regKey?.Close();
                regKey?.Dispose();
            }
        }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            // Install and rollback wait here while the exit confirmation is open.
            this.notPaused.Wait();
            // BeginInvoke queues the update without waiting for the UI thread. progressState goes
            // straight into ProgressBar.Value, so it must lie in the bar's range.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ProgressBar.Value = progressState;
            }));
        }

        public void InstallProcessError(string errorTitile, string errorMessage)
        {
            // Only the first error after Prepare is handled; later reports return at once.
            if (this.abortPending) return;  

            this.abortPending = true;

            try
            {
                // Example: title "Copy failed" with message "Access denied" becomes "Copy failed"
                // + DetailsText + "Access denied". An empty message leaves just the title.
                var completeMessage = errorTitile +
                    (string.IsNullOrEmpty(errorMessage)
                        ? string.Empty
                        : CLanguageService.CurrentLanguage.DetailsText + errorMessage);

                Logger.Write(CLanguageService.CurrentLanguage.RollingbackText);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Logger.Write(CLanguageService.CurrentLanguage.FatalErrorOccuredText + completeMessage,
                        Logger.MessageStatus.Error);
                    Logger.Write(CLanguageService.CurrentLanguage.SendingFeedbackMessageText);

                    // Turns the bar red during rollback; ResetState restores the blue brush.
                    this.ProgressBar.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xDA, 0x47, 0x2F));

                    var desc = this.product.ProductDescription;
                    this.productInfoLabel.Text = string.Format(CLanguageService.CurrentLanguage.RollingbackProductInfoText,
                        this.reverseType, desc.Name, desc.Locale, desc.Version);  //выводим информацию об откатываемом продукте

                    // The rollback runs on its own thread rather than on the UI thread that
                    // executes this callback.
                    new Thread(product.RollbackActions).Start();

                    this.lastErrorMessage = completeMessage;
                }));
            }
            catch (Exception ex)
            {
                // If building the message or queuing the work throws, the error page reports that
                // recovery failed.
                SendErrorMessage(CLanguageService.CurrentLanguage.RecoveryProcessFailedText, ex.Message, false, ex);
            }
        }

        /// <summary>
        /// Success goes to SuccessPage. Failure goes to the error page, which is repeatable only
        /// when the user aborted. ResetState then clears the licenses and the progress display.
        /// </summary>
        public void InstallProcessDone(bool isSuccess)
        {
            this.isSuccess = isSuccess;

            if (isSuccess)
            {
                control.NextPage(PageName.SuccessPage);
            }
            else
            {
                if (!this.IsAbortedByUser)
                {
                    SendErrorMessage(CLanguageService.CurrentLanguage.ErrorText, this.lastErrorMessage, false);
                }
                else
                {
                    SendErrorMessage(CLanguageService.CurrentLanguage.ErrorText, 
                        CLanguageService.CurrentLanguage.InstallationCancelledText, true);
                }
                ResetState();
            }
        }

        private void SendErrorMessage(string loggerMessage, string errorMessage,
            bool isRepeatable, Exception exception = null)
        {
            Logger.Write(loggerMessage, exception);
            control.ErrorPage(this.id, new ErrorPageInfo
            {
                Title = string.Format(CLanguageService.CurrentLanguage.ErrorMessageTitle,
                    this.errorType, this.product.ProductDescription.Name),
                Message = errorMessage,
                IsRepeatable = isRepeatable,
            });
        }

        public void ResetState()
        {
            this.IsAbortedByUser = false;
            // Removes the license that DoWork added, so the next DoWork starts with an empty list.
            this.product.Licenses.Clear();

            var description = product.ProductDescription;
            // Invoke waits until the UI thread has applied the reset, unlike the BeginInvoke calls
            // elsewhere.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressBar.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x46, 0x8C, 0xD2));
                this.ProgressBar.Value = 0;

                this.productInfoLabel.Text = string.Format(CLanguageService.CurrentLanguage.ProductInfoText,
                    description.Name, description.Locale, description.Version);
            }));
        }


        /// <summary>
        /// Pause resets the event so the next ReportProgress call blocks; Continue sets it and
        /// releases waiting threads.
        /// </summary>
        public void Pause() => this.notPaused.Reset();

        public void Continue() => this.notPaused.Set();


        /// <summary>
        /// Clears the abort flags for a fresh run and picks path and mode from the product status.
        /// Any failure is logged and ends the installer.
        /// </summary>
        public void Prepare(object param = null)
        {
            this.abortPending = false;
            this.IsAbortedByUser = false;

            try
            {
                this.authorizationService = AuthorizationService.GetInstance();

                var product = InstructionLoader.GetInstance().product;
                this.authorizationService.CurrentProduct = product;

                var description = product.ProductDescription;
                this.productInfoLabel.Text = string.Format(CLanguageService.CurrentLanguage.ProductInfoText,
                    description.Name, description.Locale, description.Version);
                
                if (product.Status == ProductInstructionStatusEnum.Install)
                {
                    // Install takes the validated path from the path page; reinstall takes the
                    // path stored in the instruction loader.
                    this.InstallPath = PathValidationService.GetInstance().Path;
                    this.uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.Reinstall)
                {
                    this.InstallPath = InstructionLoader.GetInstance().ChoosenPath;
                    this.uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    this.productInfoLabel.Text = string.Format(CLanguageService.CurrentLanguage.UninstallProductInfoText,
                        description.Name, description.Locale, description.Version);
                    this.errorType = CLanguageService.CurrentLanguage.ProcessWillBeRecoveredText;
                    this.reverseType = CLanguageService.CurrentLanguage.RemovingText;
                    this.uninstallMode = true;
                }
                else if (product.Status == ProductInstructionStatusEnum.Update &&
                    !string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                {
                    // Update sets only InstallPath, and only when a silent input path was given.
                    // The uninstall mode and the captions keep their earlier values.
                    this.InstallPath = InstructionLoader.GetInstance().ChoosenPath;
                }

                // Shrinks the font by one unit at a time until the caption fits. If Width is NaN
                // the comparison is false, so no shrinking happens.
                while (this.IsTextTrimmed())
                {
                    this.productInfoLabel.FontSize--;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message, ex);
                control.ExitWithError();
            }
        }

        /// <summary>
        /// Measures the label text with the label's own typeface, size and the current culture,
        /// then compares the unclipped width with the label's Width.
        /// </summary>
        private bool IsTextTrimmed()
        {
            var typeface = new Typeface(
                this.productInfoLabel.FontFamily,
                this.productInfoLabel.FontStyle,
                this.productInfoLabel.FontWeight,
                this.productInfoLabel.FontStretch);

            var formattedText = new FormattedText(
                this.productInfoLabel.Text,
                Thread.CurrentThread.CurrentCulture,
                this.productInfoLabel.FlowDirection,
                typeface,
                this.productInfoLabel.FontSize,
                this.productInfoLabel.Foreground);

            return formattedText.Width > this.productInfoLabel.Width;
        }
    }
}
