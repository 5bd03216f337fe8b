/*
 * Carries the network being connected to, an SSID, and whether the SSID field can be edited.
 */
using Elsavan.Database.Models;

namespace Elsavan.Models
{
	public class WiFiSettingOptions
	{
		public WiFiNetwork NetworkAttemptingToConnect { get; set; } = null;
		public string Ssid { get; set; } = null;

		public bool SsidFieldEnabled { get; set; }
	}
}
