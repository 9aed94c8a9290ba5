/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    ///     Interaction logic for PackageSoftwareSetsControl.xaml
    /// </summary>
    public partial class PackageSoftwareSetsControl : UserControl
    {
        public PackageSoftwareSetsControl()
        {
            InitializeComponent();
        }
    }
}
