/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    ///     Interaction logic for CompatibilityInfoControl.xaml
    /// </summary>
    public partial class CompatibilityInfoControl : UserControl
    {
        public CompatibilityInfoControl()
        {
            InitializeComponent();
        }
    }
}
