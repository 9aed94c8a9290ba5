/*
 * Decides whether a drive's FSO module needs a firmware update, and checks whether an upload
 * worked. GetFsoUpdateInformation runs ordered checks on the drive and on FsoModuleAndPackageData:
 * connection, supported module type, package path, readable versions and drive firmware
 * compatibility. It maps the outcome to a trigger that FsoUpdateModel fires into its state
 * machine. Verify compares the package and module software versions for exact equality.
 * IsFirmwareProperlyUploaded compares the latest FSO diagnose event with a reference event and
 * compares the package and module dynamic content. Every failure is reported as a result object or
 * false, and is never thrown.
 */
using Core.Lib.BaseClass;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;
using System;
using System.Linq;

namespace FirmwareManager.FSO
{
    public class FsoFirmwareUploadVerifier : IFsoFirmwareUploadVerifier
    {
        /// <summary>
        /// Log texts are paired with the texts placed in FsoFirmwareVersionCheckResult; several
        /// different failures share the same result text.
        /// </summary>
        private const string driveOrPackageVersionNullLog = "Drive or package firmware version not correct while verifying FSO Firmware Download";
        private const string firmwareVersionInvalidLog = "Software Version was not successfully updated while verifying FSO Firmware Download";
        private const string issueParsingPackageResult = "Issue parsing FSO firmware package or from FSO module during verification of FSO firmware download";
        private const string notSupportedLog = "Drive FSO firmware update is not supported while verifying FSO Firmware Download";
        private const string notSupportedResult = "Issue found during verification of FSO firmware download";
        private const string updateNotSuccessfulLog = "FSO boot diagnose event Sw/Fpga bits are set while verifying FSO Firmware Download";
        private const string updateNotSuccessfulResult = "Update was not successful";
        private const string updateSuccessfulLog = "FSO Firmware Download was successful";
        private const string updateSuccessfulResult = "Update was successful";

        private readonly IFsoDiagnoseEventProvider fsoDiagnoseEventProvider;
        private readonly IFsoUpdateCompatibilityProvider fsoUpdateCompatibilityProvider;
        private readonly ICustomLogger logger;

        public FsoFirmwareUploadVerifier(ICustomLogger logger, IFsoUpdateCompatibilityProvider fsoUpdateCompatibilityProvider, IFsoDiagnoseEventProvider fsoDiagnoseEventProvider)
        {
            this.logger = logger;
            this.fsoDiagnoseEventProvider = fsoDiagnoseEventProvider;
            this.fsoUpdateCompatibilityProvider = fsoUpdateCompatibilityProvider;
        }

