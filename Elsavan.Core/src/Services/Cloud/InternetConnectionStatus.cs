/*
 * Reports whether the app can reach its licensing server or, failing that, the internet at all. It
 * first requests a HealthCheck path on the host taken from the licensing URL, then falls back to a
 * request to Google. Both checks fill the same InternetConnectionStatusModel. A stored model and
 * timestamp let a result be reused for ten seconds, but only some outcomes of the checks update
 * them.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models;
using Elsavan.Utility.SystemLog;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Elsavan.Core.Services.Cloud
{
    public class InternetConnectionStatus : IInternetConnectionStatus
    {
        /// <summary>
        /// How many seconds a stored result is returned instead of a new request, when the
        /// threshold is used.
        /// </summary>
        private const int SecondsToCacheInternetResult = 10;
        /// <summary>
        /// Starts at MinValue, so the first threshold check always finds the cache stale and makes
        /// a request.
        /// </summary>
        private DateTime _lastTimeCalled = DateTime.MinValue;
        private static readonly string MercuryCloudUrl = CloudConstants.MercuryLicensingUrl;
        private InternetConnectionStatusModel _lastInternetResult;
        private ISystemLog _systemLog;

        public InternetConnectionStatus(ISystemLog systemLog)
        {
            _systemLog = systemLog;
        }

        public async Task<InternetConnectionStatusModel> IsInternetConnected(bool useThreashold = true)
        {
            
            // With the threshold off, a fresh check runs even if a recent result is stored.
            if (!useThreashold)
            {
                return await CheckForOnlineStatus();
            }

            // For example, a result stored 8 seconds ago is returned, while at 11 seconds a new
            // check runs. Elapsed time is measured with local DateTime.Now.
            if (DateTime.Now.Subtract(_lastTimeCalled).TotalSeconds <= SecondsToCacheInternetResult)
            {
                return _lastInternetResult;
            }

            return await CheckForOnlineStatus();
        }

        private async Task<InternetConnectionStatusModel> CheckForOnlineStatus()
        {
            // Starts pessimistic, offline with no internet, so any path the checks leave untouched
            // reports no connection.
            var internetConnectionStatusModel = new InternetConnectionStatusModel()
            {
                IsInternetConnectionOnline = false,
                ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline
            };
            return await CheckForAnInternetOrMercuryConnection(internetConnectionStatusModel);
        }

        private async Task<InternetConnectionStatusModel> CheckForAnInternetOrMercuryConnection(InternetConnectionStatusModel internetConnectionStatusModel)
        {
            // If the server answers OK, the result is online with MercuryServerOnline. Otherwise
            // the Google check sets IsInternetConnectionOnline, and the status stays
            // MercuryServerOffline.
            var response = await CheckForMercuryServerOnline(internetConnectionStatusModel);
            //First we check the Mercury API server...
            if (response.ConnectionStatus != InternetConnectionStatusEnum.MercuryServerOffline)
            {
                return response;
            }

            //If Mercury Server is offline, then we do a simple check for the Internet by requesting google...
            response = await CheckForGoogleOnline(internetConnectionStatusModel);
            return response;
        }

        private async Task<InternetConnectionStatusModel> CheckForGoogleOnline(InternetConnectionStatusModel internetConnectionStatusModel)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync("https://www.google.com");

                    // Only a 200 response counts. Any other status code leaves the model offline.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Content != null)
                    {
                        // The status stays MercuryServerOffline. IsInternetConnectionOnline alone
                        // tells callers that the internet is reachable.
                        internetConnectionStatusModel.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline;
                        internetConnectionStatusModel.IsInternetConnectionOnline = true;
                        _lastInternetResult = internetConnectionStatusModel;
                        _lastTimeCalled = DateTime.Now;
                        return internetConnectionStatusModel;
                    }
                    else
                    {
                        internetConnectionStatusModel.IsInternetConnectionOnline = false;
                        internetConnectionStatusModel.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline;
                    }
                }
                catch (Exception ex)
                {
                    _systemLog.Error("InternetConnectionStatus.CheckForGoogleOnline: Error checking for Google server");
                    internetConnectionStatusModel.IsInternetConnectionOnline = false;
                }

                _lastInternetResult = internetConnectionStatusModel;
                return internetConnectionStatusModel;
            }
        }

        private async Task<InternetConnectionStatusModel> CheckForMercuryServerOnline(InternetConnectionStatusModel internetConnectionStatusModel)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Uri splitConnectionString = new Uri(MercuryCloudUrl);
                    // Keeps only the scheme, host and port of the licensing URL and drops its path
                    // and query, so the health check goes to the server root.
                    var hostName = splitConnectionString.GetLeftPart(UriPartial.Authority);
                    HttpResponseMessage response = await client.GetAsync(hostName + "/HealthCheck");

                    if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Content != null)
                    {
                        internetConnectionStatusModel.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOnline;
                        internetConnectionStatusModel.IsInternetConnectionOnline = true;
                        return internetConnectionStatusModel;
                    }
                    else
                    {
                        internetConnectionStatusModel.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline;
                        return internetConnectionStatusModel;
                    }
                }
                catch (Exception ex)
                {
                    _systemLog.Error("InternetConnectionStatus.CheckForMercuryServerOnline: Error checking for Mercury API server");
                    // A thrown request, such as a malformed URL or a network failure, lands here.
                    // The stored result and timestamp are updated, and the Google fallback still
                    // runs afterwards.
                    internetConnectionStatusModel.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline;
                    internetConnectionStatusModel.IsInternetConnectionOnline = false;
                }

                _lastInternetResult = internetConnectionStatusModel;
                _lastTimeCalled = DateTime.Now;
                return internetConnectionStatusModel;
            }
        }
    }
}
