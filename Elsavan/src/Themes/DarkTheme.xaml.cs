/*
 * A resource dictionary whose entries come from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Themes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DarkTheme : ResourceDictionary
	{
		public DarkTheme()
		{
			// Fills this dictionary with the resources declared in that XAML.
			InitializeComponent();
		}
	}
}
