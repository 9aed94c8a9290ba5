// Stand-in for the host application's localization (Core.Lib.Localization): the host ships the translations,
// so this provider gives back the key it is asked for.
using System;
using System.Windows.Markup;
using Core.Lib.Events;
using Core.Lib.Interface;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Core.Lib.Localization
{
    public class LocalizationProvider : ILocalizationProvider
    {
        /// <summary>The language is fixed here.</summary>
        public event EventHandler<LanguageChangedEventArgs> LanguageChanging
        {
            add { }
            remove { }
        }

        public string Language { get; } = "en";

        public string GetTranslation(string key) => key;

        public void Initialize(IEventAggregator eventAggregator, object view)
        {
        }
    }

    [MarkupExtensionReturnType(typeof(string))]
    public class Loc : MarkupExtension
    {
        public Loc(string key)
        {
            this.Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => this.Key;
    }
}
