/*
 * Code-behind for a page listing saved Wi-Fi networks, with the navigation bar hidden. Once a
 * binding context arrives, it is kept as the page model, and its change notifications open or
 * close the flyout menu that matches the connection state. Reordering the list writes each
 * network's position back to the database as its priority index, and selecting an item hands it to
 * the page model for deletion.
 */
using System;
using System.ComponentModel;
using System.Linq;
using FreshMvvm;
using Elsavan.Controls;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elsavan.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MobileDeviceSavedWiFiNetworksPage : ContentPage
    {
        private MobileDeviceSavedWiFiNetworksPageModel _pageModel;

        public MobileDeviceSavedWiFiNetworksPage()
        {

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The null check on _pageModel attaches the handler once, for the first non-null
            // context; later context changes are ignored.
            if (BindingContext != null && _pageModel == null)
            {
                _pageModel = (MobileDeviceSavedWiFiNetworksPageModel)BindingContext;
                _pageModel.PropertyChanged += _pageModel_PropertyChanged;
            }
        }

        private void _pageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each notification for this property flips IsPresented, whatever the property's
            // value, so it acts as a toggle.
            if (e.PropertyName == nameof(MobileDeviceSavedWiFiNetworksPageModel.AccessHamburgerMenu))
            {
                if (App.IsConnected)
                {
                    App.ConnectedMasterDetailNavigationContainer.IsPresented = !App.ConnectedMasterDetailNavigationContainer.IsPresented;
                }
                else
                {
                    App.MainMasterDetailNavigationContainer.IsPresented = !App.MainMasterDetailNavigationContainer.IsPresented;
                }
            }
        }

        private async void WifiNetworksList_ItemsReordered(object sender, ItemReorderedEventArgs e)
        {
            try
            {
                var wifiNetworkDatabaseRepository = FreshIOC.Container.Resolve<IDatabaseRepository<WiFiNetwork>>();

                if (wifiNetworkDatabaseRepository != null)
                {
                    var allNetworks = await wifiNetworkDatabaseRepository.GetItems();

                    if (allNetworks != null)
                    {
                        var i = 0;
                        // Positions follow the page model's list order, so the third item gets
                        // PriorityIndex 2. A network with no stored match still uses up its index.
                        foreach (var network in _pageModel.WiFiNetworks)
                        {
                            // Stored rows are matched by BSSID; with duplicates, only the first
                            // match is updated.
                            var backendNetwork = allNetworks.FirstOrDefault(t => t.BSSID == network.BSSID);
                            if (backendNetwork != null)
                            {
                                backendNetwork.PriorityIndex = i;
                                await wifiNetworkDatabaseRepository.Save(backendNetwork);
                            }

                            i++;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private async void wifiNetworksList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Selecting an item deletes it straight away, with no confirmation step here.
                if (e.SelectedItem is WiFiNetwork)
                {
                    WiFiNetwork networkToDelete = (WiFiNetwork)e.SelectedItem;

                    await _pageModel.DeleteWiFiNetwork(networkToDelete);
                }
            }
        }
    }
}
