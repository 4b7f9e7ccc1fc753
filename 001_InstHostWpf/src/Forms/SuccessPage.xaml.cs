/*
 * Ends the installer after a finished install, update or uninstall. Prepare reads the shared
 * install instruction, picks captions by its status and logs old and new versions. The start
 * button then launches the product's after-run program unless the run was an uninstall, and exits
 * the process either way. In silent mode IsWorkNeeded returns true and DoWork exits at once with
 * code 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using InstHostWpf.Services;
using InstInterface;
using System.IO;

namespace InstHostWpf.Forms
{
    /// <summary>
    ///     Interaction logic for SuccessPage.xaml
    /// </summary>
    public partial class SuccessPage : Page, IPage
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Set only by Prepare; a status outside the listed cases keeps its earlier value and the
        /// captions set before.
        /// </summary>
        private bool isUninstallState;
        private IProductInstallInstruction product;

        public SuccessPage()
        {
            InitializeComponent();

            FirstLineRun.Text = LangStrings.InstallationComplete;
            SecondLineRun.Text = LangStrings.Wait3SecondsSuccess;
            StartButton.Content = LangStrings.LaunchProgram;
        }

        public SuccessPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.SuccessPage;
        }

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public void DoWork()
        {
            Logger.Write("Success page: closing....");
            Environment.Exit(0);
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isUninstallState)
                {
                    Logger.Write($"Success page: running potenial after process...");

                    var afterProgram = product.GetRunAfterProcess();
                    if(afterProgram?.Path != null)
                    {
                        // The working directory is the program's folder; GetDirectoryName returns
                        // null for a root path, and then the default working directory is kept.
                        var wd = Path.GetDirectoryName(afterProgram.Path);
                        var info = new ProcessStartInfo(afterProgram.Path);
                        if (!string.IsNullOrEmpty(wd))
                            info.WorkingDirectory = wd;
                        Process.Start(info);
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Write("Success page: error while running potential after program", error);
            }

            // Runs even when launching failed, since the catch only logs; the installer exits with
            // code 0 here in every case.
            Environment.Exit(0);
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
            // Must run before the start button is used, since the click handler reads product.
            product = InstructionLoader.GetInstance().product;
            productName.Text = product.ProductDescription.Name;

            switch (product.Status)
            {
                case ProductInstructionStatusEnum.Install:
                case ProductInstructionStatusEnum.Unknown:
                case ProductInstructionStatusEnum.Update:
                case ProductInstructionStatusEnum.Reinstall:
                    isUninstallState = false;
                    FirstLineRun.Text = LangStrings.InstallationComplete;
                    SecondLineRun.Text = LangStrings.Wait3SecondsSuccess;
                    StartButton.Content = LangStrings.LaunchProgram;
                    // Only the success statuses report a page open to MetricService; Uninstall
                    // does not.
                    MetricService.OpenPage();
                    break;

                case ProductInstructionStatusEnum.Uninstall:
                    isUninstallState = true;
                    FirstLineRun.Text = LangStrings.UninstallationComplete;
                    SecondLineRun.Text = LangStrings.UninstallationComplete2;
                    StartButton.Content = LangStrings.Close;
                    break;
            }

            // UpdatedProduct may be null, and then the New lines print empty values.
            Logger.Write(String.Join(Environment.NewLine,
                $"Success page [{product.Status}]",
                $" - Name: { product.ProductDescription.Name }",
                $" - Old - Version: { product.ProductDescription.Version }",
                $" - Old - BuildId: { product.ProductDescription.BuildId }",
                $" - New - Version: { product.UpdatedProduct?.Version }",
                $" - New - BuildId: { product.UpdatedProduct?.BuildId }"));
        }
    }
}
