/*
 * Backs the summary screen shown after a firmware upload run. Configure takes the run's result
 * record and asks ISummaryTextsProvider for the title, the step sentences and the closing
 * sentence. It exposes them as change-notifying properties and an ObservableCollection for
 * binding. The last record is cached, so when the localization provider raises LanguageChanging
 * the same texts are rebuilt in the new language; Dispose removes that handler.
 * OpenFileExplorerCommand takes a file path, checks that the file exists, and then hands it to the
 * explorer launcher.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Abstractions;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.OperatingSystem;
using Core.Lib.UserControls.MessageWindowServices;
using Core.Lib.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows;

namespace FirmwareManager.FirmwareLoader
{
    public class SummaryViewModel : BaseViewModel, ISummaryViewModel
    {
        private const string errorXPath = @"Core/UserControls/Dialogs/Error";
        private const string fileDoesNotExistXPath = @"Core/UserControls/Dialogs/FileDoesNotExist";
        private readonly IExplorerLauncher explorerLauncher;
        private readonly IFileSystem fileSystem;
        private readonly ILocalizationProvider localizationProvider;
        private readonly IMessageWindowService messageWindowService;
        private readonly ISummaryTextsProvider summaryTextsProvider;
        /// <summary>
        /// Holds the last non-null record given to Configure. It stays null until the first call,
        /// so a language change before that does nothing.
        /// </summary>
        private UploadingProcessResultDTO cachedResult;
        private string finalSentence;
        private bool showFinalSentence;
        private string title;

        public SummaryViewModel(IExplorerLauncher explorerLauncher, IFileSystem fileSystem, ILocalizationProvider localizationProvider, IMessageWindowService messageWindowService, ISummaryTextsProvider summaryTextsProvider)
        {
            this.explorerLauncher = explorerLauncher;
            this.fileSystem = fileSystem;
            this.localizationProvider = localizationProvider;
            // From here until Dispose, the provider holds a handler on this instance. The handler
            // relies on cachedResult, which is still null at this point.
            this.InitializeLocalizationProvider();
            this.messageWindowService = messageWindowService;
            this.summaryTextsProvider = summaryTextsProvider;
            // The command receives the path as its string parameter; OpenFileExplorer does the
            // checks.
            this.OpenFileExplorerCommand = new DelegateCommand<string>(this.OpenFileExplorer);
            this.Sentences = new ObservableCollection<Sentence>();
        }

        public string FinalSentence
        {
            get => finalSentence;
            set
            {
                if (value != finalSentence)
                {
                    finalSentence = value;
                    NotifyPropertyChanged(nameof(FinalSentence));
                    // ShowFinalSentence follows the text: null, empty or whitespace-only text
                    // hides it. It is only recomputed when the text actually changes.
                    ShowFinalSentence = !string.IsNullOrWhiteSpace(FinalSentence);
                }
            }
        }

        public DelegateCommand<string> OpenFileExplorerCommand { get; private set; }

        public ObservableCollection<Sentence> Sentences { get; private set; }

        public bool ShowFinalSentence
        {
            get => showFinalSentence;
            set
            {
                if (value != showFinalSentence)
                {
                    showFinalSentence = value;
                    NotifyPropertyChanged(nameof(ShowFinalSentence));
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (value != title)
                {
                    title = value;
                    NotifyPropertyChanged(nameof(Title));
                }
            }
        }

        public void Configure(UploadingProcessResultDTO resultDTO)
        {
            // A null record is ignored, and the previous title, sentences and cache stay as they
            // were. OnLanguageChanged depends on this when it fires before any configuration.
            if (resultDTO == null)
            {
                return;
            }

            // Clearing first stops a repeat call, such as after a language change, from appending
            // to the old sentences. The ?. below tolerates a null list from the provider and
            // leaves Sentences empty.
            this.Sentences.Clear();
            this.cachedResult = resultDTO;
            this.Title = this.summaryTextsProvider.GenerateTitle(resultDTO.Result, resultDTO.FirmwareVersion);
            this.summaryTextsProvider.GenerateSentences(resultDTO.Result, resultDTO.BackupFilePath)?.ForEach(sentence => this.Sentences.Add(sentence));
            this.FinalSentence = this.summaryTextsProvider.GenerateFinalSentence(resultDTO.Result);
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only when disposing is true, and base.Dispose is reached only inside
            // this branch too. Removing the handler stops the provider from keeping this view
            // model alive and calling Configure after disposal.
            if (disposing)
            {
                if (this.localizationProvider != null)
                {
                    this.localizationProvider.LanguageChanging -= this.OnLanguageChanged;
                }

                this.Sentences.Clear();
                base.Dispose(disposing);
            }
        }

        private void InitializeLocalizationProvider()
        {
            this.localizationProvider.LanguageChanging += this.OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            this.Configure(this.cachedResult);
        }

        private void OpenFileExplorer(string filePath)
        {
            // If the path is null or empty, or no longer exists, a warning with a fixed dialog
            // identifier is shown instead of launching. The existence check goes through
            // IFileSystem rather than the static File class.
            if (string.IsNullOrEmpty(filePath) || !this.fileSystem.File.Exists(filePath))
            {
                this.messageWindowService.Show(DialogType.Warning,
                    new DialogConfiguration( 
                        this.localizationProvider.GetTranslation(fileDoesNotExistXPath),
                        this.localizationProvider.GetTranslation(errorXPath), new Guid("A7188CA9-A20F-438A-83B7-44D7EDFAEB3F"),
                        MessageBoxButton.OK
                        ));
            }
            else
            {
                this.explorerLauncher.Start(filePath);
            }
        }
    }
}
