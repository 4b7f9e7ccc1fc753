/*
 * User control that loads its layout and sets its label to the localized "installing" caption.
 */
using System.Windows;
using System.Windows.Controls;
using InstInterface;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
	public partial class InstallGrid : UserControl
	{
        public InstallGrid()
        {
            this.InitializeComponent();
            this.InstallLabel.Content = CLanguageService.CurrentLanguage.IGridInstallingText;
        }
    }
}
