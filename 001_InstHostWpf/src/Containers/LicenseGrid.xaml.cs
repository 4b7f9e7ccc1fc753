using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    /// <summary>
    /// A list item for a purchase that can be activated.
    /// </summary>
    public partial class LicenseGrid : UserControl
    {
        public LicenseGrid()
        {
            InitializeComponent();
        }
    }
}
