namespace FirmwareManager.FirmwareLoader
{
    /// <summary>
    /// One line of the summary. A sentence with a file path offers to open that file; steps are
    /// indented and carry no bullet.
    /// </summary>
    public class Sentence
    {
        public Sentence(string text, string filePath = null, bool isBulleted = true, bool isIndented = false)
        {
            Text = text;
            FilePath = filePath;
            IsBulleted = isBulleted;
            IsIndented = isIndented;
        }

        public string FilePath { get; }

        public bool IsBulleted { get; }

        public bool IsIndented { get; }

        public string Text { get; }
    }
}
