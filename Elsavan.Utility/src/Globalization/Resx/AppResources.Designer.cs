// Strongly typed access to AppResources.resx, in the shape the resx code generator gives it.
namespace Elsavan.Utility.Globalization.Resx {
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal AppResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elsavan.Utility.Globalization.Resx.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string About { get { return ResourceManager.GetString("About", resourceCulture); } }
        public static string AccountNumber { get { return ResourceManager.GetString("AccountNumber", resourceCulture); } }
        public static string Address { get { return ResourceManager.GetString("Address", resourceCulture); } }
        public static string AnErrorOccurred { get { return ResourceManager.GetString("AnErrorOccurred", resourceCulture); } }
        public static string AppVersion { get { return ResourceManager.GetString("AppVersion", resourceCulture); } }
        public static string AreYouSureDeleteNetwork { get { return ResourceManager.GetString("AreYouSureDeleteNetwork", resourceCulture); } }
        public static string AreYouSureDisconnectModule { get { return ResourceManager.GetString("AreYouSureDisconnectModule", resourceCulture); } }
        public static string AreYouSureYouWantToDeleteThisProfile { get { return ResourceManager.GetString("AreYouSureYouWantToDeleteThisProfile", resourceCulture); } }
        public static string Attention { get { return ResourceManager.GetString("Attention", resourceCulture); } }
        public static string AutoConnect { get { return ResourceManager.GetString("AutoConnect", resourceCulture); } }
        public static string AutoConnectSavedNetworks { get { return ResourceManager.GetString("AutoConnectSavedNetworks", resourceCulture); } }
        public static string AvailableNetworks { get { return ResourceManager.GetString("AvailableNetworks", resourceCulture); } }
        public static string Back { get { return ResourceManager.GetString("Back", resourceCulture); } }
        public static string BackToScanHome { get { return ResourceManager.GetString("BackToScanHome", resourceCulture); } }
        public static string BluetoothConfigured { get { return ResourceManager.GetString("BluetoothConfigured", resourceCulture); } }
        public static string BluetoothMustBeEnabled { get { return ResourceManager.GetString("BluetoothMustBeEnabled", resourceCulture); } }
        public static string BluetoothRequired { get { return ResourceManager.GetString("BluetoothRequired", resourceCulture); } }
        public static string Cancel { get { return ResourceManager.GetString("Cancel", resourceCulture); } }
        public static string CanNotReachMercuryServers { get { return ResourceManager.GetString("CanNotReachMercuryServers", resourceCulture); } }
        public static string CheckingDeviceStatus { get { return ResourceManager.GetString("CheckingDeviceStatus", resourceCulture); } }
        public static string ChooseNetwork { get { return ResourceManager.GetString("ChooseNetwork", resourceCulture); } }
        public static string City { get { return ResourceManager.GetString("City", resourceCulture); } }
        public static string Close { get { return ResourceManager.GetString("Close", resourceCulture); } }
        public static string Configuration { get { return ResourceManager.GetString("Configuration", resourceCulture); } }
        public static string ConfigurationUnableToProceed { get { return ResourceManager.GetString("ConfigurationUnableToProceed", resourceCulture); } }
        public static string Connect { get { return ResourceManager.GetString("Connect", resourceCulture); } }
        public static string Connected { get { return ResourceManager.GetString("Connected", resourceCulture); } }
        public static string Connecting { get { return ResourceManager.GetString("Connecting", resourceCulture); } }
        public static string ConnectingToSavedNetwork { get { return ResourceManager.GetString("ConnectingToSavedNetwork", resourceCulture); } }
        public static string ConnectingWiFi { get { return ResourceManager.GetString("ConnectingWiFi", resourceCulture); } }
        public static string ConnectionState { get { return ResourceManager.GetString("ConnectionState", resourceCulture); } }
        public static string ConnectToDevice { get { return ResourceManager.GetString("ConnectToDevice", resourceCulture); } }
        public static string DealerNumber { get { return ResourceManager.GetString("DealerNumber", resourceCulture); } }
        public static string Delete { get { return ResourceManager.GetString("Delete", resourceCulture); } }
        public static string DeleteNetwork { get { return ResourceManager.GetString("DeleteNetwork", resourceCulture); } }
        public static string DeleteProfile { get { return ResourceManager.GetString("DeleteProfile", resourceCulture); } }
        public static string DeletingNetwork { get { return ResourceManager.GetString("DeletingNetwork", resourceCulture); } }
        public static string DesiredFirmwareVersion { get { return ResourceManager.GetString("DesiredFirmwareVersion", resourceCulture); } }
        public static string Details { get { return ResourceManager.GetString("Details", resourceCulture); } }
        public static string DeviceBlacklisted { get { return ResourceManager.GetString("DeviceBlacklisted", resourceCulture); } }
        public static string DeviceId { get { return ResourceManager.GetString("DeviceId", resourceCulture); } }
        public static string DeviceStatus { get { return ResourceManager.GetString("DeviceStatus", resourceCulture); } }
        public static string DeviceToCloudMessageTest { get { return ResourceManager.GetString("DeviceToCloudMessageTest", resourceCulture); } }
        public static string Disconnect { get { return ResourceManager.GetString("Disconnect", resourceCulture); } }
        public static string DisconnectingNetwork { get { return ResourceManager.GetString("DisconnectingNetwork", resourceCulture); } }
        public static string DisconnectModule { get { return ResourceManager.GetString("DisconnectModule", resourceCulture); } }
        public static string DoNotSell { get { return ResourceManager.GetString("DoNotSell", resourceCulture); } }
        public static string DownloadComplete { get { return ResourceManager.GetString("DownloadComplete", resourceCulture); } }
        public static string DownloadingFirmware { get { return ResourceManager.GetString("DownloadingFirmware", resourceCulture); } }
        public static string Edit { get { return ResourceManager.GetString("Edit", resourceCulture); } }
        public static string EnterWiFiNetwork { get { return ResourceManager.GetString("EnterWiFiNetwork", resourceCulture); } }
        public static string EnterWiFiPasswordFor { get { return ResourceManager.GetString("EnterWiFiPasswordFor", resourceCulture); } }
        public static string EnterYourLicenseInformation { get { return ResourceManager.GetString("EnterYourLicenseInformation", resourceCulture); } }
        public static string Error { get { return ResourceManager.GetString("Error", resourceCulture); } }
        public static string ErrorDisconnectingNetwork { get { return ResourceManager.GetString("ErrorDisconnectingNetwork", resourceCulture); } }
        public static string Exit { get { return ResourceManager.GetString("Exit", resourceCulture); } }
        public static string ExitTheApplication { get { return ResourceManager.GetString("ExitTheApplication", resourceCulture); } }
        public static string FileModifiedByUser { get { return ResourceManager.GetString("FileModifiedByUser", resourceCulture); } }
        public static string FindingNetworks { get { return ResourceManager.GetString("FindingNetworks", resourceCulture); } }
        public static string FindMyDevice { get { return ResourceManager.GetString("FindMyDevice", resourceCulture); } }
        public static string FirmwareUpdateVersion { get { return ResourceManager.GetString("FirmwareUpdateVersion", resourceCulture); } }
        public static string Hide { get { return ResourceManager.GetString("Hide", resourceCulture); } }
        public static string Home { get { return ResourceManager.GetString("Home", resourceCulture); } }
        public static string Hub { get { return ResourceManager.GetString("Hub", resourceCulture); } }
        public static string ImperialUS { get { return ResourceManager.GetString("ImperialUS", resourceCulture); } }
        public static string InactiveDealer { get { return ResourceManager.GetString("InactiveDealer", resourceCulture); } }
        public static string InactiveSubscription { get { return ResourceManager.GetString("InactiveSubscription", resourceCulture); } }
        public static string InExtension { get { return ResourceManager.GetString("InExtension", resourceCulture); } }
        public static string InternetConnectionLost { get { return ResourceManager.GetString("InternetConnectionLost", resourceCulture); } }
        public static string InvalidActivationKey { get { return ResourceManager.GetString("InvalidActivationKey", resourceCulture); } }
        public static string InvalidDealerNumber { get { return ResourceManager.GetString("InvalidDealerNumber", resourceCulture); } }
        public static string InvalidLicenseKey { get { return ResourceManager.GetString("InvalidLicenseKey", resourceCulture); } }
        public static string Language { get { return ResourceManager.GetString("Language", resourceCulture); } }
        public static string LatestVersionInstalled { get { return ResourceManager.GetString("LatestVersionInstalled", resourceCulture); } }
        public static string License { get { return ResourceManager.GetString("License", resourceCulture); } }
        public static string Licensed { get { return ResourceManager.GetString("Licensed", resourceCulture); } }
        public static string LicenseInfo { get { return ResourceManager.GetString("LicenseInfo", resourceCulture); } }
        public static string LicenseKey { get { return ResourceManager.GetString("LicenseKey", resourceCulture); } }
        public static string LicenseKeyBlacklisted { get { return ResourceManager.GetString("LicenseKeyBlacklisted", resourceCulture); } }
        public static string LicenseKeyToAccountInvalid { get { return ResourceManager.GetString("LicenseKeyToAccountInvalid", resourceCulture); } }
        public static string LicensesExceeded { get { return ResourceManager.GetString("LicensesExceeded", resourceCulture); } }
        public static string Loading { get { return ResourceManager.GetString("Loading", resourceCulture); } }
        public static string Location { get { return ResourceManager.GetString("Location", resourceCulture); } }
        public static string LoginFailed { get { return ResourceManager.GetString("LoginFailed", resourceCulture); } }
        public static string LogOut { get { return ResourceManager.GetString("LogOut", resourceCulture); } }
        public static string LogOutAreYouSure { get { return ResourceManager.GetString("LogOutAreYouSure", resourceCulture); } }
        public static string MakeSureSmartCraftConnect { get { return ResourceManager.GetString("MakeSureSmartCraftConnect", resourceCulture); } }
        public static string ManageSavedNetworks { get { return ResourceManager.GetString("ManageSavedNetworks", resourceCulture); } }
        public static string ManageWiFi { get { return ResourceManager.GetString("ManageWiFi", resourceCulture); } }
        public static string Metric { get { return ResourceManager.GetString("Metric", resourceCulture); } }
        public static string ModuleUnableToConnectCheckRangeAndPassword { get { return ResourceManager.GetString("ModuleUnableToConnectCheckRangeAndPassword", resourceCulture); } }
        public static string MustSaveNetwork { get { return ResourceManager.GetString("MustSaveNetwork", resourceCulture); } }
        public static string Name { get { return ResourceManager.GetString("Name", resourceCulture); } }
        public static string No { get { return ResourceManager.GetString("No", resourceCulture); } }
        public static string NoConnectionToTheInternet { get { return ResourceManager.GetString("NoConnectionToTheInternet", resourceCulture); } }
        public static string NoNetwork { get { return ResourceManager.GetString("NoNetwork", resourceCulture); } }
        public static string NoSavedNetworksAvailable { get { return ResourceManager.GetString("NoSavedNetworksAvailable", resourceCulture); } }
        public static string NoSavedWiFiNetwork { get { return ResourceManager.GetString("NoSavedWiFiNetwork", resourceCulture); } }
        public static string NotConnected { get { return ResourceManager.GetString("NotConnected", resourceCulture); } }
        public static string NoUpdates { get { return ResourceManager.GetString("NoUpdates", resourceCulture); } }
        public static string NoUpdatesDescription { get { return ResourceManager.GetString("NoUpdatesDescription", resourceCulture); } }
        public static string OK { get { return ResourceManager.GetString("OK", resourceCulture); } }
        public static string OTA { get { return ResourceManager.GetString("OTA", resourceCulture); } }
        public static string PermissionDenied { get { return ResourceManager.GetString("PermissionDenied", resourceCulture); } }
        public static string PleaseEnterSSIDAndPasswordForHiddenNetwork { get { return ResourceManager.GetString("PleaseEnterSSIDAndPasswordForHiddenNetwork", resourceCulture); } }
        public static string PrivacyPolicy { get { return ResourceManager.GetString("PrivacyPolicy", resourceCulture); } }
        public static string Proceed { get { return ResourceManager.GetString("Proceed", resourceCulture); } }
        public static string RebootingModule { get { return ResourceManager.GetString("RebootingModule", resourceCulture); } }
        public static string RegistrationError { get { return ResourceManager.GetString("RegistrationError", resourceCulture); } }
        public static string Release { get { return ResourceManager.GetString("Release", resourceCulture); } }
        public static string ReportedFirmwareVersion { get { return ResourceManager.GetString("ReportedFirmwareVersion", resourceCulture); } }
        public static string RequiresOnlineValidation { get { return ResourceManager.GetString("RequiresOnlineValidation", resourceCulture); } }
        public static string SavedNetwork { get { return ResourceManager.GetString("SavedNetwork", resourceCulture); } }
        public static string SavedNetworkFound { get { return ResourceManager.GetString("SavedNetworkFound", resourceCulture); } }
        public static string SavedNetworks { get { return ResourceManager.GetString("SavedNetworks", resourceCulture); } }
        public static string ScanForDevices { get { return ResourceManager.GetString("ScanForDevices", resourceCulture); } }
        public static string ScanForWiFiConnections { get { return ResourceManager.GetString("ScanForWiFiConnections", resourceCulture); } }
        public static string Scanning { get { return ResourceManager.GetString("Scanning", resourceCulture); } }
        public static string ScanningWiFi { get { return ResourceManager.GetString("ScanningWiFi", resourceCulture); } }
        public static string Searching { get { return ResourceManager.GetString("Searching", resourceCulture); } }
        public static string SelectUnitsOfMeasurement { get { return ResourceManager.GetString("SelectUnitsOfMeasurement", resourceCulture); } }
        public static string ServicesDiscovered { get { return ResourceManager.GetString("ServicesDiscovered", resourceCulture); } }
        public static string Settings { get { return ResourceManager.GetString("Settings", resourceCulture); } }
        public static string ShowPassword { get { return ResourceManager.GetString("ShowPassword", resourceCulture); } }
        public static string Start { get { return ResourceManager.GetString("Start", resourceCulture); } }
        public static string State { get { return ResourceManager.GetString("State", resourceCulture); } }
        public static string Status { get { return ResourceManager.GetString("Status", resourceCulture); } }
        public static string Submit { get { return ResourceManager.GetString("Submit", resourceCulture); } }
        public static string SubscriptionExpired { get { return ResourceManager.GetString("SubscriptionExpired", resourceCulture); } }
        public static string Summary { get { return ResourceManager.GetString("Summary", resourceCulture); } }
        public static string SystemClockManipulationDetected { get { return ResourceManager.GetString("SystemClockManipulationDetected", resourceCulture); } }
        public static string TermsOfUse { get { return ResourceManager.GetString("TermsOfUse", resourceCulture); } }
        public static string UnableToConnect { get { return ResourceManager.GetString("UnableToConnect", resourceCulture); } }
        public static string UnableToRetrieveDeviceStatus { get { return ResourceManager.GetString("UnableToRetrieveDeviceStatus", resourceCulture); } }
        public static string UnitsOfMeasurement { get { return ResourceManager.GetString("UnitsOfMeasurement", resourceCulture); } }
        public static string Unlicensed { get { return ResourceManager.GetString("Unlicensed", resourceCulture); } }
        public static string UpdateAvailable { get { return ResourceManager.GetString("UpdateAvailable", resourceCulture); } }
        public static string UpdateComplete { get { return ResourceManager.GetString("UpdateComplete", resourceCulture); } }
        public static string UpdateCompleteSuccessDescription { get { return ResourceManager.GetString("UpdateCompleteSuccessDescription", resourceCulture); } }
        public static string UpdateErrorDescription { get { return ResourceManager.GetString("UpdateErrorDescription", resourceCulture); } }
        public static string UpdateFailed { get { return ResourceManager.GetString("UpdateFailed", resourceCulture); } }
        public static string Validate { get { return ResourceManager.GetString("Validate", resourceCulture); } }
        public static string ValidatedThrough { get { return ResourceManager.GetString("ValidatedThrough", resourceCulture); } }
        public static string VersionMismatch { get { return ResourceManager.GetString("VersionMismatch", resourceCulture); } }
        public static string WiFiConnected { get { return ResourceManager.GetString("WiFiConnected", resourceCulture); } }
        public static string WouldYouLikeToConnectTo { get { return ResourceManager.GetString("WouldYouLikeToConnectTo", resourceCulture); } }
        public static string Yes { get { return ResourceManager.GetString("Yes", resourceCulture); } }
        public static string YouAreUpToDate { get { return ResourceManager.GetString("YouAreUpToDate", resourceCulture); } }
        public static string Zip { get { return ResourceManager.GetString("Zip", resourceCulture); } }
    }
}
