/*
 * Lets the user choose a light or dark theme. Each set of IsLightTheme saves the choice under
 * "ElsavanAppTheme". It then replaces the app's merged resource dictionaries with a single
 * DarkTheme or LightTheme. Done pops back with true only when the final theme differs from the one
 * on entry.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Elsavan.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Elsavan.Utility.Attributes;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Controls.Popups;
using Elsavan.Controls;
using Elsavan.Core.Contracts;
using Elsavan.Database;
using Elsavan.Utility;
using Elsavan.Models;
using Elsavan.Database.Models;
using Elsavan.Core.Models;
using Polly;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;
using Elsavan.Themes;

namespace Elsavan.PageModels
{
	public class ThemePageModel : BasePageModel
	{
		private bool _isLightTheme;
		private string _themWhenEntering;
		private bool _hasThemeBeenUpdated;

		public ThemePageModel()
		{
			DoneCommand = new Command(async () => { await Done(); });

			// The constructor goes through the IsLightTheme setter. Opening the page therefore
			// rewrites the preference and reapplies the theme. Only an exact "Dark" selects dark.
			string theme = string.Empty;
			if (Preferences.ContainsKey("ElsavanAppTheme"))
			{
				theme = Preferences.Get("ElsavanAppTheme", "");
			}

			if (!string.IsNullOrWhiteSpace(theme))
			{
				if (string.Equals(theme, "Dark"))
				{
					IsLightTheme = false;
				}
				else
				{
					IsLightTheme = true;
				}
			}
			else
			{
				IsLightTheme = true;
			}

			_themWhenEntering = IsLightTheme ? "Light" : "Dark";
		}

		public bool IsLightTheme
		{
			get => _isLightTheme;
			set
			{
				Preferences.Set("ElsavanAppTheme", value ? "Light" : "Dark");

				_isLightTheme = value;
				RaisePropertyChanged(nameof(IsLightTheme));

				var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
				if (mergedDictionaries != null)
				{
					// Clear removes every merged dictionary, not just a theme one, before the
					// single theme is added.
					mergedDictionaries.Clear();

					if (!_isLightTheme)
					{
						mergedDictionaries.Add(new DarkTheme());
					}
					else
					{
						mergedDictionaries.Add(new LightTheme());
					}
				}
			}
		}

		private async Task Done()
		{
			var theme = IsLightTheme ? "Light" : "Dark";
			// Compares the final choice with the entry choice, not each toggle. For example,
			// entering on Light, switching to Dark and back to Light pops with false.
			if (!string.Equals(_themWhenEntering, theme))
			{
				_hasThemeBeenUpdated = true;
			}
			await CoreMethods.PopPageModel((object)_hasThemeBeenUpdated, true);
		}

		public ICommand DoneCommand { get; private set; }
	}
}
