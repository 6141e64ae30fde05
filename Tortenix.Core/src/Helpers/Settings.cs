/*
 * Persists one general settings string through Xamarin.Essentials Preferences under a fixed key;
 * reading before anything is stored returns an empty string.
 */
using Xamarin.Essentials;

namespace Tortenix.Core.Helpers
{
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// Allgemeine Einstellungen
        /// </summary>
        public static string GeneralSettings
        {
            get => Preferences.Get(SettingsKey, SettingsDefault);
            set => Preferences.Set(SettingsKey, value);
        }
    }
}
