/*
 * Shows a web chat in a WebView. Init builds its URL from a module id and conversation id, plus
 * the user's locale, units and dealer number. A connectivity handler, attached only while the page
 * is visible, sets NetworkLost when internet access drops. The view can then show Header and
 * Message. Back pops one page and Exit pops two.
 */
using System;
using System.Net;
using System.Windows.Input;
using Elsavan.Core.Contracts;
using Elsavan.Utility.Globalization.Resx;
using Xamarin.Forms;
using Elsavan.Utility.Attributes;
using Xamarin.Essentials;

namespace Elsavan.PageModels
{
	public class WebChatBotConfigurationPageModel : BasePageModel
	{
		private bool _networkLost;

		private string _locale;
		private string _dealer;
		private string _unit;

		public WebViewSource WebViewSource { get; set; }
		public ICommand BackCommand { get; set; }
		public ICommand ExitCommand { get; set; }

		public bool NetworkLost
		{
			get => _networkLost;
			set
			{
				_networkLost = value;
				RaisePropertyChanged(nameof(NetworkLost));
			}
		}
		public string Header => AppResources.InternetConnectionLost;
		public string Message => AppResources.ConfigurationUnableToProceed;

		public WebChatBotConfigurationPageModel(IUserSettings settings, ILicenseClientService licenseService)
		{
			// Falls back when the service, its license or the dealer number is null. The fallback
			// text is encoded into the URL as "App+Not+Registered".
			_dealer = licenseService?.License?.DealerNumber ?? "App Not Registered";
			// The units parameter is the enum value's name.
			_unit = settings.UnitsOfMeasureSelection.ToString();
			_locale = settings.LanguageSelection;

			BackCommand = new Command(async () => { await CoreMethods.PopPageModel(false, true); });
			// Two pops in sequence leave both this page and the one beneath it.
			ExitCommand = new Command(async () =>
			{
				await CoreMethods.PopPageModel(false, true);
				await CoreMethods.PopPageModel(false, true);
			});
		}

		// Subscribed while the page is shown, so a closed page no longer handles the changes.
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
			Connectivity.ConnectivityChanged += OnConnectivityChanged;
		}

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
			Connectivity.ConnectivityChanged -= OnConnectivityChanged;
		}

		private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			// Any access other than full Internet, such as ConstrainedInternet, Local or None,
			// counts as lost.
			if (e.NetworkAccess != NetworkAccess.Internet)
			{
				NetworkLost = true;
			}
			else
			{
				NetworkLost = false;
			}
		}

		public override void Init(object initData)
		{
			// initData must be a (string, string) tuple of module id then conversation id;
			// anything else makes this cast throw.
			var(moduleId, conversationId) = ((string,string))initData ;

			// Values are URL encoded, and the theme is always "dark".
			var url =
				$"https://chatbot-host.example/?id={WebUtility.UrlEncode(conversationId)}&locale={WebUtility.UrlEncode(_locale)}&theme={"Dark".ToLower()}&dealer={WebUtility.UrlEncode(_dealer)}&units={WebUtility.UrlEncode(_unit)}&config={WebUtility.UrlEncode(moduleId)}";

			// WebViewSource has a plain setter with no change notification, so only this
			// assignment in Init sets it.
			WebViewSource = new UrlWebViewSource { Url = url };
			
			base.Init(initData);
		}
	}
}
