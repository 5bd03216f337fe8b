/*
 * Lets the user pick an app language from a popup list of native language names and turns the pick
 * into a culture code such as "de-DE". DisplayActionSheet builds the list, subscribes to the
 * popup's completion event and only then pushes the popup. When the user picks, the handler maps
 * the name to a code and writes it through LanguageSetting into the injected settings, then calls
 * App.CreateMainPage. A null selection or Cancel does nothing.
 */
using System;
using Elsavan.Controls.Popups;
using Elsavan.Core.Contracts;
using Elsavan.Utility.Globalization.Resx;
using Rg.Plugins.Popup.Services;

namespace Elsavan.PageModels
{
	public class LanguagePageModel : BasePageModel
	{
		/// <summary>
		/// Holds the last code set here; it starts null rather than being read from _settings, so
		/// the first pick is always compared against null.
		/// </summary>
		private string _languageSetting;
		private IUserSettings _settings;

		/// <summary>
		/// The setter updates both the cached field and the user settings, so every assignment is
		/// also stored in settings.
		/// </summary>
		private string LanguageSetting
		{
			get
			{
				return _languageSetting;
			}
			set
			{
				_languageSetting = value;
				_settings.LanguageSelection = value;
			}
		}

		public LanguagePageModel(IUserSettings settings)
		{
			_settings = settings;
		}

		public async void DisplayActionSheet()
		{
			// These names must match the strings compared in the handler exactly; a name with no
			// matching branch sets no code.
			string[] buttons = { "Čeština", "Dansk", "Nederlands", "English (U.S.)", "Suomi", "Français", "Deutsch", "Ελληνικά", "Bahasa Indonesia", "Italiano", "日本語", "한국어", "Norsk Bokmål", "Polski", "Português (Brasil)", "Português (Portugal)", "Русский", "简化字", "Español", "Svenska", "ไทย", "Türkçe", "Tiếng Việt" };
			ModalActionSheetPage actionSheetView = new ModalActionSheetPage(
				AppResources.Language,
                buttons,
				AppResources.Cancel);

			// Subscribed before the push so the handler is in place when the popup completes.
			actionSheetView.CompletionEvent += (sender, args) =>
			{
				var value = args.SelectedOption;
				if (value != null)
				{
					// Cancel is recognised by comparing against the same resource text passed as
					// the popup's cancel button.
					if (!value.Equals(AppResources.Cancel))
					{
						// Each branch skips when the chosen code equals the cached one; picking
						// Deutsch twice sets "de-DE" only once, and the second pick falls through
						// every branch.
						if (value.Equals("Čeština") && (LanguageSetting != "cs-CZ"))
						{
							LanguageSetting = "cs-CZ";
						}
						else if (value.Equals("Dansk") && (LanguageSetting != "da-DK"))
						{
							LanguageSetting = "da-DK";
						}
						else if (value.Equals("Nederlands") && (LanguageSetting != "nl-NL"))
						{
							LanguageSetting = "nl-NL";
						}
						else if (value.Equals("English (U.S.)") && (LanguageSetting != "en-US"))
						{
							LanguageSetting = "en-US";
						}
						else if (value.Equals("Suomi") && (LanguageSetting != "fi-FI"))
						{
							LanguageSetting = "fi-FI";
						}
						else if (value.Equals("Français") && (LanguageSetting != "fr-FR"))
						{
							LanguageSetting = "fr-FR";
						}
						else if (value.Equals("Deutsch") && (LanguageSetting != "de-DE"))
						{
							LanguageSetting = "de-DE";
						}
						else if (value.Equals("Ελληνικά") && (LanguageSetting != "el-GR"))
						{
							LanguageSetting = "el-GR";
						}
						else if (value.Equals("Bahasa Indonesia") && (LanguageSetting != "id-ID"))
						{
							LanguageSetting = "id-ID";
						}
						else if (value.Equals("Italiano") && (LanguageSetting != "it-IT"))
						{
							LanguageSetting = "it-IT";
						}
						else if (value.Equals("日本語") && (LanguageSetting != "ja-JP"))
						{
							LanguageSetting = "ja-JP";
						}
						else if (value.Equals("한국어") && (LanguageSetting != "ko-KR"))
						{
							LanguageSetting = "ko-KR";
						}
						else if (value.Equals("Norsk Bokmål") && (LanguageSetting != "nb-NO"))
						{
							LanguageSetting = "nb-NO";
						}
						else if (value.Equals("Polski") && (LanguageSetting != "pl-PL"))
						{
							LanguageSetting = "pl-PL";
						}
						else if (value.Equals("Português (Brasil)") && (LanguageSetting != "pt-BR"))
						{
							LanguageSetting = "pt-BR";
						}
						else if (value.Equals("Português (Portugal)") && (LanguageSetting != "pt-PT"))
						{
							LanguageSetting = "pt-PT";
						}
						else if (value.Equals("Русский") && (LanguageSetting != "ru-RU"))
						{
							LanguageSetting = "ru-RU";
						}
						else if (value.Equals("简化字") && (LanguageSetting != "zh-CN"))
						{
							LanguageSetting = "zh-CN";
						}
						else if (value.Equals("Español") && (LanguageSetting != "es-ES"))
						{
							LanguageSetting = "es-ES";
						}
						else if (value.Equals("Svenska") && (LanguageSetting != "sv-SE"))
						{
							LanguageSetting = "sv-SE";
						}
						else if (value.Equals("ไทย") && (LanguageSetting != "th-TH"))
						{
							LanguageSetting = "th-TH";
						}
						else if (value.Equals("Türkçe") && (LanguageSetting != "tr-TR"))
						{
							LanguageSetting = "tr-TR";
						}
						else if (value.Equals("Tiếng Việt") && (LanguageSetting != "vi-VN"))
						{
							LanguageSetting = "vi-VN";
						}
						// Runs for any non-cancel pick, even when no code changed.
						App.CreateMainPage(true);
					}
				}
			};
			// Awaits only the push; the choice is handled later by the event, and because the
			// method is async void, its exceptions are not returned to the caller.
			await PopupNavigation.Instance.PushAsync(actionSheetView);
		}
	}
}
