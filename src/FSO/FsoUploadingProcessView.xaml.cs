/*
 * Code-behind that only loads this control's XAML content.
 */
using System.Windows.Controls;

namespace FirmwareManager.FSO
{
    public partial class FsoUploadingProcessView : UserControl
    {
        public FsoUploadingProcessView()
        {
            InitializeComponent();
        }
    }
}
