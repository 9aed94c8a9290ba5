/*
 * Code-behind that only loads this control's XAML content.
 */
using System.Windows.Controls;

namespace FirmwareManager.FSO
{
    public partial class FsoUpdateInformationView : UserControl
    {
        public FsoUpdateInformationView()
        {
            InitializeComponent();
        }
    }
}
