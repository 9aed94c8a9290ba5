/*
 * Code-behind of a WPF user control that only loads its markup.
 */
using System.Windows.Controls;

namespace FirmwareManager.FSO
{
    public partial class FsoFirmwareUploadSummaryView : UserControl
    {
        public FsoFirmwareUploadSummaryView()
        {
            InitializeComponent();
        }
    }
}
