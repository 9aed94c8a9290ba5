/*
 * Carries a firmware package and its file path into an upload, with a software set preselected and
 * changeable later.
 */
using System.Linq;
using Core.Lib.UnicosLoader.Models;

namespace FirmwareManager.Common.Models
{
    public class FirmwareUploadInput
    {
        public FirmwareUploadInput(LpPackageInfo package, string path)
        {
            PackageInfo = package;
            Path = path;
            // Preselects the first software set marked IsDefault; the result is null when there is
            // none or when the package is null.
            SelectedSoftwareSet = package != null ? package.SoftwareSets.FirstOrDefault(x => x.IsDefault) : null;
        }

        public static FirmwareUploadInput Empty { get; } = new FirmwareUploadInput(LpPackageInfo.Empty, string.Empty);

        public LpPackageInfo PackageInfo { get; }

        public string Path { get; }

        public SoftwareSetInfo SelectedSoftwareSet { get; set; }
    }
}
