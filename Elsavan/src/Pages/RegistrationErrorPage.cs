/*
 * A Xamarin.Forms content page, with its XAML compiled at build time, whose constructor only loads
 * that markup.
 */
#pragma warning disable
namespace Elsavan.Pages
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class RegistrationErrorPage : global::Xamarin.Forms.ContentPage
	{
		public RegistrationErrorPage ()
		{
			// Builds the page's controls from its XAML; skipping this call would leave the page
			// empty.
			InitializeComponent ();
		}
	}
}
#pragma warning restore
