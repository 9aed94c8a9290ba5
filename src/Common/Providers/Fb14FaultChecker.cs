/*
 * Works out whether a drive still needs the FB14 service pack. It combines what a software
 * compatibility database records for the drive's firmware with, for one memory chipset, an
 * indicator file read from the drive. ReadStatus first rules out missing or disconnected drives
 * and then runs the firmware check, which splits by product family. DCS880 and DCT880 drives use a
 * single loose lookup; all others try a strict lookup, then a loose lookup on the loading package,
 * and finally a version threshold. Only a NotInstalled firmware result goes on to the chipset and
 * file checks. IsFb14Active is true exactly when ReadStatus gives NotInstalled.
 */
namespace FirmwareManager.Common.Providers
{
  using System;
  using Core.Interfaces;
  using Core.Lib.Events.ServicePack;
  using Core.Lib.SwCompatibility.Interfaces;
  using SwCompatibility.DbModels;
  using Core.Lib.Interface;
  using SwCompatibility.Interfaces;

  internal class Fb14FaultChecker : IFb14FaultChecker, IDisposable
  {
    private const string dcsDrivesFamily = "DCS880";
    private const string dctDrivesFamily = "DCT880";
    /// <summary>
    /// Read from the drive; any non-null content, even empty, counts as the file being present.
    /// </summary>
    private const string fb14ServicePackIndicatorName = "FB14SP.txt";
    /// <summary>
    /// Compared against major and minor only, in CheckStatusByFirmwareForACS880.
    /// </summary>
    private static readonly Version fb14FixDriveFirmware = new Version(2, 71);
    private bool disposedValue;
    private IDriveFileSystem driveFileSystem;
    private ISwCompatibilityDBReader swCompatibilityDBReader;
    private ISwVersionParser swVersionParser;

    public Fb14FaultChecker(ISwVersionParser swVersionParser, IDriveFileSystem driveFileSystem, ISwCompatibilityDBReader swCompatibilityDBReader)
    {
      this.swCompatibilityDBReader = swCompatibilityDBReader;
      this.driveFileSystem = driveFileSystem;
      this.swVersionParser = swVersionParser;
    }

    public void Dispose()
    {
      Dispose(true);
    }

    public bool IsFb14Active(IUiDrive drive)
    {
      return ReadStatus(drive) == ServicePackStatus.NotInstalled;
    }

    public ServicePackStatus ReadStatus(IUiDrive drive)
    {
      if (drive == null)
      {
        return ServicePackStatus.NotOnCustomDrive;
      }

      if (drive.DriveProperties == null ||
         drive.IsConnected == false)
      {
        return ServicePackStatus.NotOnCustomDrive;
      }

      ServicePackStatus firmwareBasedStatus = CheckStatusByFirmware(drive);
      if (firmwareBasedStatus != ServicePackStatus.NotInstalled)
      {
        return firmwareBasedStatus;
      }

      // Any other chipset reports Installed even though the firmware check said NotInstalled; only
      // FEROX_2_REV_0 goes on to the file check.
      if (drive.DriveProperties.MemoryChipsetType != MemoryChipsetType.FEROX_2_REV_0)
      {
        return ServicePackStatus.Installed;
      }

      string servicePackIndicatorContent = driveFileSystem.ReadFileContent(drive.Channel, drive.DriveNode, fb14ServicePackIndicatorName);

      // An existing indicator file on an otherwise unfixed drive is reported as InProgress.
      if (servicePackIndicatorContent != null) return ServicePackStatus.InProgress;

      return ServicePackStatus.NotInstalled;
    }

    protected virtual void Dispose(bool disposing)
    {
      // disposedValue turns a second call into a no-op, and the fields are nulled so this instance
      // no longer holds the disposed objects.
      if (!disposedValue)
      {
        if (disposing)
        {
          if (swCompatibilityDBReader != null)
          {
            swCompatibilityDBReader.Dispose();
            swCompatibilityDBReader = null;
          }

          if (driveFileSystem != null)
          {
            driveFileSystem.Dispose();
            driveFileSystem = null;
          }

          swVersionParser = null;
        }

        disposedValue = true;
      }
    }

