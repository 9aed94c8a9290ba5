/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
  public partial class DeviceDetailsControl: UserControl
  {
    public DeviceDetailsControl()
    {
      this.InitializeComponent();
    }
  }
}
