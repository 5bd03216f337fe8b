/*
 * Builds the side-menu view model: five entries, each a HeaderAndSubTextOption that pairs a
 * localized label with the command it runs. The constructor creates every command first and then
 * the option list, so each entry captures an already-assigned command. MasterPageOptions and
 * SelectedItem raise change notifications for binding. SelectionChangedCommand resets SelectedItem
 * to null after a pick.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Elsavan.Utility;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Views.Models;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    public class CustomMasterPageModel : BasePageModel
    {
        private HeaderAndSubTextOption _selectedItem;

        private ObservableCollection<HeaderAndSubTextOption> _masterPageOptions;


        public CustomMasterPageModel()
        {
            // Commands must be assigned before the list below is built, because the initializer
            // reads HomeCommand and the others; if the order is swapped, every entry would capture
            // a null Command.
            SelectionChangedCommand = new Command(() => { SelectionChanged(); });
            HomeCommand = new Command(() => { Home(); });
            MobileDeviceSavedWiFiNetworksCommand = new Command(() => { MobileDeviceSavedWiFiNetworks(); });
            SettingsCommand = new Command(() => { Settings(); });
            AboutCommand = new Command(() => { About(); });
            LogoutCommand = new Command(() => { Logout(); });

            // The collection keeps entries in this order. Each MainText is read from AppResources
            // once, here, so the label is the string current at construction and is not re-read
            // later.
            MasterPageOptions = new ObservableCollection<HeaderAndSubTextOption>
            {
                new HeaderAndSubTextOption
                {
                    MainText = AppResources.Home,
                    Command = HomeCommand
                },
                new HeaderAndSubTextOption
                {
                    MainText = AppResources.ManageSavedNetworks,
                    Command = MobileDeviceSavedWiFiNetworksCommand
                },
                new HeaderAndSubTextOption
                {
                    MainText = AppResources.Settings,
                    Command = SettingsCommand
                },
                new HeaderAndSubTextOption
                {
                    MainText = AppResources.About,
                    Command = AboutCommand
                },
                new HeaderAndSubTextOption
                {
                    MainText = AppResources.LogOut,
                    Command = LogoutCommand
                }
            };
        }

        /// <summary>
        /// The setter raises a change even when the same instance is assigned again, since it does
        /// not compare values.
        /// </summary>
        public ObservableCollection<HeaderAndSubTextOption> MasterPageOptions
        {
            get { return _masterPageOptions; }
            set
            {
                _masterPageOptions = value;
                RaisePropertyChanged(nameof(MasterPageOptions));
            }
        }

        /// <summary>
        /// Bound to the list's current selection; it also raises a change on every assignment,
        /// including null.
        /// </summary>
        public HeaderAndSubTextOption SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Clearing the selection returns the list to an unselected state, so choosing the same
        /// entry again counts as a new change.
        /// </summary>
        private void SelectionChanged()
        {
            SelectedItem = null;
        }

        private void About()
        {
        }

        private void Home()
        {

        }

        private void Logout()
        {

        }

        private void MobileDeviceSavedWiFiNetworks()
        {

        }

        private void Settings()
        {

        }

        /// <summary>
        /// These commands have private setters, so only the constructor assigns them.
        /// </summary>
        public ICommand HomeCommand { get; private set; }

        public ICommand UserAccountCommand { get; private set; }

        public ICommand MobileDeviceSavedWiFiNetworksCommand { get; private set; }

        public ICommand SettingsCommand { get; private set; }

        public ICommand AboutCommand { get; private set; }

        public ICommand SelectionChangedCommand { get; private set; }

        public ICommand LogoutCommand { get; private set; }
    }
}
