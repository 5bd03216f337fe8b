/*
 * Pairs a plain online flag with a more detailed connection status value.
 */
namespace Elsavan.Core.Models
{
    public class InternetConnectionStatusModel
    {
        public bool IsInternetConnectionOnline { get; set; }
        public InternetConnectionStatusEnum ConnectionStatus { get; set; }
    }
}
