/*
 * Code-behind of a WPF user control that only loads its markup.
 */
using System.Windows.Controls;

namespace FirmwareManager.FSO
{
    public partial class FsoCompatibilityInfoControl : UserControl
    {
        public FsoCompatibilityInfoControl()
        {
            InitializeComponent();
        }
    }
}
