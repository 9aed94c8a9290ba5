using System.Collections.Generic;

namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    ///     Provides summary information from defined summary items.
    /// </summary>
    public interface ISummaryTextsProvider
    {
        /// <summary>
        /// Builds the summary texts for a result; the title also includes the firmware version.
        /// </summary>
        string GenerateFinalSentence(UploadingProcessResult result);
        List<Sentence> GenerateSentences(UploadingProcessResult result, string filePath);
        string GenerateTitle(UploadingProcessResult result, string firmwareVersion);
    }
}
