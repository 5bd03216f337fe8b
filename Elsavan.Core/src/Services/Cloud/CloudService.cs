/*
 * Wraps the authentication service for sign-in, password reset and sign-out, and issues Flurl HTTP
 * calls to the licensing, configuration and device endpoints in CloudConstants. Sign-in, reset,
 * logout and access-token fetches all replace the shared _userContext. SetAuthState then derives
 * IsUserAuthenticated from it and broadcasts the result through MessagingCenter. License
 * registration and release get a bearer token from GetAccessToken; the dealer, task and device
 * calls send API-key headers instead, and the update check sends neither. Flurl timeouts and HTTP
 * errors are logged and turned into null or false rather than thrown to callers.
 */
using Flurl.Http;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models;
using Elsavan.Core.Models.License;
using Elsavan.Core.Models.UserProfile;
using Elsavan.Core.Services.Auth;
using Elsavan.Utility.AppCenter;
using Elsavan.Utility.SystemLog;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Mercury.Licensing.Infrastructure.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elsavan.Core.Services.Cloud
{
    /// <summary>
    /// Preserve with AllMembers keeps every member of this class from being stripped by the Xamarin
    /// linker, even when nothing references it statically.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CloudService : ICloudService
    {
        /// <summary>
        /// Preferences key under which the signed-in user's identifier is persisted through
        /// IPropertyManager, so UserId still has a value before any sign-in in this session.
        /// </summary>
        private const string CloudUseridKey = "CloudUserID";
        private const string ElsavanMobileUserAgent = "Elsavan Mobile Application";
        /// <summary>
        /// Numeric version placed in the update-check path, separate from the display text below.
        /// </summary>
        private const int APP_VERSION = 19;
        /// <summary>
        /// Display version that AppVersion returns, adding a platform letter when needed; it also
        /// feeds the User-Agent sent by GetTasksForId.
        /// </summary>
        private const string APP_VERSION_TEXT = "1.0.3.1a";
        private readonly IPropertyManager _helper;
        private readonly IAuthenticationService _authenticationService;
        private readonly ISystemLog _systemLog;
        /// <summary>
        /// Shared sign-in state, replaced by LoginAsync, the reset flow, GetAccessToken and LogOut;
        /// UserId, UserProvider and SetAuthState all read it.
        /// </summary>
        private UserContext _userContext;

        public CloudService(IPropertyManager repo, IAuthenticationService authService, ISystemLog systemLog)
        {
            _helper = repo;
            _authenticationService = authService;
            _systemLog = systemLog;
            // Starts with an empty context so UserId, UserProvider and SetAuthState can read it
            // before any sign-in without a null check.
            _userContext = new UserContext();
            UserProfile = new UserProfileData();
        }        

        public string AppVersion
        {
            get
            {
                if(APP_VERSION_TEXT.Contains("i") || APP_VERSION_TEXT.Contains("a"))
                {
                    return APP_VERSION_TEXT;
                }
                var os = Device.RuntimePlatform == Device.iOS ? "i" : "a";
                return $"{APP_VERSION_TEXT}{os}";
            }
        }

        /// <summary>
        /// Returns (true, success), (false, error), (false, cancel) or (false, cancel-subsection).
        /// Callers branch on these exact strings, so changing one breaks them.
        /// </summary>
        public async Task<(bool isSuccessful, string error)> LoginAsync()
        {
            try
            {
                // Offline, no sign-in is tried and no telemetry is recorded; the caller just gets
                // error.
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    _systemLog.Error("CloudService.LaunchLoginAsync: No Internet connection detected.");
                    return (false, "error");
                }

                // ConfigureAwait(true) resumes on the captured context, so the profile update and
                // the MessagingCenter broadcast that follow run there, typically the UI thread.
                _userContext = await _authenticationService.SignInAsync().ConfigureAwait(true);
                _systemLog.Info("CloudService.LaunchLoginAsync: Access token acquired.");
                // Rebuilds UserProfile from the new context and persists its identifier;
                // SetAuthState runs only after the try block completes.
                UpdateUserInfo(_userContext, true);
            }
            catch (Exception ex)
            {
                // This message code diverts into the reset flow. A successful reset counts as a
                // login and returns success from inside the catch, so the success tail at the end
                // of the method is not reached.
                if (ex.Message.Contains("AADB2C90118"))
                {
                    //handle forgot password flow
                    try
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            //IOS System ASWebAuthenticationSession had issue if try close/open so fast, have to delay it.
                            await Task.Delay(100);
                        }
                        // The reset result replaces the context that failed to sign in, so UserId
                        // and IsUserAuthenticated now describe the reset account.
                        _userContext = await _authenticationService.ResetPasswordAsync().ConfigureAwait(true);
                        UpdateUserInfo(_userContext);
                        // Must follow UpdateUserInfo so the broadcast carries the state of the
                        // account just reset.
                        SetAuthState();
                        MetricsManager.TrackEvent(EventCategory.User, "Login", new Dictionary<string, string>() { { "Result", "Success" } });
                        return (true, "success");
                    }
                    catch (Exception passResetException)
                    {
                        // Failure is tracked before the error is classified, so cancellations are
                        // counted as failures here too.
                        MetricsManager.TrackEvent(EventCategory.User, "Login", new Dictionary<string, string>() { { "Result", "Failure" } });
                        // Classifies the reset failure. A message with AADB2C90091, or an MSAL
                        // authentication_canceled code, gives cancel-subsection. Any other
                        // MsalException is logged and gives error. A non-MSAL exception without
                        // that code also falls through to cancel-subsection.
                        if (!passResetException.Message.Contains("AADB2C90091"))
                        {
                            if(passResetException is MsalException msalException)
                            {
                                if (msalException.ErrorCode != "authentication_canceled")
                                {
                                    _systemLog.Error($"CloudService.LaunchLoginAsync-PasswordReset: {passResetException.Message}");
                                    return (false, "error");
                                }
                            }
                        }

                        return (false, "cancel-subsection");
                    }
                }

                //user cancels password reset and returns error code AADB2C90091
                if (ex.Message.Contains("AADB2C90091"))
                {
                    return (false, "cancel-subsection");
                }
                else
                {
                    // A cancelled MSAL sign-in returns before any failure telemetry, crash report
                    // or log entry is written.
                    if (ex is MsalException msalException)
                    {
                        if (msalException.ErrorCode == "authentication_canceled")
                        {
                            //User cancelled login, ignore exception
                            return (false, "cancel");
                        }
                    }
                }

                // Every other failure is tracked as a failed login, reported to App Center Crashes
                // and logged, and auth state is left unchanged.
                MetricsManager.TrackEvent(Utility.AppCenter.EventCategory.User, "Login", new Dictionary<string, string>() { { "Result", "Failure" } });
                Crashes.TrackError(ex);
                _systemLog.Error($"CloudService.LaunchLoginAsync: {ex.Message}");
                return (false, "error");
            }

            // Reached only when the normal sign-in succeeded; publishes the new state before
            // success is tracked.
            SetAuthState();
            MetricsManager.TrackEvent(Utility.AppCenter.EventCategory.User, "Login", new Dictionary<string, string>() { { "Result", "Success" } });

            return (true, "success");
        }       

        /// <summary>
        /// Replaces UserProfile with a fresh object built from the given context, with SpamMe
        /// forced to false and LastModifiedDate set to the current UTC tick count.
        /// </summary>
        public void UpdateUserInfo(UserContext user, bool checkForNewLogin = false)
        {
            UserProfile = new UserProfileData()
            {
                Email = user.EmailAddress,
                FirstName = user.GivenName,
                LastName = user.FamilyName,
                SpamMe = false,
                UserId = user.UserIdentifier,
                Provider = user.IdentityProvider,
                LastModifiedDate = DateTime.UtcNow.Ticks
            };
            // Persists the identifier from the _userContext field, not from the user argument; in
            // the calls shown here the two are the same object.
            _helper.SetProperty(CloudUseridKey, _userContext.UserIdentifier);
        }

        public bool IsUserAuthenticated { get; private set; } = false;

        /// <summary>
        /// Falls back from the in-memory identifier to the persisted one, then to an empty string.
        /// After LogOut the persisted value is an empty string, so a null context identifier yields
        /// an empty string.
        /// </summary>
        public string UserId { get { return _userContext.UserIdentifier ?? _helper.GetProperty(CloudUseridKey) ?? ""; } }

        public UserProfileData UserProfile { get; private set; }

        /// <summary>
        /// Unlike UserId, this has no persisted fallback, so it is empty until a sign-in in this
        /// session sets a provider.
        /// </summary>
        public string UserProvider { get { return _userContext.IdentityProvider ?? ""; } }       

        /// <summary>
        /// Calls SignInAsync on every request and overwrites _userContext with the result, without
        /// calling SetAuthState, so IsUserAuthenticated is not refreshed here. It returns null when
        /// offline or on any exception, and callers treat null as having no token.
        /// </summary>
        private async Task<string> GetAccessToken()
        {
            try
            {
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    _systemLog.Error("CloudService.GetAccessToken: No Internet connection detected.");
                    return null;
                }

                _userContext = await _authenticationService.SignInAsync();
                return _userContext.AccessToken;
            }
            catch (Exception)
            {
                _systemLog.Error("CloudService.GetAccessToken: Login required.");
                return null;
            }
        }

        /// <summary>
        /// Any exception from SignOutAsync propagates before the stored identifier is cleared or
        /// state is published.
        /// </summary>
        public async Task LogOut()
        {
            _userContext = await _authenticationService.SignOutAsync();

            // Stores an empty string rather than removing the key, which the UserId fallback then
            // returns.
            _helper.SetProperty(CloudUseridKey, "");
            SetAuthState();
            MetricsManager.TrackEvent(Utility.AppCenter.EventCategory.User, "Logout", null);
        }

        /// <summary>
        /// Forwards the parent object to the authentication service, which uses it when it shows
        /// its sign-in UI.
        /// </summary>
        public void SetParent(object parent)
        {
            _authenticationService.SetParent(parent);
        }

        /// <summary>
        /// A null context, or one that is not logged on, gives false; the comparison with true
        /// keeps a null result from counting as authenticated.
        /// </summary>
        private void SetAuthState()
        {
            IsUserAuthenticated = _userContext?.IsLoggedOn == true;
            // Sent with ICloudService as the sender type and CloudAuthUpdate as the message, so
            // subscribers must use exactly that sender type and name to receive it.
            MessagingCenter.Send<ICloudService, bool>(this, "CloudAuthUpdate", IsUserAuthenticated);
        }

        /// <summary>
        /// A blank dealer number returns null without any request. This call uses the licensing
        /// API-key header, not a bearer token, so it works without sign-in.
        /// </summary>
        public async Task<DealerInfoResponse> GetDealerInfo(string dealerNumber, string activationKey)
        {
            if (string.IsNullOrWhiteSpace(dealerNumber))
            {
                return null;
            }

            try
            {
                // Both values are concatenated into the query as given; a null activationKey
                // concatenates as an empty value.
                return await (CloudConstants.MercuryLicensingUrl + "License/DealerInfo" + "?dealerNumber=" + dealerNumber + "&activationKey=" + activationKey)
                    .WithHeader("X-Mda-ApiKey", CloudConstants.MercuryLicensingApiKey)
                    .GetAsync()
                    .ReceiveJson<DealerInfoResponse>();
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.GetDealerInfo" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.GetDealerInfo" + " msg: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Requires a token from GetAccessToken, which may run a sign-in first; with no token it
        /// logs and returns null without calling the server.
        /// </summary>
        public async Task<LicenseResponse> RegisterLicense(LicenseRequest licenseRequest)
        {
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                _systemLog.Error("CloudService.RegisterLicense: No Access Token.");
                return null;
            }

            try
            {
                var url = CloudConstants.MercuryLicensingUrl + "License/Register";
                var json = JsonConvert.SerializeObject(licenseRequest);

                // PostJsonAsync serialises licenseRequest itself, and the response body is
                // deserialised into LicenseResponse.
                return await url
                    .WithOAuthBearerToken(accessToken)
                    .PostJsonAsync(licenseRequest)
                    .ReceiveJson<LicenseResponse>();
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.RegisterLicense" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.RegisterLicense" + " msg: " + ex.Message);
                return null;
            }
        }       

        /// <summary>
        /// Returns the server's boolean. A missing token, a timeout and an HTTP error all also
        /// yield false, so callers cannot tell a refusal from a failure.
        /// </summary>
        public async Task<bool> ReleaseLicense(LicenseRequest licenseRequest)
        {
            var accessToken = await GetAccessToken();

            if (accessToken == null)
            {
                _systemLog.Error("CloudService.ReleaseLicense: No Access Token.");
                return false;
            }

            try
            {
                var url = CloudConstants.MercuryLicensingUrl + "License/Release";

                return await url
                    .WithOAuthBearerToken(accessToken)
                    .PostJsonAsync(licenseRequest)
                    .ReceiveJson<bool>();
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.ReleaseLicense" + " msg: Request Timeout");
                return false;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.ReleaseLicense" + " msg: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends no API key or bearer token. The path carries the numeric APP_VERSION (19), not the
        /// display text.
        /// </summary>
        public async Task<UpdateCheckResponse> CheckForUpdates()
        {
            try
            {
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    _systemLog.Error("CloudService.CheckForUpdates" + " msg: No Internet connection detected.");
                    return null;
                }

                return await $"{CloudConstants.MercuryLicensingUrl}/UpdateService/v1/Updates/{APP_VERSION}"
                    .GetJsonAsync<UpdateCheckResponse>();
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.CheckForUpdates" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.CheckForUpdates" + " msg: " + ex.Message);
                return null;
            }
        }

        public async Task<List<ConfigTask>> GetTasksForId(string deviceId)
        {
            try
            {
                IFlurlRequest request = (CloudConstants.MercuryConfigUrl + "/DeviceConfigurations/" + deviceId + "/Tasks")
                    .WithHeaders(new Dictionary<string,string>() { 
                        { "X-Callisto-ApiKey", CloudConstants.MercuryConfigApiKey },
                        { "User-Agent", $"Elsavan App - Version {this.AppVersion}" }
                    }, true);
                return (await request.GetJsonAsync<List<ConfigTask>>());
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.GetTasks" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.GetTasks" + " msg: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Flurl turns underscores in the anonymous object's property names into hyphens, so the
        /// request carries X-Callisto-ApiKey and User-Agent headers; MercuryApiKey holds the config
        /// key's value.
        /// </summary>
        public async Task<FirmwareCheckResponse> DeviceFirmwareCheck(string serialNumber)
        {
            try
            {
                return (await (CloudConstants.MercuryApiUrl + $"/Devices/{serialNumber}/FirmwareCheck")
                       .WithHeaders(new
                       {
                           X_Callisto_ApiKey = CloudConstants.MercuryApiKey,
                           User_Agent = ElsavanMobileUserAgent
                       }, true)
                       .GetJsonAsync<FirmwareCheckResponse>());
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.DeviceFirmwareCheck" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.DeviceFirmwareCheck" + " msg: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same header scheme as DeviceFirmwareCheck; it returns null on timeout or HTTP error, so
        /// callers must not assume a status object.
        /// </summary>
        public async Task<DeviceStatusCheckResponse> DeviceStatusCheck(string serialNumber)
        {
            try
            {
                return (await (CloudConstants.MercuryApiUrl + $"/Devices/{serialNumber}/Status")
                    .WithHeaders(new
                    {
                        X_Callisto_ApiKey = CloudConstants.MercuryApiKey,
                        User_Agent = ElsavanMobileUserAgent
                    }, true)
                    .GetJsonAsync<DeviceStatusCheckResponse>());
            }
            catch (FlurlHttpTimeoutException)
            {
                _systemLog.Error("CloudService.DeviceStatusCheck" + " msg: Request Timeout");
                return null;
            }
            catch (FlurlHttpException ex)
            {
                _systemLog.Error("CloudService.DeviceStatusCheck" + " msg: " + ex.Message);
                return null;
            }
        }
    }
}
