/*
 * Code-behind for a progress user control; its constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace FirmwareManager.Common.Views
{
    public partial class DeterminateProgressControl : UserControl
    {
        public DeterminateProgressControl()
        {
            this.InitializeComponent();
        }
    }
}
