/*
 * Exposes the store's connection string as an application-scoped setting whose default names the
 * SQLite file SwCompatibility.db under the |DataDirectory| placeholder, which callers must resolve
 * before opening a connection.
 */
using System.Configuration;

namespace FirmwareManager.SwCompatibility
{
    /// <summary>The store's connection string; a host configuration file may set another.</summary>
    internal sealed class SwCompatibilitySettings : ApplicationSettingsBase
    {
        public static SwCompatibilitySettings Default { get; } = new SwCompatibilitySettings();

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Data Source=|DataDirectory|SwCompatibility.db")]
        public string SwCompatibilityConnectionString => (string)this[nameof(this.SwCompatibilityConnectionString)];
    }
}
