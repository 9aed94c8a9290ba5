/*
 * Keeps a backup target as a directory plus a file name, and lets callers edit either part or the
 * combined Path. A null or empty value falls back to the path provider's default backup file name
 * for no drive. Each setter writes the backing fields directly and raises PropertyChanged for the
 * edited property and for every property derived from it. The constructor calls
 * SetDefaultPath(null), so both parts hold values from the start.
 */
namespace FirmwareManager.Common.Providers
{
  using System;
  using System.ComponentModel;
  using Core.Lib.Files;
  using Core.Lib.Interface;
  using Microsoft.Practices.Prism.Mvvm;
  using System.IO.Abstractions;

  public class BackupFileNameProvider : IBackupFileNameProvider, INotifyPropertyChanged
  {
    private readonly IFileNameGenerator fileNameGenerator;
    private readonly IFileSystem fileSystem;
    private readonly IFirmwareManagerPathProvider firmwareManagerPathProvider;
    private readonly IFolderManager folderManager;
    private string directory;
    private string fileName;

    public BackupFileNameProvider(IFolderManager folderManager, IFirmwareManagerPathProvider firmwareManagerPathProvider, IFileSystem fileSystem, IFileNameGenerator fileNameGenerator)
    {
      this.folderManager = folderManager;
      this.firmwareManagerPathProvider = firmwareManagerPathProvider;
      this.fileSystem = fileSystem;
      this.fileNameGenerator = fileNameGenerator;
      SetDefaultPath(null);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Passes straight through to the path provider, which also supplies the extension used by
    /// SetCorrectExtension; setting it raises no event and leaves the current Path as it is.
    /// </summary>
    public BackupType BackupType
    {
      get
      {
        return firmwareManagerPathProvider.BackupType;
      }
      set
      {
        firmwareManagerPathProvider.BackupType = value;
      }
    }

    public string Directory
    {
      get
      {
        return directory;
      }
      set
      {
        if (directory == value)
        {
          return;
        }

        // A cleared input falls back to the folder of the default backup file name, so Directory
        // is not left empty.
        if (string.IsNullOrEmpty(value))
        {
          directory = fileSystem.Path.GetDirectoryName(firmwareManagerPathProvider.GetBackupFileName((IUiDrive)null));
        }
        else
        {
          directory = value;
        }

        OnPropertyChanged(nameof(Directory));
        // Path is combined from both fields, so it changes whenever Directory does.
        OnPropertyChanged(nameof(Path));
      }
    }

    public string FileName
    {
      get
      {
        return fileName;
      }
      set
      {
        if (fileName == value)
        {
          return;
        }

        if (string.IsNullOrEmpty(value))
        {
          fileName = fileSystem.Path.GetFileName(firmwareManagerPathProvider.GetBackupFileName((IUiDrive)null));
        }
        else
        {
          fileName = value;
        }

        // Runs after the fallback too, so a default name is also cleaned; Directory gets no such
        // cleaning.
        fileName = fileNameGenerator.RemoveInvalidCharacters(fileName);

        OnPropertyChanged(nameof(FileName));
        OnPropertyChanged(nameof(Path));
      }
    }

    public string Path
    {
      get
      {
        return GetFullPath();
      }
      set
      {
        // Case-insensitive, so setting "C:\B\A.x" over a current "c:\b\a.x" raises no events and
        // keeps the old casing.
        if (string.Equals(GetFullPath(), value, StringComparison.OrdinalIgnoreCase))
        {
          return;
        }

        if (string.IsNullOrEmpty(value))
        {
          value = firmwareManagerPathProvider.GetBackupFileName((IUiDrive)null);
        }

        // Example: "D:\Backups\drive.bak" gives directory "D:\Backups" and fileName "drive.bak"
        // before any event is raised.
        directory = fileSystem.Path.GetDirectoryName(value);
        fileName = fileNameGenerator.RemoveInvalidCharacters(fileSystem.Path.GetFileName(value));

        OnPropertyChanged(nameof(Path));
        OnPropertyChanged(nameof(FileName));
        OnPropertyChanged(nameof(Directory));
      }
    }

    public void SelectPath()
    {
      // The current path is offered as the starting point; a null or empty result leaves Path
      // unchanged.
      string selectedPath = folderManager.GetPathForSingleFiles(Path);
      if (!string.IsNullOrEmpty(selectedPath))
      {
        Path = SetCorrectExtension(selectedPath);
      }
    }

    public void SetDefaultPath(IUiDrive drive)
    {
      Path = firmwareManagerPathProvider.GetBackupFileName(drive);
    }

    /// <summary>
    /// Example: with provider extension "bak", "D:\x.txt" becomes "D:\x.bak", while "D:\x.BAK" is
    /// kept because case is ignored; the leading dot is added here.
    /// </summary>
    protected internal string SetCorrectExtension(string newPath)
    {
      if (string.IsNullOrEmpty(newPath))
      {
        return string.Empty;
      }

      string extension = "." + firmwareManagerPathProvider.GetTheExtensionBasedOnBackupType();
      string selectedPathExtension = fileSystem.Path.GetExtension(newPath);

      if (!string.Equals(extension, selectedPathExtension, StringComparison.OrdinalIgnoreCase))
      {
        return fileSystem.Path.ChangeExtension(newPath, extension);
      }

      return newPath;
    }

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private string GetFullPath()
    {
      // Null fields become empty strings before Combine; with only a directory set, the result is
      // that directory.
      return fileSystem.Path.Combine(directory ?? string.Empty, fileName ?? string.Empty);
    }
  }
}