    private ServicePackStatus CheckStatusByFirmware(IUiDrive drive)
    {
      if (string.Equals(drive.DriveProperties.ProductFamily, dcsDrivesFamily, StringComparison.OrdinalIgnoreCase) ||
          string.Equals(drive.DriveProperties.ProductFamily, dctDrivesFamily, StringComparison.OrdinalIgnoreCase))
      {
        return CheckStatusByFirmwareForDCS880(drive);
      }

      // Every other family, including a null or empty one, takes the ACS880 path.
      return CheckStatusByFirmwareForACS880(drive);
    }

    private ServicePackStatus CheckStatusByFirmwareForACS880(IUiDrive drive)
    {
      // The strict lookup on the exact system software version comes first; any database hit
      // decides the result.
      bool? isFirmwareFixed = IsFirmwareContainsFix(drive.DriveProperties.SystemSoftwareVersion, strict: true);
      if (isFirmwareFixed.HasValue)
      {
        return isFirmwareFixed.Value == false ? ServicePackStatus.NotInstalled : ServicePackStatus.Installed;
      }

      // The fallback uses the loading package version with the loose lookup.
      isFirmwareFixed = IsFirmwareContainsFix(drive.DriveProperties.LoadingPackageVersion, strict: false);
      if (isFirmwareFixed.HasValue)
      {
        return isFirmwareFixed.Value == false ? ServicePackStatus.NotInstalled : ServicePackStatus.Installed;
      }

      Version loadedFirmwareVersion = swVersionParser.ParseVersion(drive.DriveProperties.SystemSoftwareVersion);

      if (loadedFirmwareVersion == null) return ServicePackStatus.NotOnCustomDrive;
      // A type that is not in the database gives NotOnCustomDrive, even when the version parses.
      if (HasRegisteredType(drive.DriveProperties.SystemSoftwareVersion) == false) return ServicePackStatus.NotOnCustomDrive;
      
      // Build and revision are dropped, and Version compares each part numerically. Example:
      // 2.70.9 becomes 2.70 < 2.71, giving NotInstalled; 2.8 has minor 8 < 71, also NotInstalled;
      // 3.0 gives Installed.
      if (new Version(loadedFirmwareVersion.Major, loadedFirmwareVersion.Minor) < fb14FixDriveFirmware) return ServicePackStatus.NotInstalled;
      return ServicePackStatus.Installed;
    }

    private ServicePackStatus CheckStatusByFirmwareForDCS880(IUiDrive drive)
    {
      bool? isFirmwareFixed = IsFirmwareContainsFix(drive.DriveProperties.SystemSoftwareVersion, strict: false);
      // No database match gives NotOnCustomDrive; this family has no threshold fallback.
      if (isFirmwareFixed.HasValue == false) return ServicePackStatus.NotOnCustomDrive;
      return isFirmwareFixed.Value == false ? ServicePackStatus.NotInstalled : ServicePackStatus.Installed;
    }

    private bool HasRegisteredType(string systemSoftwareVersion)
    {
      string type = swVersionParser.ParseType(systemSoftwareVersion);

      if (string.IsNullOrEmpty(type)) return false;
      
      return swCompatibilityDBReader.IsFirmwareTypeRegistered(type);
    }

    private bool? IsFirmwareContainsFix(string softwareVersion, bool strict)
    {
      // Null means unknown: an empty version, an unparseable version or type, or no database entry
      // (Firmware.Empty). Callers then move on to their next check.
      if (string.IsNullOrEmpty(softwareVersion)) return null;

      Version loadedFirmwareVersion = swVersionParser.ParseVersion(softwareVersion);
      string loadedFirmwareName = swVersionParser.ParseType(softwareVersion);

      if (loadedFirmwareVersion == null || string.IsNullOrEmpty(loadedFirmwareName))
      {
        return null;
      }

      // Strict uses FindFirstFirmware; otherwise FindFirstMatchingOrSimilarFirmware is used.
      Firmware firmware = strict == true ? 
        swCompatibilityDBReader.FindFirstFirmware(loadedFirmwareName, loadedFirmwareVersion) :
        swCompatibilityDBReader.FindFirstMatchingOrSimilarFirmware(loadedFirmwareName, loadedFirmwareVersion);

      if (ReferenceEquals(firmware, Firmware.Empty))
      {
        return null;
      }

      return firmware.IsFB14Fixed;
    }
  }
}
