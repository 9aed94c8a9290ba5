/*
 * Code-behind for the package selector view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
    public partial class PackageSelectorView : UserControl
    {
        public PackageSelectorView()
        {
            InitializeComponent();
        }
    }
}
