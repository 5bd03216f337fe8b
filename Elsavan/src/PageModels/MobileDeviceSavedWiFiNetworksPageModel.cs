/*
 * Lists the WiFi networks saved in the local database for the signed-in user and current dealer.
 * It lets the user delete one after confirming, and it exposes the auto-connect preference. Each
 * appearance starts a background load that filters by UserId and DealerNumber, sorts by
 * PriorityIndex and refills the bound collection on the main thread. Deleting removes the network
 * from the list, then its secure-storage entry keyed by BSSID, then its database row.
 * AutoConnectEnabled writes straight through to IUserSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services;
using Elsavan.Controls;
using System.Windows.Input;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Database;
using Elsavan.Database.Models;
using Xamarin.Forms;
using Elsavan.Utility;
using Xamarin.Essentials;

namespace Elsavan.PageModels
{
    public class MobileDeviceSavedWiFiNetworksPageModel : BasePageModel
    {
        private bool _accessHamburgerMenu;
        private ObservableCollectionEx<WiFiNetwork> _wiFiNetworks;
        private IDatabaseRepository<WiFiNetwork> _wifiNetworkDatabaseRepository;
        private IUserSettings _userSettings;
        private bool _autoConnectEnabled;
        private ILicenseClientService _licenseClientService;
        private ICloudService _cloudService;

        public MobileDeviceSavedWiFiNetworksPageModel(IDatabaseRepository<WiFiNetwork> wifiNetworkDatabaseRepository, IUserSettings userSettings, ILicenseClientService licenseClientService, ICloudService cloudService)
        {
            _wifiNetworkDatabaseRepository = wifiNetworkDatabaseRepository;
            _userSettings = userSettings;
            _licenseClientService = licenseClientService;
            _cloudService = cloudService;
            HamburgerMenuCommand = new Command(() => { HamburgerMenu(); });
            DeleteWiFiNetworkCommand = new Command<object>(async (obj) => { await DeleteWiFiNetwork(obj); });
            // The collection is created once; GetNetworks clears and refills it instead of
            // replacing it, so bindings keep the same instance.
            WiFiNetworks = new ObservableCollectionEx<WiFiNetwork>();
            
            // If the setting cannot be read, default to ON
            try
            {
                // Assigning through the property means the setter writes the value back to
                // settings. That is the value just read, or On when reading threw.
                AutoConnectEnabled = (_userSettings.AutoConnectWiFiNetwork == OnOffToggle.On ? true : false);
            }
            catch (Exception)
            {
                AutoConnectEnabled = true;
            }
        }

        public bool AutoConnectEnabled
        {
            get { return _autoConnectEnabled; }
            set
            {
                _autoConnectEnabled = value;
                RaisePropertyChanged(nameof(AutoConnectEnabled));
                // Persisted on every assignment, with no check that the value changed.
                _userSettings.AutoConnectWiFiNetwork = (value == true ? OnOffToggle.On : OnOffToggle.Off);
            }
        }

        public bool AccessHamburgerMenu
        {
            get { return _accessHamburgerMenu; }
            set
            {
                // Only HamburgerMenu sets this, always to true; nothing here resets it to false. A
                // repeat assignment still raises a change.
                _accessHamburgerMenu = value;
                RaisePropertyChanged(nameof(AccessHamburgerMenu));
            }
        }

        public ObservableCollectionEx<WiFiNetwork> WiFiNetworks
        {
            get { return _wiFiNetworks; }
            set
            {
                _wiFiNetworks = value;
                RaisePropertyChanged(nameof(WiFiNetworks));
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The load runs off the UI thread and is not awaited, so the page appears before the
            // list is filled.
            Task.Run(async () => await GetNetworks());
        }

        public async Task DeleteWiFiNetwork(object o)
        {
            // Any argument that is not a WiFiNetwork, including null, is ignored.
            if (o is WiFiNetwork)
            {
                WiFiNetwork network = (WiFiNetwork)o;
                string message = AppResources.AreYouSureDeleteNetwork;
                // The {NETWORK} placeholder is replaced with the SSID; for example, a template
                // "Delete {NETWORK}?" with Ssid "Boat" becomes "Delete Boat?".
                message = message.Replace("{NETWORK}", network.Ssid);
                // DisplayAlert returns true only when the accept button, here labelled Delete, is
                // tapped.
                var confirmed = await CoreMethods.DisplayAlert(AppResources.DeleteNetwork, message, AppResources.Delete, AppResources.Cancel);

                if (confirmed)
                {
                    // The network leaves the visible list before the storage and database deletes
                    // run.
                    WiFiNetworks.Remove(network);

                    // Remove any saved passwords for the network from secure storage as well
                    try
                    {
                        // Secure-storage failures are swallowed, so the database row is still
                        // deleted below.
                        SecureStorage.Remove(network.BSSID.ToString());
                    }
                    catch (Exception)
                    {

                    }

                    await _wifiNetworkDatabaseRepository.DeleteItem(network.Id);
                }
            }
        }

        private async Task GetNetworks()
        {
            var networks = await _wifiNetworkDatabaseRepository.GetItems();
            // All rows are loaded, then filtered in memory; License.DealerNumber is read again for
            // each row.
            networks = networks.Where(t => t.UserId == _cloudService.UserId && t.DealerNumber == _licenseClientService.License.DealerNumber).ToList();
            // OrderBy is stable, so networks with equal PriorityIndex keep the order the
            // repository returned.
            networks = networks.OrderBy(t => t.PriorityIndex).ToList();
            
            // The collection is changed on the main thread because bound views receive its change
            // events.
            Device.BeginInvokeOnMainThread(() => 
            {
                // The collection is cleared first, so repeated appearances replace the list rather
                // than appending duplicates.
                WiFiNetworks.Clear();

                foreach (WiFiNetwork network in networks)
                {
                    WiFiNetworks.Add(network);
                }
            });
        }

        private void HamburgerMenu()
        {
            AccessHamburgerMenu = true;
        }

        public ICommand DeleteWiFiNetworkCommand { get; private set; }

        public ICommand HamburgerMenuCommand { get; private set; }
    }
}
