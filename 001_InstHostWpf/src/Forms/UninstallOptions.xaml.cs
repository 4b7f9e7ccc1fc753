/*
 * Lets the user choose what an uninstall removes and passes the choice on through the shared
 * install instruction. Navigation happens only in the continue button handler, which copies each
 * ticked box into the instruction and moves to the installation page.
 */
using System.Windows;
using System.Windows.Controls;
using InstHostWpf.Services;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for UninstallOptions.xaml
    /// </summary>
    public partial class UninstallOptions : Page, IPage
    {
        private PageControl control;

        public UninstallOptions()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets the captions and the PageControl the button needs.
        /// </summary>
        public UninstallOptions(PageControl control) : this()
        {
            this.control = control;
            this.title.Text = LangStrings.WhatYouWantRemove;

            this.deleteAllCheck.Content = LangStrings.DeleteProgramAndSettings;
            this.deleteAllMessage.Text = LangStrings.RemovingProgramAndSavedSettings;
                
            this.deleteFromAppCheck.Content = LangStrings.AppDataSave;
            this.deleteFromAppDataMessage.Text = LangStrings.ChooseIfYouWantKeepSettings;
            this.continueButton.Content = LangStrings.Continue;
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
        /// Unticks both boxes each time the page is prepared.
        /// </summary>
        public void Prepare(object param = null)
        {
            deleteAllCheck.IsChecked = false;
            deleteFromAppCheck.IsChecked = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The flags are only ever set to true here; an unticked box leaves the instruction's
            // earlier value as it is.
            if (deleteFromAppCheck.IsChecked == true) //Removing data
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromAppData = true;
            }

            if (deleteAllCheck.IsChecked == true)
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = true;
            }

            control.NextPage(PageName.InstallationPage);
        }
    }
}
