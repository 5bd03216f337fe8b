/*
 * A XAML markup extension that turns a resource key into localized text. The constructor reads the
 * current culture from the platform's ILocalize service and creates one shared ResourceManager
 * over the embedded AppResources. ProvideValue looks up Text in that culture, falls back to the
 * key itself, adds Prepend and Append, and can upper-case the result.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Utility.Globalization
{
    /// <summary>
    /// ContentProperty lets the key be written without naming Text in the markup.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "Elsavan.Utility.Globalization.Resx.AppResources";
        /// <summary>
        /// It is static so all instances share one manager, which the first constructor call
        /// creates.
        /// </summary>
        static ResourceManager _resourceManager;

        public TranslateExtension()
		{
            // The culture is captured at construction, so a later culture change does not affect
            // this instance.
            ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

            if (_resourceManager == null)
            {
                _resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            }
        }

        public string Text { get; set; }

        public bool UpperValue { get; set; }

        public string Append { get; set; }
        public string Prepend { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key gives an empty string and no lookup is made.
            if (Text == null)
                return "";

            var translation = _resourceManager.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }

            // Prepend and Append values that are only whitespace are ignored. For example, key
            // "Hello" translated as "Hola" with Append ":" and UpperValue set gives "HOLA:".
            if (!string.IsNullOrWhiteSpace(Prepend))
            {
                translation = Prepend + translation;
            }

            if (!string.IsNullOrWhiteSpace(Append))
            {
                translation += Append;
            }

            if (UpperValue)
            {
                // ToUpper uses the current thread culture, not ci.
                return translation.ToUpper();
            }
            else
            {
                return translation;
            }
        }
    }
}
