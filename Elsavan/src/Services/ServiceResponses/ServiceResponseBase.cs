/*
 * Carries a check's outcome: success, cached network state and error text.
 */
namespace Elsavan.Services.ServiceResponses
{
    public class ServiceResponseBase
    {
        public bool IsNetworkConnected { get; set; }

        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; }
    }
}
