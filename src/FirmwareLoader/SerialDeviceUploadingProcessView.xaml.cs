/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace FirmwareManager.FirmwareLoader
{
  public partial class SerialDeviceUploadingProcessView : UserControl
  {
    public SerialDeviceUploadingProcessView()
    {
      this.InitializeComponent();
    }
  }
}
