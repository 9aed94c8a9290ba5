// Stand-in for the host application's Core.Lib services: files, streams, operating system, threading,
// analytics, message windows, software versions and helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Core.Lib.Files
{
    public interface IFileNameGenerator
    {
        string GetNextAvailableFileName(string directory, string fileName, string extension, uint startingIndex);

        string RemoveInvalidCharacters(string fileName);
    }

    public interface IFolderManager
    {
        string GetPathForSingleFiles(string path);
    }
}

namespace Core.Lib.Files.Dialog
{
    public interface IFolderBrowserDialogService
    {
        string ShowDialog();
    }
}

namespace Core.Lib.Files.Zip
{
    public class ZipStream : IDisposable
    {
        public ZipStream(string fileName, Stream stream)
        {
            this.FileName = fileName;
            this.Stream = stream;
        }

        public string FileName { get; }

        public Stream Stream { get; }

        public void Dispose() => this.Stream?.Dispose();
    }

    public interface ICompressor
    {
        List<ZipStream> Decompress(string path, bool keepStructure);

        List<ZipStream> Decompress(Stream stream, bool keepStructure);
    }
}

namespace Core.Lib.Streams
{
    public interface IStreamConverter
    {
        MemoryStream ToMemoryStream(Stream stream);

        byte[] ToArray(Stream stream);
    }

    public interface IStreamProtection
    {
        Stream Decrypt(Stream stream, string key);
    }
}

namespace Core.Lib.OperatingSystem
{
    public interface IExplorerLauncher
    {
        void Start(string path);
    }

    public interface ISystemStateManager
    {
        void PreventSleep();

        void AllowSleep();
    }
}

namespace Core.Lib.Threading
{
    public interface IDispatcherProxy
    {
        void Invoke(Action action);
    }
}

namespace Core.Lib.UsageAnalytics
{
    public interface IUsageAnalyticsCollector
    {
        void PublishFormData(string formName);

        void PublishEventData(string eventName, Dictionary<string, string> data = null);
    }
}

namespace Core.Lib.SwCompatibility.Interfaces
{
    using Core.Lib.BaseClass;

    public interface ISwVersionParser
    {
        Version ParseVersion(string softwareVersion);

        string ParseType(string softwareVersion);
    }
}

namespace Core.Lib.UserControls.MessageWindowServices
{
    public enum DialogType
    {
        Ok,
        Info,
        MessageDialog,
        Confirm,
        Alert,
        Warning,
        Error
    }

    public enum TaskResultState
    {
        Success,
        Failure,
        Failed = Failure,
        Error
    }

    public class TaskResult
    {
        public TaskResult(string message, TaskResultState taskResultState)
        {
            this.Message = message;
            this.TaskResultState = taskResultState;
        }

        public string Message { get; }

        public TaskResultState TaskResultState { get; }
    }

    public interface IDialogTypeDeducer
    {
        DialogType Deduce(List<TaskResult> results);
    }

    public class DialogConfiguration
    {
        public DialogConfiguration(string message, string caption, Guid id, MessageBoxButton buttons = MessageBoxButton.OK, Dictionary<MessageBoxResult, string> buttonTexts = null, string lastMessage = null)
        {
            this.Message = message;
            this.Caption = caption;
            this.Id = id;
            this.Buttons = buttons;
            this.ButtonTexts = buttonTexts;
            this.LastMessage = lastMessage;
        }

        public string Message { get; }

        public string Caption { get; }

        public Guid Id { get; }

        public MessageBoxButton Buttons { get; }

        public Dictionary<MessageBoxResult, string> ButtonTexts { get; }

        public string LastMessage { get; }
    }

    public interface IMessageWindowService
    {
        event EventHandler Closed;

        MessageBoxResult Result { get; }

        MessageBoxResult ShowDialog(DialogType dialogType, DialogConfiguration configuration);

        MessageBoxResult ShowDialog(DialogType dialogType, DialogConfiguration configuration, string footer, Window owner);

        void Show(DialogType dialogType, DialogConfiguration configuration, IEnumerable<TaskResult> results = null);
    }
}

namespace Core.Lib.Utils
{
    public static class Helpers
    {
        public static Window MainWindow => Application.Current?.MainWindow;
    }
}
