/*
 * Keeps user preferences as strings through IPropertyManager. Enum settings are stored as their
 * integer values and read back with a default when the entry is missing or unreadable. Derived
 * values such as IsMetric, UnitOfMeasureValue and the localized links are recomputed from storage
 * on every read.
 */
using Elsavan.Core.Contracts;
using Elsavan.Utility.Globalization.Resx;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elsavan.Core.Services
{
    /// <summary>
    /// User preferences kept through IPropertyManager so they last between runs. The language is
    /// stored under "LanguageKey", where the sign-in reads it; the theme is the "ElsavanAppTheme"
    /// preference that the app reads. Changing the units sends Messages.UnitsOfMeasureUpdated
    /// with IsMetric.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        public static class Messages
        {
            public const string UnitsOfMeasureUpdated = "UserSettings.UnitsOfMeasureUpdated";
        }

        private const string LanguageKey = "LanguageKey";
        private const string ThemeKey = "ElsavanAppTheme";
        private const string LinkBase = "https://www.elsavan.example/";

        private readonly IPropertyManager _helper;

        public UserSettings(IPropertyManager helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Parses the stored text as an int and casts it to T, so T must be an enum backed by int
        /// or the unboxing throws InvalidCastException. A missing or non-numeric entry yields
        /// default(T), the zero value.
        /// </summary>
        private T GetEnum<T>(string key) where T : struct =>
            int.TryParse(_helper.GetProperty(key), out var value) ? (T)(object)value : default(T);

        /// <summary>
        /// Stores the enum as its integer text, e.g. the value 1 is saved as "1", which GetEnum
        /// later reads back.
        /// </summary>
        private void SetEnum<T>(string key, T value) where T : struct =>
            _helper.SetProperty(key, ((int)(object)value).ToString());

        public CultureInfo CultureSelection
        {
            // Builds a CultureInfo from the stored name on every read; an unknown stored name
            // makes the constructor throw CultureNotFoundException.
            get => new CultureInfo(LanguageSelection);
            set => LanguageSelection = value.Name;
        }

        public string LanguageSelection
        {
            get
            {
                var language = _helper.GetProperty(LanguageKey);
                // A null or empty entry falls back to en-US, so storing an empty string also reads
                // back as en-US.
                return string.IsNullOrEmpty(language) ? "en-US" : language;
            }
            set => _helper.SetProperty(LanguageKey, value);
        }

        public OnOffToggle AutoConnectWiFiNetwork
        {
            get => GetEnum<OnOffToggle>("SettingsAutoConnectWiFiNetwork");
            set => SetEnum("SettingsAutoConnectWiFiNetwork", value);
        }

        public OnOffToggle SoundsSelection
        {
            get => GetEnum<OnOffToggle>("SettingsSounds");
            set => SetEnum("SettingsSounds", value);
        }

        public SpeedUnits SpeedUnitsSelection
        {
            get => GetEnum<SpeedUnits>("SettingsSpeedUnits");
            set => SetEnum("SettingsSpeedUnits", value);
        }

        public UnitsOfMeasure UnitsOfMeasureSelection
        {
            get => GetEnum<UnitsOfMeasure>("SettingsUnitsOfMeasure");
            set
            {
                SetEnum("SettingsUnitsOfMeasure", value);
                // The value is saved before the message is sent because IsMetric reads storage;
                // this way the message carries the new setting. The message is sent on every set,
                // even when the value is unchanged.
                MessagingCenter.Send(this, Messages.UnitsOfMeasureUpdated, IsMetric);
            }
        }

        public OnOffToggle AutoSyncSelection
        {
            get => GetEnum<OnOffToggle>("SettingsAutoSync");
            set => SetEnum("SettingsAutoSync", value);
        }

        public OnOffToggle EasyConnectSelection
        {
            get => GetEnum<OnOffToggle>("SettingsEasyConnect");
            set => SetEnum("SettingsEasyConnect", value);
        }

        public OnOffToggle FaultNotificationSelection
        {
            get => GetEnum<OnOffToggle>("SettingsFaultNotification");
            set => SetEnum("SettingsFaultNotification", value);
        }

        /// <summary>
        /// NativeName is the language's own name for itself, e.g. fr-FR gives français (France).
        /// </summary>
        public string TranslatedLanguageValue => CultureSelection.NativeName;

        public string UnitOfMeasureValue => IsMetric ? AppResources.Metric : AppResources.ImperialUS;

        public long LastModifiedDate
        {
            // A missing or unparsable entry reads as 0.
            get => long.TryParse(_helper.GetProperty("SettingsLastModifiedDate"), out var value) ? value : 0;
            set => _helper.SetProperty("SettingsLastModifiedDate", value.ToString());
        }

        public bool IsMetric => UnitsOfMeasureSelection == UnitsOfMeasure.Metric;

        public bool IsSoundEnabled => SoundsSelection == OnOffToggle.On;

        public bool IsAutoSyncEnabled => AutoSyncSelection == OnOffToggle.On;

        public string ThemeSelection
        {
            // Uses Xamarin.Essentials Preferences directly rather than IPropertyManager, and
            // returns an empty string when no theme has been stored.
            get => Preferences.Get(ThemeKey, "");
            set => Preferences.Set(ThemeKey, value);
        }

        /// <summary>
        /// Each link is LinkBase, then the current language name, then a fixed path; e.g. with no
        /// language stored, the FAQ link ends in en-US/faq.
        /// </summary>
        public string GetLocalizedPrivacyPolicyURL() => $"{LinkBase}{LanguageSelection}/privacy-policy";

        public string GetLocalizedDoNotSellURL() => $"{LinkBase}{LanguageSelection}/do-not-sell";

        public string GetLocalizedTermsOfUseURL() => $"{LinkBase}{LanguageSelection}/terms-of-use";

        public string GetLocalizedVVMProductPage() => $"{LinkBase}{LanguageSelection}/product";

        public string GetFaqUrl() => $"{LinkBase}{LanguageSelection}/faq";

        public string GetModuleStoreUrl() => $"{LinkBase}{LanguageSelection}/store";
    }
}
