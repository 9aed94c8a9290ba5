/*
 * Finds FB14 service pack files in the FB14ServicePack folder under the common application data
 * folder and turns them into firmware upload inputs. GetFirmware picks a package by the connected
 * drive's control board family. GetMemoryStickPackage picks one by a control board type string.
 * Each uses its own family-to-file-name table. A path is used only if the file exists, and
 * ReadPackageInfo wraps it only when a reader is found and the package info is valid. Each failure
 * along the way gives FirmwareUploadInput.Empty, not null.
 */
namespace FirmwareManager.Common.Providers
{
  using Core.Lib.Interface;
  using System.Collections.Generic;
  using Core.Lib.BaseClass;
  using System.IO.Abstractions;
  using Core.Lib.UnicosLoader.PackageReaders;
  using Core.Lib.UnicosLoader.Models;

  internal class Fb14SupportPackageProvider : IFb14SupportPackageProvider
  {
    private readonly IApplicationFoldersProvider applicationFoldersProvider;
    private readonly IControlBoardAndUnitNameConverter controlBoardAndUnitNameConverter;
    private readonly IFileSystem fileSystem;
    private readonly IPackageReaderSelector packageReaderSelector;

    /// <summary>
    /// Families missing from a table get no package; ZCU_1X and ZCU_1X_2 share one file in both
    /// tables.
    /// </summary>
    private readonly Dictionary<ControlBoardFamily, string> memorySticksServicePacksFileNames = new Dictionary<ControlBoardFamily, string>()
    {
      { ControlBoardFamily.ZCU_1X, "PartitiontableRewrite_ZCU_1x.lp" },
      { ControlBoardFamily.ZCU_1X_2, "PartitiontableRewrite_ZCU_1x.lp" },
      { ControlBoardFamily.BCU_X2, "PartitiontableRewrite_BCU_x2.lp" },
    };

    private readonly Dictionary<ControlBoardFamily, string> servicePackFileNames = new Dictionary<ControlBoardFamily, string>()
    {
      { ControlBoardFamily.ZCU_1X, "ZCU_1x_SP.LP" },
      { ControlBoardFamily.BCU_X2, "BCU_x2_SP.LP" },
      { ControlBoardFamily.ZCU_1X_2, "ZCU_1x_SP.LP" },
    };

    public Fb14SupportPackageProvider(IFileSystem fileSystem, IPackageReaderSelector packageReaderSelector, IControlBoardAndUnitNameConverter controlBoardAndUnitNameConverter, IApplicationFoldersProvider applicationFoldersProvider)
    {
      this.applicationFoldersProvider = applicationFoldersProvider;
      this.controlBoardAndUnitNameConverter = controlBoardAndUnitNameConverter;
      this.fileSystem = fileSystem;
      this.packageReaderSelector = packageReaderSelector;
    }

    public Models.FirmwareUploadInput GetFirmware(IUiDrive drive)
    {
      if (drive == null || drive.DriveProperties == null)
      {
        return Models.FirmwareUploadInput.Empty;
      }

      // The board type string decides the family; a family absent from servicePackFileNames ends
      // as Empty.
      ControlBoardFamily controlBoardFamily = controlBoardAndUnitNameConverter.DecodeControlBoardFamily(drive.DriveProperties.ControlBoardType);
      return ReadPackageInfo(GetServicePackFilePath(controlBoardFamily));
    }

    public Models.FirmwareUploadInput GetMemoryStickPackage(string controlBoardType)
    {
      if (string.IsNullOrEmpty(controlBoardType))
      {
        return Models.FirmwareUploadInput.Empty;
      }

      ControlBoardFamily controlBoardFamily = controlBoardAndUnitNameConverter.DecodeControlBoardFamily(controlBoardType);
      return ReadPackageInfo(GetMemoryStickServicePackFilePath(controlBoardFamily));
    }

    protected internal string GetMemoryStickServicePackFilePath(ControlBoardFamily family)
    {
      // An unknown family gives an empty path, which ReadPackageInfo turns into Empty.
      if (!memorySticksServicePacksFileNames.ContainsKey(family)) return string.Empty;

      return GetPackageFilePath(memorySticksServicePacksFileNames[family]);
    }

    protected internal string GetPackageFilePath(string packageFileName)
    {
      if (string.IsNullOrEmpty(packageFileName)) return string.Empty;
        
      // Example: with ComposerCommonApplicationData "C:\Data" and family BCU_X2, the path is
      // "C:\Data\FB14ServicePack\BCU_x2_SP.LP".
      string applicationDataSubFolder = fileSystem.Path.Combine(applicationFoldersProvider.ComposerCommonApplicationData, "FB14ServicePack");
      string packagePath = fileSystem.Path.Combine(applicationDataSubFolder, packageFileName);
      // A missing file is returned as an empty path, so callers see the same result as for an
      // unknown family.
      if (fileSystem.File.Exists(packagePath))
      {
        return packagePath;
      }

      return string.Empty;
    }

    protected internal string GetServicePackFilePath(ControlBoardFamily family)
    {
      if (!servicePackFileNames.ContainsKey(family)) return string.Empty;
      
      return GetPackageFilePath(servicePackFileNames[family]);      
    }

    private Models.FirmwareUploadInput ReadPackageInfo(string packageFilePath)
    {
      if (string.IsNullOrEmpty(packageFilePath)) return Models.FirmwareUploadInput.Empty;

      // The selector chooses a reader for this path; null means none fits, giving Empty.
      IPackageReader reader = packageReaderSelector.GetReader(packageFilePath);

      if (reader == null)
      {
        return Models.FirmwareUploadInput.Empty;
      }

      LpPackageInfo info = reader.ReadPackageInfo(packageFilePath);
      // Invalid info also gives Empty; a valid result carries both the info and the file path.
      if (LpPackageInfo.IsValid(info) == false)
      {
        return Models.FirmwareUploadInput.Empty;
      }

      return new Models.FirmwareUploadInput(info, packageFilePath);
    }
  }
}
