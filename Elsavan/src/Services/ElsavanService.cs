/*
 * Checks whether the app can reach a public site and its own API. A lazily built singleton,
 * created through Current, caches whether the device has internet access and keeps that flag
 * updated from connectivity events. Both checks send a GET through one shared HttpClient, retrying
 * on request errors, and wrap the outcome with the cached flag in a ServiceResponseBase.
 */
using Elsavan.Interfaces;
using Elsavan.Services.ServiceResponses;
using Polly;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace Elsavan.Services
{
    public class ElsavanService : IElsavanService
    {
        static IElsavanService _service;
        static NetworkAccess _networkAccess;
        /// <summary>
        /// This is true only while the last reported access level is Internet. It stays false until
        /// Current has been read once, since nothing else sets it.
        /// </summary>
        static bool _isNetworkConnected;
        /// <summary>
        /// This client is shared by both checks and created once, because HttpClient lets its
        /// timeout and base address be set only before its first request.
        /// </summary>
        static HttpClient _httpClient;

        public static IElsavanService Current
        {
            get
            {
                // The event handler is attached only inside this branch, so it is subscribed once,
                // however often Current is read.
                if (_service == null)
                {
                    _service = new ElsavanService();
                    _networkAccess = Xamarin.Essentials.Connectivity.NetworkAccess;
                    if (_networkAccess == NetworkAccess.Internet)
                    {
                        _isNetworkConnected = true;
                    }
                    else
                    {
                        _isNetworkConnected = false;
                    }
                    Connectivity.ConnectivityChanged += (sender, e) =>
                    {
                        _networkAccess = e.NetworkAccess;
                        if (_networkAccess == NetworkAccess.Internet)
                        {
                            _isNetworkConnected = true;
                        }
                        else
                        {
                            _isNetworkConnected = false;
                        }
                    };
                }

                return _service;
            }
        }

        public static bool IsNetworkConnected { get { return _isNetworkConnected; } }

        static HttpClient GetHttpClient()
        {
            if (_httpClient == null)
            {
                // The 5 s timeout limits each single request, not the whole retry sequence.
                _httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(5),
                    BaseAddress = new Uri(ApiInstance.GetCurrentApi())
                };
               
            }
            return _httpClient;
        }

        public async Task<ServiceResponseBase> GoogleConnectivityCheck()
        {
            HttpClient httpClient = GetHttpClient();

            // This absolute URL overrides the client's base address.
            var url = new Uri("https://www.google.com");

            try
            {

                // Three retries allow up to four GETs. Only HttpRequestException triggers a retry,
                // after a fixed 5 s wait, so three such failures add 15 s of waiting. Other
                // exceptions, such as a timeout, end the attempts at once, and
                // ExecuteAndCaptureAsync returns the outcome instead of throwing.
                var result = await Policy
                          .Handle<HttpRequestException>()
                          .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(5))
                          .ExecuteAndCaptureAsync(async () =>
                          {
                              return await httpClient.GetAsync(url);
                          });

                // Result is null when the last attempt ended in an exception. A response with a
                // non-success status such as 404 is not retried and falls to the else branch.
                if (result.Result != null && result.Result.IsSuccessStatusCode)
                {
                    return new ServiceResponseBase
                    {
                        IsSuccess = true,
                        IsNetworkConnected = IsNetworkConnected,
                        ErrorMessage = ""
                    };
                }
                else
                {
                    // The cached flag is reported as is, so a failed probe can still show
                    // IsNetworkConnected as true.
                    return new ServiceResponseBase
                    {
                        IsSuccess = false,
                        IsNetworkConnected = IsNetworkConnected,
                        ErrorMessage = ""
                    };
                }
            }
            catch (Exception)
            {
                return new ServiceResponseBase
                {
                    IsSuccess = false,
                    IsNetworkConnected = IsNetworkConnected,
                    ErrorMessage = ""
                };
            }
        }

        /// <summary>
        /// This runs the same sequence as GoogleConnectivityCheck, aimed at the API root, so
        /// success means the API answered with a 2xx status.
        /// </summary>
        public async Task<ServiceResponseBase> SystemApiConnectivityCheck()
        {
            HttpClient httpClient = GetHttpClient();

            var url = new Uri(ApiInstance.GetCurrentApi());

            try
            {

                var result = await Policy
                          .Handle<HttpRequestException>()
                          .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(5))
                          .ExecuteAndCaptureAsync(async () =>
                          {
                              return await httpClient.GetAsync(url);
                          });

                if (result.Result != null && result.Result.IsSuccessStatusCode)
                {
                    return new ServiceResponseBase
                    {
                        IsSuccess = true,
                        IsNetworkConnected = IsNetworkConnected,
                        ErrorMessage = ""
                    };
                }
                else
                {
                    return new ServiceResponseBase
                    {
                        IsSuccess = false,
                        IsNetworkConnected = IsNetworkConnected,
                        ErrorMessage = ""
                    };
                }
            }
            catch (Exception)
            {
                // Failures outside the captured execution give the same failure shape, with an
                // empty message.
                return new ServiceResponseBase
                {
                    IsSuccess = false,
                    IsNetworkConnected = IsNetworkConnected,
                    ErrorMessage = ""
                };
            }
        }
    }
}
