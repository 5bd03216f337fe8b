using System.Globalization;

namespace Elsavan.Utility.Globalization
{
    /// <summary>
    /// Platform hook that reports and sets the user's culture.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
