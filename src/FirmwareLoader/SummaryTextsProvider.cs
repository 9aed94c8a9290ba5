/*
 * Turns the outcome of a firmware upload run into the localized texts of a summary screen: a
 * title, an ordered list of step sentences and an optional closing sentence. Each text is fetched
 * from the localization provider by a fixed path key, so the wording lives in the translation
 * resources and this class only picks which keys to show, and in what order, for each
 * UploadingProcessResult. The three Generate methods are independent and can be called in any
 * order; SummaryViewModel calls all three together and again whenever the language is changing. A
 * result with no matching case is logged as an error and yields empty output rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using Core.Lib.Interface;

namespace FirmwareManager.FirmwareLoader
{
    public class SummaryTextsProvider : ISummaryTextsProvider
    {
        /// <summary>
        /// Path keys passed to ILocalizationProvider.GetTranslation. The key string is the only
        /// link between this class and the wording, so renaming a value changes which translation
        /// entry is looked up.
        /// </summary>
        private const string backupAndRestoreManuallyXPath = @"FirmwareManager/FirmwareLoader/SummaryView/BackupAndRestoreManually";
        private const string backupFailedTitleXPath = @"FirmwareManager/FirmwareLoader/SummaryView/BackupFailedTitle";
        private const string checkCompatibilityAndLockStateXPath = @"FirmwareManager/FirmwareLoader/SummaryView/CheckCompatibilityAndLockState";
        private const string closeAndTryAgainXPath = @"FirmwareManager/FirmwareLoader/SummaryView/CloseAndTryAgain";
        private const string configurationIsRestoredXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ConfigurationIsRestored";
        private const string contactDravevioForFurtherHelpXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ContactDravevioForFurtherHelp";
        private const string contactDravevioIfRestoringFailsAgainXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ContactDravevioIfRestoringFailsAgain";
        private const string contactDravevioIfUpdateFailsXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ContactDravevioIfUpdateFails";
        private const string controlPanelShowsFaultXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ControlPanelShowsFault";
        /// <summary>
        /// Unlike every other key here, this one sits directly under FirmwareManager/FirmwareLoader
        /// rather than under its SummaryView branch.
        /// </summary>
        private const string disconnectUsbFromPanelXPath = @"FirmwareManager/FirmwareLoader/DisconnectUsbFromPanel";
        private const string driveIsResetXPath = @"FirmwareManager/FirmwareLoader/SummaryView/DriveIsReset";
        private const string ifTheProblemIsPersistentXPath = @"FirmwareManager/FirmwareLoader/SummaryView/IfTheProblemIsPersistent";
        private const string makeSureControlPanelFaultXPath = @"FirmwareManager/FirmwareLoader/SummaryView/MakeSureControlPanelFault";
        private const string packageSuccessfullyInstalledXPath = @"FirmwareManager/FirmwareLoader/SummaryView/PackageSuccessfullyInstalledButReconnectFailed";
        private const string rebootDriveAndPcXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RebootDriveAndPc";
        private const string reconnectUsbCableXPath = @"FirmwareManager/FirmwareLoader/SummaryView/ReconnectUsbCable";
        private const string relaunchWithoutBackupXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RelaunchWithoutBackup";
        private const string restoreAgainXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RestoreAgain";
        private const string restoreFailedTitleXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RestoreFailedTitle";
        private const string restoreFromBackupFileXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RestoreFromBackupFile";
        private const string restoreLocalBackupXPath = @"FirmwareManager/FirmwareLoader/SummaryView/RestoreLocalBackup";
        private const string tryRestoreInLocalModeXPath = @"FirmwareManager/FirmwareLoader/SummaryView/TryRestoreInLocalMode";
        private const string tryRestoreManuallyXPath = @"FirmwareManager/FirmwareLoader/SummaryView/TryRestoreManually";
        private const string uploadFailedTitleXPath = @"FirmwareManager/FirmwareLoader/SummaryView/UploadFailedTitle";
        private const string waitUntilOperationCompletesXPath = @"FirmwareManager/FirmwareLoader/SummaryView/WaitUntilOperationCompletes";
        private const string wholeProcessSucceededTitleXPath = @"FirmwareManager/FirmwareLoader/SummaryView/WholeProcessSucceededTitle";
        private readonly ILocalizationProvider localizationProvider;
        private readonly ICustomLogger logger;

        /// <summary>
        /// Both dependencies are stored as given, with no null check. A null provider fails at the
        /// first lookup. A null logger fails only when an unhandled result reaches a default
        /// branch.
        /// </summary>
        public SummaryTextsProvider(ILocalizationProvider localizationProvider, ICustomLogger logger)
        {
            this.localizationProvider = localizationProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Only ReconnectFailed has a closing sentence. Every other result, including unknown
        /// values, gets string.Empty, which SummaryViewModel turns into ShowFinalSentence == false
        /// through string.IsNullOrWhiteSpace.
        /// </summary>
        public string GenerateFinalSentence(UploadingProcessResult result)
        {
            if (result == UploadingProcessResult.ReconnectFailed)
            {
                return this.localizationProvider.GetTranslation(ifTheProblemIsPersistentXPath);
            }

            return string.Empty;
        }

        /// <summary>
        /// Sentences come back in display order. Only the steps that mention the backup this run
        /// created carry filePath, so the view can offer to open that file; the user's own local
        /// backup after an upload without one, and the manual backup after a failed one, have no
        /// such file. filePath may be null or empty and is passed on unchecked.
        /// </summary>
        public List<Sentence> GenerateSentences(UploadingProcessResult result, string filePath)
        {
            // A new list is built on each call, so a caller can keep or change it without
            // affecting later calls. For an unhandled result it is returned empty.
            var sentences = new List<Sentence>();
            switch (result)
            {
                // RestoreFailed and RemoteRestoreFailed share three sentences. The remote variant
                // adds the local-mode hint just before the support note. In both, only the
                // manual-restore step carries filePath.
                case UploadingProcessResult.RestoreFailed:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(driveIsResetXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(tryRestoreManuallyXPath), filePath));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(contactDravevioIfRestoringFailsAgainXPath)));
                    break;
                case UploadingProcessResult.RemoteRestoreFailed:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(driveIsResetXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(tryRestoreManuallyXPath), filePath));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(tryRestoreInLocalModeXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(contactDravevioIfRestoringFailsAgainXPath)));
                    break;
                case UploadingProcessResult.RestoreSucceeded:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(driveIsResetXPath)));
                    // For a successful restore, the confirmation sentence is the one that carries
                    // filePath, rather than an instruction step.
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(configurationIsRestoredXPath), filePath));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(restoreAgainXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(contactDravevioForFurtherHelpXPath)));
                    break;
                // filePath is ignored entirely for this result, even when the caller supplies one.
                case UploadingProcessResult.UploadingSucceeded:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(driveIsResetXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(restoreLocalBackupXPath)));
                    break;
                // Has the same four troubleshooting sentences as UploadingFailed below. The two
                // cases differ only in this case's fifth sentence, which carries filePath.
                case UploadingProcessResult.BackupSucceededUploadingFailed:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(checkCompatibilityAndLockStateXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(closeAndTryAgainXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(rebootDriveAndPcXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(contactDravevioIfUpdateFailsXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(restoreFromBackupFileXPath), filePath));
                    break;
                case UploadingProcessResult.UploadingFailed:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(checkCompatibilityAndLockStateXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(closeAndTryAgainXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(rebootDriveAndPcXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(contactDravevioIfUpdateFailsXPath)));
                    break;
                // A backup failure gives two sentences and ignores filePath.
                case UploadingProcessResult.BackupFailed:
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(relaunchWithoutBackupXPath)));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(backupAndRestoreManuallyXPath)));
                    break;

                case UploadingProcessResult.ReconnectFailed:
                    // The four connection steps use the four-argument Sentence constructor. They
                    // pass null where other cases pass filePath, plus two boolean flags that no
                    // other case sets; what those flags do is defined by Sentence.
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(disconnectUsbFromPanelXPath), null, false, true));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(makeSureControlPanelFaultXPath), null, false, true));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(reconnectUsbCableXPath), null, false, true));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(waitUntilOperationCompletesXPath), null, false, true));
                    // An untranslated Environment.NewLine entry separates the connection steps
                    // from the closing fault sentence. It is a real item in the returned list, so
                    // the bound view shows it as an empty line.
                    sentences.Add(new Sentence(Environment.NewLine));
                    sentences.Add(new Sentence(this.localizationProvider.GetTranslation(controlPanelShowsFaultXPath)));
                    break;
                default:
                    // The "G" format prints the enum member name, or the plain number for a value
                    // that matches no member. Only the log entry is written, and the list is
                    // returned empty.
                    this.logger.Error("Unimplemented UploadingProcessResult occurred: '" + result.ToString("G") + "'.");
                    break;
            }
            return sentences;
        }

        /// <summary>
        /// Titles are grouped by outcome: both restore failures share one key, both upload failures
        /// share one, and the two success results share one formatted key. firmwareVersion is only
        /// used by the formatted titles, here and for ReconnectFailed.
        /// </summary>
        public string GenerateTitle(UploadingProcessResult result, string firmwareVersion)
        {
            var title = string.Empty;
            switch (result)
            {
                case UploadingProcessResult.RestoreFailed:
                case UploadingProcessResult.RemoteRestoreFailed:
                    title = localizationProvider.GetTranslation(restoreFailedTitleXPath);
                    break;
                case UploadingProcessResult.UploadingSucceeded:
                case UploadingProcessResult.RestoreSucceeded:
                    // string.Format puts firmwareVersion in place of {0} in the translated text.
                    // For example, "Updated to {0}" with version "3.2" gives "Updated to 3.2". A
                    // null version formats as empty, and a translation with no placeholder comes
                    // back unchanged.
                    title = string.Format(localizationProvider.GetTranslation(wholeProcessSucceededTitleXPath), firmwareVersion);
                    break;
                case UploadingProcessResult.ReconnectFailed:
                    // Although reconnection failed, this title is still formatted with
                    // firmwareVersion, the same way as the success titles.
                    title = string.Format(localizationProvider.GetTranslation(packageSuccessfullyInstalledXPath), firmwareVersion);
                    break;
                case UploadingProcessResult.BackupSucceededUploadingFailed:
                case UploadingProcessResult.UploadingFailed:
                    title = localizationProvider.GetTranslation(uploadFailedTitleXPath);
                    break;
                case UploadingProcessResult.BackupFailed:
                    title = localizationProvider.GetTranslation(backupFailedTitleXPath);
                    break;
                default:
                    // An unknown result is logged and leaves the title as string.Empty.
                    logger.Error("Unimplemented UploadingProcessResult occurred: '" + result.ToString("G") + "'.");
                    break;
            }

            return title;
        }
    }
}
