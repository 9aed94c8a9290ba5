/*
 * Holds a localized title and a list of localized bullet texts, both looked up from translation
 * keys passed to Initialize. The constructor subscribes to the provider's LanguageChanging event,
 * and each time it fires the title and bullets are rebuilt so bound views show the new language.
 * Dispose removes that subscription.
 */
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace FirmwareManager.Common
{
    public class BulletPointListViewModel : BaseViewModel, IBulletPointListViewModel
    {
        #region Fields
        private readonly ILocalizationProvider localizationProvider;
        /// <summary>
        /// Translation keys for the bullets; while null, before Initialize, no bullets are
        /// produced.
        /// </summary>
        private List<string> bulletPointXPaths;
        private string listTitle;
        private string listTitleXPath;
        #endregion

        public BulletPointListViewModel(ILocalizationProvider localizationProvider)
        {
            this.localizationProvider = localizationProvider;
            InitializeLocalizationProvider();
        }

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so views bound to this collection
        /// instance keep working.
        /// </summary>
        public ObservableCollection<string> BulletPoints { get; } = new ObservableCollection<string>();

        public string ListTitle
        {
            // A null backing value, for example before Initialize, reads as an empty string.
            get => listTitle ?? string.Empty;
            set
            {
                if (listTitle != value)
                {
                    listTitle = value;
                    NotifyPropertyChanged(nameof(ListTitle));
                }
            }
        }

        /// <summary>
        /// Can be called again with other keys; the new keys replace the old ones and are
        /// translated at once.
        /// </summary>
        public void Initialize(string listTitleXPath, List<string> bulletPointXPaths)
        {
            this.listTitleXPath = listTitleXPath;
            this.bulletPointXPaths = bulletPointXPaths;
            SetLocalizedTexts();
        }

        #region Methods
        protected override void Dispose(bool disposing)
        {
            localizationProvider.LanguageChanging -= OnLanguageChanged;
        }

        private void InitializeLocalizationProvider()
        {
            localizationProvider.LanguageChanging += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            SetLocalizedTexts();
        }

        private void SetLocalizedTexts()
        {
            ListTitle = localizationProvider.GetTranslation(listTitleXPath);
            // Each key is trimmed before lookup and bullets keep the key order: keys "A" and " B "
            // yield the translations of "A" then "B".
            BulletPoints.Clear();
            bulletPointXPaths?.ForEach(x => 
            {
                BulletPoints.Add(localizationProvider.GetTranslation(x.Trim()));
            });
        }
        #endregion
    }
}