        public FsoUpdateInformationTrigger GetFsoUpdateInformation(IUiDrive drive, FsoModuleAndPackageData fsoModuleAndPackageData)
        {
            // A drive that is present but disconnected is handled the same as a missing one.
            if (drive == null || !drive.IsConnected)
            {
                logger.Warn("Passed drive instance is null.");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            if (fsoModuleAndPackageData == null)
            {
                logger.Warn("FSO module and package data were null.");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            if (!fsoModuleAndPackageData.DriveFsoModuleType.IsSupported())
            {
                logger.Info("Drive's FSO module type is not supported or not recognized.");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            if (string.IsNullOrWhiteSpace(fsoModuleAndPackageData.PackagePath))
            {
                logger.Error("FSO firmware update package doesn't exist.");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            // Either version being absent at any level stops the check, because the comparison
            // further down reads SwVers from both.
            if (fsoModuleAndPackageData.DriveFsoVersion?.VersInfoData == null || fsoModuleAndPackageData.PackageVersion?.VersInfoData == null)
            {
                logger.Error("Drive's FSO firmware version or FSO firmware update package version couldn't be read.");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            var isCompatible = fsoUpdateCompatibilityProvider.IsUpdateAllowed(drive, fsoModuleAndPackageData.DriveFsoModuleType);

            // Any value other than true counts as not compatible.
            if (isCompatible != true)
            {
                // The required drive firmware version is fetched only for the log; if it is null,
                // the log shows "unknown".
                Version lowestSupportedDriveFirmwareVersion = fsoUpdateCompatibilityProvider.GetRequiredDriveFWVersion(fsoModuleAndPackageData.DriveFsoModuleType);
                logger.Warn("Drive's firmware is not compatible for the installed FSO module. Drive's firmware should be updated first.");
                logger.Warn($"FSO module type: {fsoModuleAndPackageData.DriveFsoModuleType.GetName()}, lowest supported drive's firmware version: {lowestSupportedDriveFirmwareVersion?.ToString() ?? "unknown"}");
                return FsoUpdateInformationTrigger.NotCompatible;
            }

            // The version check runs before the working-state check, so a module that is both
            // outdated and faulty gets UpdateIsNeeded. For example, package SwVers 5 against
            // module 4 gives UpdateIsNeeded, while 4 against 4 with a faulty module gives
            // MayNeedUpdate.
            if (fsoModuleAndPackageData.PackageVersion.VersInfoData.SwVers > fsoModuleAndPackageData.DriveFsoVersion.VersInfoData.SwVers)
            {
                logger.Info("The FSO module's firmware has been recognized as the one which needs a critical firmware update.");
                return FsoUpdateInformationTrigger.UpdateIsNeeded;
            }

            if (!fsoModuleAndPackageData.IsFsoWorkingCorrectly)
            {
                logger.Info("The FSO module's firmware has been recognized as the one which maybe working incorrectly.");
                return FsoUpdateInformationTrigger.MayNeedUpdate;
            }

            logger.Info("The FSO module's firmware is up to date.");
            return FsoUpdateInformationTrigger.UpdateIsNotNeeded;
        }

        public bool IsFirmwareProperlyUploaded(IFsoWorkHandlerContext context, IUiDrive drive)
        {
            if (context == null)
            {
                return false;
            }

            // The diagnose event check comes first; the dynamic content is compared only if it
            // passes.
            if (!IsFirmwareProperlyUploaded(context.LastDiagnoseEvent, drive))
            {
                return false;
            }

            if (context.PackageFsoDynContent == null || context.ModuleFsoDynDatContent == null)
            {
                return false;
            }

            // Element by element in order, so a difference in length or any single element fails
            // the check.
            return context.PackageFsoDynContent.SequenceEqual(context.ModuleFsoDynDatContent);
        }

        public bool IsFirmwareProperlyUploaded(FaultLogMessage lastReferenceEvent, IUiDrive drive)
        {
            FaultLogMessage currentDiagnoseEvent = fsoDiagnoseEventProvider.GetLastFsoDiagnoseEvent(drive);
            if (currentDiagnoseEvent == null)
            {
                // Having no FSO diagnose event at all is treated as a successful upload.
                return true;
            }

            // The same timestamp as the reference means no new diagnose event has appeared, so it
            // is success. A null reference skips this and goes straight to the bit checks.
            if (lastReferenceEvent != null && currentDiagnoseEvent.GetTime() == lastReferenceEvent.GetTime())
            {
                return true;
            }

            var fpgaBitSet = fsoDiagnoseEventProvider.IsFpgaBitSet(currentDiagnoseEvent);
            var swBitSet = fsoDiagnoseEventProvider.IsSwBitSet(currentDiagnoseEvent);

            // Either bit alone marks the upload as failed.
            if (fpgaBitSet || swBitSet)
            {
                return false;
            }
            return true;
        }

        public bool IsUpdateRequired(IUiDrive drive, FsoModuleAndPackageData fsoModuleAndPackageData)
        {
            // Returns true only for the UpdateIsNeeded and MayNeedUpdate triggers.
            var trigger = GetFsoUpdateInformation(drive, fsoModuleAndPackageData);
            return IsUpdateRequired(trigger);
        }

        public FsoFirmwareVersionCheckResult Verify(FsoModuleAndPackageData fsoModuleAndPackageData)
        {
            if (fsoModuleAndPackageData == null)
            {
                logger.Warn("FSO module and package data were null.");
                return new FsoFirmwareVersionCheckResult(false, "FSO module and package data were null.");
            }

            if (!fsoModuleAndPackageData.DriveFsoModuleType.IsSupported())
            {
                logger.Warn(notSupportedLog);
                return new FsoFirmwareVersionCheckResult(false, notSupportedResult);
            }

            if (fsoModuleAndPackageData.DriveFsoVersion?.VersInfoData == null || fsoModuleAndPackageData.PackageVersion?.VersInfoData == null)
            {
                logger.Warn(driveOrPackageVersionNullLog);
                return new FsoFirmwareVersionCheckResult(false, issueParsingPackageResult);
            }

            // Unlike the greater-than test in GetFsoUpdateInformation, this requires the module's
            // SwVers to equal the package's exactly.
            if (!CompareSwVersions(fsoModuleAndPackageData.PackageVersion, fsoModuleAndPackageData.DriveFsoVersion))
            {
                logger.Warn(firmwareVersionInvalidLog);
                return new FsoFirmwareVersionCheckResult(false, updateNotSuccessfulResult);
            }

            if (!fsoModuleAndPackageData.IsFsoWorkingCorrectly)
            {
                logger.Warn(updateNotSuccessfulLog);
                return new FsoFirmwareVersionCheckResult(false, updateNotSuccessfulResult);
            }

            logger.Info(updateSuccessfulLog);
            return new FsoFirmwareVersionCheckResult(true, updateSuccessfulResult);
        }

        protected internal static bool IsUpdateRequired(FsoUpdateInformationTrigger trigger)
        {
            // NotCompatible, UpdateIsNotNeeded and any other trigger, such as
            // StartUploadingRequested, give false.
            return trigger == FsoUpdateInformationTrigger.UpdateIsNeeded || trigger == FsoUpdateInformationTrigger.MayNeedUpdate;
        }

        private static bool CompareSwVersions(FsoFirmwareVersionCheckResult fsoPackageVersion, FsoFirmwareVersionCheckResult driveFsoVersion)
        {
            // A lifted comparison: two null values count as equal, and a null on one side only
            // counts as different.
            if (fsoPackageVersion?.VersInfoData?.SwVers != driveFsoVersion?.VersInfoData?.SwVers)
            {
                return false;
            }

            return true;
        }
    }
}
