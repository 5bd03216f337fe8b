/*
 * Holds the settings for a title popup that offers a cancel/confirm choice. These are an optional
 * Wi-Fi list, a selected device, an extra button, the button texts, the commands, a callback for
 * network selection and a saved-match flag. Reference members start as null and the flag starts
 * false; nothing here checks them.
 */
using System;
using System.Collections.Generic;
using Elsavan.Models;
using System.Windows.Input;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Database.Models;
using Elsavan.Utility;
using Elsavan.Controls;
using Elsavan.Core.Contracts;

namespace Elsavan.Models
{
	public class TitlePopupDecisionOptions
	{
		public List<WiFiNetwork> AvailableWiFiNetworks { get; set; } = null;
		public CalistoDevice SelectedCalistoDevice { get; set; } = null;
		public ContentViewButton OptionalButton { get; set; } = null;
		public string CancelText { get; set; }
		public string ConfirmText { get; set; }
		public ICommand CancelCommand { get; set; } = null;
		public ICommand ConfirmCommand { get; set; } = null;
		public Action<WiFiNetwork> SelectedNetworkChanged { get; set; } = null;
		public bool CheckForSavedMobileDeviceWiFiMatch { get; set; } = false;

	}
}
