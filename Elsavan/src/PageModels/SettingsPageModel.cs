/*
 * Page model for the settings list. It builds language and units rows from IUserSettings, but only
 * the units row goes into SettingOptions. Tapping a row runs that row's command and clears the
 * selection. While the page is visible, units changes arrive through MessagingCenter. When a
 * pushed page returns true, both row subtexts are re-read.
 */
using System;
using Elsavan.Core.Contracts;
using Elsavan.Utility.Attributes;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Elsavan.Views.Models;
using Elsavan.Core.Services;
using Elsavan.Utility.Globalization.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
	public class SettingsPageModel : BasePageModel
	{
		private ObservableCollection<HeaderAndSubTextOption> _settingOptions;
		private HeaderAndSubTextOption _selectedItem;
		private HeaderAndSubTextOption _languageOption;
		private HeaderAndSubTextOption _unitOption;
		private IUserSettings _settings;
		private bool _accessHamburgerMenu;

		public SettingsPageModel(IUserSettings settings)
		{
			_settings = settings;

			// The commands must exist before the rows are built below, because each row captures
			// one of them. Built later, the row's Command would be null.
			HamburgerMenuCommand = new Command(() => { HamburgerMenu(); });
			SelectionChangedCommand = new Command(() => { SelectionChanged(); });
			LanguageCommand = new Command(async () => { await Language(); });
			UnitsOfMeasurementCommand = new Command(async () => { await UnitsOfMeasurement(); });

			GetCurrentTheme();

			_languageOption = new HeaderAndSubTextOption
			{
				MainText = AppResources.Language,
				SubText = settings.TranslatedLanguageValue,
				Command = LanguageCommand
			};

			_unitOption = new HeaderAndSubTextOption
			{
				MainText = AppResources.UnitsOfMeasurement,
				SubText = settings.UnitOfMeasureValue,
				Command = UnitsOfMeasurementCommand
			};

			// Only the units row is listed. _languageOption is still built and updated in
			// ReverseInit.
			SettingOptions = new ObservableCollection<HeaderAndSubTextOption>
			{
				_unitOption
			};
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			// Subscribed here and removed in ViewIsDisappearing, so units updates are handled only
			// while the page is shown.
			MessagingCenter.Subscribe<UserSettings, bool>(
				this,
				UserSettings.Messages.UnitsOfMeasureUpdated,
				(userSettings, arg) => OnUnitOfMeasureUpdate(arg));

			base.ViewIsAppearing(sender,e);
			GetCurrentTheme();
		}

		public override void ReverseInit(object returnedData)
		{
			base.ReverseInit(returnedData);

			// ThemePageModel.Done pops back with a bool that is true only when the theme differs
			// from the one on entry. A true value re-reads the language and units texts from
			// settings. Any other data, or false, changes nothing.
			if (returnedData is bool)
			{
				bool data = (bool) returnedData;

				if (data == true)
				{
					GetCurrentTheme();
					_languageOption.SubText = _settings.TranslatedLanguageValue;
					_unitOption.SubText = _settings.UnitOfMeasureValue;
				}

			}
		}

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
			MessagingCenter.Unsubscribe<UserSettings, bool>(
				this,
				UserSettings.Messages.UnitsOfMeasureUpdated);
		}

		public ICommand SelectionChangedCommand { get; private set; }
		public ICommand LanguageCommand { get; private set; }
		public ICommand UnitsOfMeasurementCommand { get; private set; }
		public ICommand ThemeCommand { get; private set; }
		public ICommand HamburgerMenuCommand { get; private set; }

		void HamburgerMenu()
		{
			AccessHamburgerMenu = true;
		}

		/// <summary>
		/// Only the exact stored value "Dark" gives "Dark". A missing key, a blank value or "dark"
		/// in lowercase all give "Light".
		/// </summary>
		string GetCurrentTheme()
		{
			string theme = string.Empty;
			if (Preferences.ContainsKey("ElsavanAppTheme"))
			{
				theme = Preferences.Get("ElsavanAppTheme", "");
			}

			if (!string.IsNullOrWhiteSpace(theme))
			{
				if (string.Equals(theme, "Dark"))
				{
					theme = "Dark";
				}
				else
				{
					theme = "Light";
				}
			}
			else
			{
				theme = "Light";
			}

			return theme;
		}

		/// <summary>
		/// Clearing SelectedItem afterwards means tapping the same row again raises a new selection
		/// change.
		/// </summary>
		void SelectionChanged()
		{
			if (_selectedItem != null)
			{
				_selectedItem.Command.Execute(null);
			}

			SelectedItem = null;
		}

		/// <summary>
		/// Each tap builds a fresh LanguagePageModel over the same settings and shows its action
		/// sheet; no page is pushed.
		/// </summary>
		async Task Language()
		{
			var languageModel = new LanguagePageModel(_settings);
			languageModel.DisplayActionSheet();
		}

		async Task UnitsOfMeasurement()
		{
			var unitsOfMeasurementModel = new UnitsOfMeasurementPageModel(_settings);
			unitsOfMeasurementModel.DisplayActionSheet();
		}

		/// <summary>
		/// The bool that ThemePageModel pops back with is received in ReverseInit.
		/// </summary>
		async Task Theme()
		{
			await CoreMethods.PushPageModel<ThemePageModel>(true, true);
		}

		/// <summary>
		/// The metric argument is not read; the subtext is reloaded from settings instead.
		/// </summary>
		private void OnUnitOfMeasureUpdate(bool metric)
		{
			_unitOption.SubText = _settings.UnitOfMeasureValue;
		}

		/// <summary>
		/// HamburgerMenuCommand sets this to true. The setter raises PropertyChanged on every set,
		/// even when the value is unchanged.
		/// </summary>
		public bool AccessHamburgerMenu
		{
			get => _accessHamburgerMenu;
			set
			{
				_accessHamburgerMenu = value;
				RaisePropertyChanged(nameof(AccessHamburgerMenu));

			}
		}

		public HeaderAndSubTextOption SelectedItem
		{
			get => _selectedItem;
			set
			{
				_selectedItem = value;
				RaisePropertyChanged(nameof(SelectedItem));
			}
		}
		public ObservableCollection<HeaderAndSubTextOption> SettingOptions
		{
			get => _settingOptions;
			set
			{
				_settingOptions = value;
				RaisePropertyChanged(nameof(SettingOptions));
			}
		}
	}
}
