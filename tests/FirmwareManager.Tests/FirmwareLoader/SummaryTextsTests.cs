/*
 * Checks which title, sentences and final sentence the summary text provider produces for an
 * upload success, a backup failure and a remote restore failure. Sentences strips the shared
 * resource key prefix and appends "@path" where a sentence carries a file, so each outcome
 * compares as one short string.
 */
using System.Linq;
using FirmwareManager.FirmwareLoader;
using Xunit;
using static FirmwareManager.FirmwareLoader.UploadingProcessResult;

namespace FirmwareManager.Tests.FirmwareLoader
{
    public class SummaryTextsTests
    {
        [Fact]
        public void SummaryNamesTheOutcomeAndPointsToTheBackupWhereItHelps()
        {
            using var host = new TestHost();
            var texts = host.Resolve<ISummaryTextsProvider>();
            const string key = "FirmwareManager/FirmwareLoader/SummaryView/";
            // FilePath is null for plain sentences. Only a sentence that points at the backup file
            // gets "@backup.zip".
            string Sentences(UploadingProcessResult result) =>
                string.Join(",", texts.GenerateSentences(result, "backup.zip").Select(x => x.Text.Replace(key, string.Empty) + (x.FilePath == null ? string.Empty : "@" + x.FilePath)));

            Assert.Equal(key + "WholeProcessSucceededTitle", texts.GenerateTitle(UploadingSucceeded, "3.1.0.0"));
            Assert.Equal("DriveIsReset,RestoreLocalBackup", Sentences(UploadingSucceeded));
            Assert.Equal(key + "BackupFailedTitle", texts.GenerateTitle(BackupFailed, "3.1.0.0"));
            Assert.Equal("RelaunchWithoutBackup,BackupAndRestoreManually", Sentences(BackupFailed));
            Assert.Equal(key + "RestoreFailedTitle", texts.GenerateTitle(RemoteRestoreFailed, "3.1.0.0"));
            // Only the restore sentence carries the backup path given to GenerateSentences.
            Assert.Equal("DriveIsReset,TryRestoreManually@backup.zip,TryRestoreInLocalMode,ContactDravevioIfRestoringFailsAgain", Sentences(RemoteRestoreFailed));
            // A remote restore failure has no final sentence, only the empty string.
            Assert.Equal(string.Empty, texts.GenerateFinalSentence(RemoteRestoreFailed));
        }
    }
}
