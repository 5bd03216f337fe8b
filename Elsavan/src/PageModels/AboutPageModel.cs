/*
 * Backs the About screen. It exposes the app version from the cloud service and offers commands
 * that open localized policy pages in the system browser or push the license page modally. A
 * hamburger command signals a request to open the menu through a bound property.
 */
using System;
using System.Windows.Input;
using FreshMvvm;
using Elsavan.Core.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    public class AboutPageModel : BasePageModel
    {
        private readonly ICloudService _cloudService;
        private IUserSettings _settings;

        public ICommand PrivacyPolicyCommand { get; set; }
        public ICommand TermsOfUseCommand { get; set; }
        public ICommand DoNotSellCommand { get; set; }
        public ICommand LicenseInfoCommand { get; set; }
        
        public AboutPageModel(ICloudService cloudService, IUserSettings settings)
        {
            _cloudService = cloudService;
            _settings = settings;

            LicenseInfoCommand = new Command(async () =>
            {
                // Passing true pushes the license page modally instead of onto the current
                // navigation stack.
                await this.CoreMethods.PushPageModel<LicensePageModel>(true);
            });
            
            PrivacyPolicyCommand = new Command(async () =>
            {
                // The URL is read from settings on each tap rather than cached; an empty or
                // relative string makes the Uri constructor throw.
                await Launcher.OpenAsync(new Uri(_settings.GetLocalizedPrivacyPolicyURL()));
            });
            
            TermsOfUseCommand = new Command(async () =>
            {
                await Launcher.OpenAsync(new Uri(_settings.GetLocalizedTermsOfUseURL()));
            });
            
            DoNotSellCommand = new Command(async () =>
            {
                await Launcher.OpenAsync(new Uri(_settings.GetLocalizedDoNotSellURL()));
            });

            HamburgerMenuCommand = new Command(HamburgerMenu);
        }

        public string AppVersion => _cloudService.AppVersion;
        
        bool _accessHamburgerMenu;
        /// <summary>
        /// The setter raises change notification on every assignment without comparing against the
        /// old value.
        /// </summary>
        public bool AccessHamburgerMenu
        {
            get => _accessHamburgerMenu;
            set
            {
                _accessHamburgerMenu = value;
                RaisePropertyChanged("AccessHamburgerMenu");
            }
        }

        public ICommand HamburgerMenuCommand { get; private set; }
        /// <summary>
        /// This only ever sets the flag to true; nothing in this class sets it back to false.
        /// </summary>
        private void HamburgerMenu()
        {
            AccessHamburgerMenu = true;
        }
    }
}
