/*
 * Inputs for the Wi-Fi password popup: the chosen network, manually entered SSID and password, and
 * commands for cancel, connect and manual connect.
 */
using System.Windows.Input;
using Elsavan.Database.Models;
using Elsavan.Utility.Attributes;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
	public class EnterWiFiPasswordPopupPageOptions
	{
		/// <summary>
		/// Static, so this one string is shared by all instances rather than held per options
		/// object.
		/// </summary>
		public static string NETWORK_NAME_PASS_SEPARATOR = "|**MERCURY_ELSAVAN**|";
		public WiFiNetwork WiFiNetwork { get; set; }
		public ICommand CancelCommand { get; set; }
		public ICommand ConnectCommand { get; set; }
		public string ManuallyEnteredSsid { get; set; }
		public string ManuallyEnteredPassword { get; set; }
		public ICommand ConnectManuallyCommand { get; set; }
	}
}
