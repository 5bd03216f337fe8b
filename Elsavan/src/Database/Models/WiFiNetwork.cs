using System;
using Elsavan.Core.Models.Bluetooth.WiFi;
using SQLite;

namespace Elsavan.Database.Models
{
	/// <summary>
	/// A Wi-Fi network seen by a module, or saved on the phone (its password is kept in secure
	/// storage under the BSSID, not here).
	/// </summary>
	public class WiFiNetwork
	{
		public WiFiNetwork()
		{
		}

		public WiFiNetwork(AccessPoint ap)
		{
			Id = Guid.NewGuid();
			Ssid = ap.SSID;
			BSSID = ap.BSSID;
			SignalStrength = ap.SignalStrength;
			Security = ap.Security;
			IsHidden = ap.IsHidden;
			Channel = ap.Channel;
		}

		[PrimaryKey]
		public Guid Id { get; set; }

		public string Ssid { get; set; }

		public string BSSID { get; set; }

		public int SignalStrength { get; set; }

		public WiFiSecurity Security { get; set; }

		public bool IsHidden { get; set; }

		public int Channel { get; set; }

		public int PriorityIndex { get; set; }

		public string UserId { get; set; }

		public string DealerNumber { get; set; }
	}
}
