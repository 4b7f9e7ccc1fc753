using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    /// <summary>
    /// A list item for an installed version that can be updated: its name and its folder.
    /// </summary>
    public partial class UpdateControl : UserControl
    {
        public UpdateControl()
        {
            InitializeComponent();
        }
    }
}
