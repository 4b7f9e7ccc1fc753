/*
 * Main installer window: it loads the instruction loader and creates the page controller, closing
 * itself if either step throws. Closing on any page other than success or error pauses the current
 * page and asks for confirmation. The result then keeps the window open, marks an install as
 * aborted by the user, or lets the window close. In silent hidden mode, the window hides and
 * leaves the taskbar whenever its state or visibility changes.
 */
using System;
using System.ComponentModel;
using System.Windows;

using InstHostWpf.Services;
using InstInterface;

namespace InstHostWpf.Forms
{
	public partial class InstallationWindow : Window
	{
        private PageControl control;

        private InstructionLoader instructionLoader;
        public AuthorizationService authorizationService;

        public InstallationWindow()
        {
            this.InitializeComponent();
            try
            {
                Logger.Write(CLanguageService.CurrentLanguage.CreateInstructionLoaderMessage);

                this.instructionLoader = InstructionLoader.GetInstance();
            }
            catch (Exception ex)
            {
                Logger.Write(CLanguageService.CurrentLanguage.InstructionLoaderErrorMessage, ex);
                // Close is requested, but the constructor continues and still tries to create the
                // page control.
                this.Close();
            }
            try
            {
                Logger.Write(CLanguageService.CurrentLanguage.CreatePageControlMessage);

                this.control = new PageControl(this, this.Dispatcher);
            }
            catch (Exception ex)
            {
                Logger.Write(CLanguageService.CurrentLanguage.PageControlErrorMessage, ex);
                this.Close();
            }
        }

        public bool IsSuccessInstall { get; set; }

        private void InstallationWindow_Closing(object sender, CancelEventArgs e)
        {
            // Compared with the dialog result; a false or null result cancels the close.
            bool isExitConfirmed = true;

            // Without a page control (its construction failed) the window just closes.
            if (this.control != null &&
                this.control.CurrentPageName != PageName.SuccessPage &&
                this.control.CurrentPageName != PageName.ErrorPage )
            {
                var isUninstallMod = false;

                if (InstructionLoader.GetInstance().product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    isUninstallMod = true;
                }

                var exitConfirm = new ExitConfirm(isUninstallMod) { Owner = this };

                // Pausing before the modal dialog blocks the installation page's progress reports
                // until Continue below, which runs for every outcome.
                this.control.CurrentPage.Pause();
				var confirmationResult = exitConfirm.ShowDialog();
				if (confirmationResult.HasValue && confirmationResult.Value == isExitConfirmed)
				{
                    // A confirmed exit during an install, reinstall or update flags the abort and
                    // cancels the close. InstallProcessDone then shows the cancellation message if
                    // the run reports failure. A confirmed exit on other pages, or during
                    // uninstall, lets the window close.
                    if (this.control.CurrentPage is InstallationPage installationPage &&
                        InstructionLoader.GetInstance().product.Status != ProductInstructionStatusEnum.Uninstall)
                    {
					    Logger.Write(CLanguageService.CurrentLanguage.CancelByUserMessage);
					    installationPage.IsAbortedByUser = true;
					    e.Cancel = true;
                    }
				}
				else
                {
                    e.Cancel = true;
                }
                    
                this.control.CurrentPage.Continue();
            }
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // In silent hidden mode, every state change hides the window.
            if (SilentInstallerService.IsSilentMode && SilentInstallerService.IsHiddenWindow)
            {
                this.Hide();
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // In silent hidden mode, each visibility change minimizes the window and removes it
            // from the taskbar.
            if (SilentInstallerService.IsSilentMode && SilentInstallerService.IsHiddenWindow)
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }
    }
}
