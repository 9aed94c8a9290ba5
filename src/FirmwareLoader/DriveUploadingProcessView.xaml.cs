/*
 * Code-behind for a WPF user control whose constructor loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FirmwareManager.FirmwareLoader
{
    public partial class DriveUploadingProcessView : UserControl
    {
        public DriveUploadingProcessView()
        {
            InitializeComponent();
        }
    }
}
