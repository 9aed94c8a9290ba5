#region Using Directives

using System;
using Core.Lib.Events;
using Core.Lib.Interface;
using Core.Lib.ViewModel;

#endregion

namespace FirmwareManager.FSO
{
	/// <summary>
	/// FSO firmware information view model
	/// </summary>
	public class FsoFirmwareInfoViewModel : BaseViewModel, IFsoFirmwareInfoViewModel, IDisposable
	{
		#region Fields

		/// <summary>
		/// Title and AdditionalInfo hold translated text. The XPaths they come from are kept
		/// separately so the text can be translated again.
		/// </summary>
		private string additionalInfo;

		// XPath for the AdditionalInfo field
		private string additionalInfoXPath;

		// Language provider for translating labels
		private ILocalizationProvider localizationProvider;
		private FsoFirmwareState state;
		private string title;

		// XPath for the Title field
		private string titleXPath;
		private string type;
		private string version;
		/// <summary>
		/// The view starts visible until IsVisible is set otherwise.
		/// </summary>
		private bool isVisible = true;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FsoFirmwareInfoViewModel"/> class.
		/// </summary>
		/// <param name="localizationProvider">Instance of the <see cref="ILocalizationProvider"/> interface</param>
		public FsoFirmwareInfoViewModel(ILocalizationProvider localizationProvider)
		{
			this.localizationProvider = localizationProvider;
			// Subscribes to language changes for the object's lifetime, so Dispose must be called
			// to release the provider's reference to this view model.
			InitializeLocalizationProvider();
		}

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the additional information.
        /// </summary>
        /// <value>
        /// The additional information.
        /// </value>
        public string AdditionalInfo
		{
			get => additionalInfo;
			set
			{
				// Each setter raises PropertyChanged only when the value actually changes, so
				// setting the same value again does not refresh bindings.
				if (value != additionalInfo)
				{
					additionalInfo = value;
					NotifyPropertyChanged(nameof(AdditionalInfo));
				}
			}
		}

		public bool IsVisible
		{
			get => isVisible;
			set
			{
				if (value != isVisible)
				{
					isVisible = value;
					NotifyPropertyChanged(nameof(IsVisible));
				}
			}
		}

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>
		/// The state.
		/// </value>
		public FsoFirmwareState State
		{
			get => state;
			set
			{
				if (value != state)
				{
					state = value;
					NotifyPropertyChanged(nameof(State));
				}
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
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

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public string Type
		{
			get => type;
			set
			{
				if (value != type)
				{
					type = value;
					NotifyPropertyChanged(nameof(Type));
				}
			}
		}

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		public string Version
		{
			get => version;
			set
			{
				if (value != version)
				{
					version = value;
					NotifyPropertyChanged(nameof(Version));
				}
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Configures the current instance with the specified firmware state only.
		/// </summary>
		/// <param name="firmwareState">FSO firmware state</param>
		public void Configure(FsoFirmwareState firmwareState)
		{
			// The state-only overload clears Type, Version and both XPaths, so earlier title and
			// info texts are replaced by translations of empty keys.
			Configure(firmwareState, string.Empty, string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// Configures the instance with the specified firmware type, version, and optional XPaths for title and additional info.
		/// </summary>
		/// <param name="firmwareState">FSO firmware state</param>
		/// <param name="firmwareType">The firmware type (e.g. "Firmware").</param>
		/// <param name="firmwareVersion">The firmware <see cref="Version"/> (e.g. "V1.2.3.4").</param>
		/// <param name="titleXPath">Optional XPath used to retrieve a localized title.</param>
		/// <param name="additionalInfoXPath">Optional XPath used to retrieve localized additional information.</param>
		/// <remarks>
		/// In addition to setting the basic firmware data, this method stores the given XPaths in local fields
		/// and immediately resolves them by calling <see cref="SetLocalizedTexts"/>.
		/// </remarks>
		public void Configure(
			FsoFirmwareState firmwareState,
			string firmwareType,
			string firmwareVersion,
			string titleXPath,
			string additionalInfoXPath)
		{
			// All data is assigned before SetLocalizedTexts runs, so translations always use the
			// XPaths just passed in.
			State = firmwareState;
			Type = firmwareType;
			Version = firmwareVersion;

			// store the XPaths for later use in SetLocalizedTexts
			// this allows us to re-localize the texts when the language changes
			// and also to use the same logic for both Title and AdditionalInfo
			this.titleXPath = titleXPath;
			// The XPaths must be stored before SetLocalizedTexts, which reads these fields rather
			// than the arguments.
			this.additionalInfoXPath = additionalInfoXPath;

			// set the localized texts using the XPaths
			SetLocalizedTexts();
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The provider is set to null after unsubscribing, so a second Dispose does nothing.
			// SetLocalizedTexts must not run after disposal, because it uses the provider.
			if (disposing && localizationProvider != null)
			{
				// The handler is attached to LanguageChanging, so the texts are translated again
				// as the language switch happens.
				localizationProvider.LanguageChanging -= OnLanguageChanged;
				localizationProvider = null;
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Initializes the language provider subscription.
		/// </summary>
		private void InitializeLocalizationProvider()
		{
			// Must run only after the provider field is assigned, because it subscribes through
			// that field.
			localizationProvider.LanguageChanging += OnLanguageChanged;
		}

		/// <summary>
		/// Called when language changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="LanguageChangedEventArgs"/> instance containing the event data.</param>
		private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
		{
			// reload texts in new language
			SetLocalizedTexts();
		}

		/// <summary>
		/// Sets the localized texts.
		/// </summary>
		private void SetLocalizedTexts()
		{
			// Title and AdditionalInfo are both translated on every call, including the call made
			// on each language change.
			Title = localizationProvider.GetTranslation(titleXPath);
			AdditionalInfo = localizationProvider.GetTranslation(additionalInfoXPath);
		}

		#endregion Private Methods
	}
}
