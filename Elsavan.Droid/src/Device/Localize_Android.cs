using System.Globalization;
using System.Threading;
using Elsavan.Utility.Globalization;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elsavan.Droid.Device.Localize_Android))]

namespace Elsavan.Droid.Device
{
    /// <summary>
    /// The language chosen in the settings (UserSettings keeps it under "LanguageKey"), else the
    /// phone's locale as a .NET culture (e.g. en_US becomes en-US); an unknown one falls back to
    /// its language, then to English.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class Localize_Android : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            string netLanguage = FreshMvvm.FreshIOC.Container.Resolve<Elsavan.Core.Contracts.IPropertyManager>().GetProperty("LanguageKey")
                ?? Java.Util.Locale.Default.ToString().Replace('_', '-');
            try
            {
                return new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(netLanguage.Split('-')[0]);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en");
                }
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
