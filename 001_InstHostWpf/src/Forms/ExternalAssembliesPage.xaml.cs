/*
 * Lets the user pick an earlier installation whose external assemblies are to be copied, or pick
 * nothing. Prepare fills the list with a "do not copy" entry, then adds install folders found in
 * the current user's registry. Confirming stores the chosen folder on the loaded product and moves
 * on. It goes to the registration page when the product's NoLogin parameter is "true", otherwise
 * to the login page. In silent mode it confirms the default entry at once.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using InstInterface;
using InstHostWpf.Services;
using Microsoft.Win32;
using System.Windows.Media;

namespace InstHostWpf.Forms
{
    public partial class ExternalAssembliesPage : Page, IPage
    {
        private PageControl control;
        /// <summary>
        /// A sentinel list entry. Selecting it leaves OldExternalAssembliesPath untouched, so
        /// nothing is copied.
        /// </summary>
        private const string DO_NOT_COPY_ITEM = "Не копировать";

        public ExternalAssembliesPage()
        {
            this.InitializeComponent();
            this.title.Text = CLanguageService.CurrentLanguage.EAPageLabelText;
            this.continueButton.Content = CLanguageService.CurrentLanguage.EAPageButtonContinueText;
            this.messageLabel.Text = CLanguageService.CurrentLanguage.EAPageLabelChooseSourceFolderText;
        }

        /// <summary>
        /// This constructor is the one that sets control. Pages made with the parameterless
        /// constructor cannot navigate.
        /// </summary>
        public ExternalAssembliesPage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {
        }
        public void DoWork()
        {
        }
        public bool IsWorkNeeded()
        {
            return false;
        }
        public void Pause()
        {
        }
        /// <summary>
        /// The list is rebuilt on every call, so entries do not pile up when the page is shown
        /// again.
        /// </summary>
        public void Prepare(object param = null)
        {
            try
            {
                this.Folders.Items.Clear();
                this.Folders.Items.Add(DO_NOT_COPY_ITEM);
                // The sentinel is selected first, so confirming without a choice copies nothing.
                this.Folders.SelectedItem = this.Folders.Items[0];

                // Silent mode skips the registry scan and confirms the sentinel, so the
                // installation moves on with no copy and no wait.
                if(SilentInstallerService.IsSilentMode)
                {
                    this.Button_Click(this, new RoutedEventArgs());
                    return;
                }

                // Walks three key levels under HKCU\Software, taking each subkey as a
                // manufacturer, then a product, then a version, and reads each version key's
                // InstallPath value.
                foreach (var manufacturerKey in RegistryActions.GetSubKeys(
                    Registry.CurrentUser.OpenSubKey(@"Software\")))
                    foreach (var productKey in RegistryActions.GetSubKeys(manufacturerKey))
                        foreach (var versionKey in RegistryActions.GetSubKeys(productKey))
                        {
                            try
                            {
                                // A trailing backslash is appended, so list entries end with a
                                // separator.
                                var folder = versionKey?.GetValue("InstallPath")?.ToString() + @"\";

                                if (Directory.Exists(folder))
                                {
                                    // A folder is listed only if it has an .exe file anywhere
                                    // beneath it, or at least one subfolder. Empty folders are
                                    // left out.
                                    if (Directory.GetFiles(folder, "*.exe", SearchOption.AllDirectories).Length != 0
                                        || Directory.GetDirectories(folder).Length != 0)
                                            this.Folders.Items.Add(folder);
                                }
                            }
                            catch(Exception ex)
                            { 
                                // A failure on one key is logged and skipped, so the other keys
                                // are still scanned.
                                Logger.Write($"Произошла ошибка при проверке директории " +
                                    $"представления реестра {versionKey}", ex);
                            }
                        }

                this.Folders.Focus();
            }
            catch(Exception ex)
            {
                // Any other failure is logged, and the page then skips itself. It moves on the
                // same way a confirmation would, without storing a folder.
                Logger.WriteE(CLanguageService.CurrentLanguage.AnErrorOccuredLogMessage + ex.Message +
                    ". " + CLanguageService.CurrentLanguage.CurrentLocationLogMessage + ex.StackTrace);
                
                if (InstructionLoader.GetInstance().product
                        .GetCustomParam("NoLogin") == "true")
                {
                    this.control.NextPage(PageName.RegistrationPage);
                }
                else
                {
                    this.control.NextPage(PageName.LoginPage);
                }
            }
        }

        /// <summary>
        /// Reads the selection as a string and compares it with the sentinel by value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var product = InstructionLoader.GetInstance().product;
            var selectedFolder = this.Folders.SelectedItem.ToString();

            if (selectedFolder != DO_NOT_COPY_ITEM)
            {
                product.OldExternalAssembliesPath = selectedFolder;
            }

            if (product.GetCustomParam("NoLogin") == "true")
            {
                this.control.NextPage(PageName.RegistrationPage);
            }
            else
            {
                this.control.NextPage(PageName.LoginPage);
            }
        }

        /// <summary>
        /// Only ListItemsContainer entries are recoloured. Plain string entries such as the folder
        /// paths are ignored by the casts.
        /// </summary>
        private void Folders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (var i = 0; i < e.AddedItems.Count; i++)
            {
                (e.AddedItems[i] as ListItemsContainer)?.SetColor(Brushes.White, true);
            }

            for (var i = 0; i < e.RemovedItems.Count; i++)
            {
                (e.RemovedItems[i] as ListItemsContainer)?.SetColor(Brushes.Black, false);
            }
        }
    }
}
