/*
 * Top-level stages of the firmware loader: reading data, package selection, backup with upload and
 * restore, and summary. Each Description matches its member name.
 */
using System.ComponentModel;

namespace FirmwareManager.FirmwareLoader
{
    public enum FirmwareLoaderState
    {
        [Description("ReadingData")] ReadingData,
        [Description("PackageSelection")] PackageSelection,
        [Description("BackupUploadAndRestore")] BackupUploadAndRestore,
        [Description("Summary")] Summary
    }
}
