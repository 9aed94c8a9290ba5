/*
 * Code-behind that only loads this control's XAML content.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
    public partial class FirmwareMetadataControl : UserControl
    {
        public FirmwareMetadataControl()
        {
            InitializeComponent();
        }
    }
}
