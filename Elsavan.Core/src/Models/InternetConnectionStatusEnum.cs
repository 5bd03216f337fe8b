/*
 * Two server states; MercuryServerOnline is 0, so the default value means online.
 */
namespace Elsavan.Core.Models
{
    public enum InternetConnectionStatusEnum
    {
        MercuryServerOnline,
        MercuryServerOffline
    }
}
