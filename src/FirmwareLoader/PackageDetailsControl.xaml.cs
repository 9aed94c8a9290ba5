/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
    public partial class PackageDetailsControl : UserControl
    {
        public PackageDetailsControl()
        {
            InitializeComponent();
        }
    }
}
