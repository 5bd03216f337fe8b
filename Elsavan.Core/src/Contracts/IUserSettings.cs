/*
 * Declares user preferences as settable properties typed with OnOffToggle, SpeedUnits,
 * UnitsOfMeasure and CultureInfo. It adds read-only values such as IsMetric and IsSoundEnabled,
 * and methods that return URL strings.
 */
using Elsavan.Core.Services;
using System.Globalization;

namespace Elsavan.Core.Contracts
{
    public interface IUserSettings
    {
        /// <summary>
        /// CultureSelection and LanguageSelection are both settable, and the interface does not tie
        /// one to the other.
        /// </summary>
        CultureInfo CultureSelection { get; set; }

        string LanguageSelection { get; set; }
        
        OnOffToggle AutoConnectWiFiNetwork { get; set; }

        OnOffToggle SoundsSelection { get; set; }
        
        SpeedUnits SpeedUnitsSelection { get; set; }
        
        UnitsOfMeasure UnitsOfMeasureSelection { get; set; }
        
        OnOffToggle AutoSyncSelection { get; set; }
        
        OnOffToggle EasyConnectSelection { get; set; }
        
        OnOffToggle FaultNotificationSelection { get; set; }

        string TranslatedLanguageValue { get; }

        string UnitOfMeasureValue { get; }

        /// <summary>
        /// Held as a long; the interface fixes neither its unit nor its epoch.
        /// </summary>
        long LastModifiedDate { get; set; }

        bool IsMetric { get; }

        bool IsSoundEnabled { get; }
        
        bool IsAutoSyncEnabled { get; }

        string ThemeSelection { get; set; }

        string GetLocalizedPrivacyPolicyURL();

        string GetLocalizedDoNotSellURL();

        string GetLocalizedTermsOfUseURL();

        string GetLocalizedVVMProductPage();

        string GetFaqUrl();

        string GetModuleStoreUrl();
    }
}
