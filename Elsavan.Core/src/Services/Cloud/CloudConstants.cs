/*
 * Holds mutable static base URLs, API keys and a licensing product code. CloudService reads these
 * when it builds licensing, configuration and device requests.
 */
namespace Elsavan.Core.Services.Cloud
{
    public static class CloudConstants
    {
        public static string MercuryLicensingUrl         = "https://licensing-api.example/api/v1/";
        public static string MercuryConfigUrl            = "https://api-gateway.example/mm/sc/connect_config/v1/";

        public static string MercuryApiUrl               = "https://api-gateway.example/mm/sc/connect/v1/";        

        public static string MercuryLicensingApiKey      = "YOUR_LICENSING_API_KEY";
        public static string MercuryConfigApiKey         = "YOUR_CONFIG_API_KEY";

        /// <summary>
        /// Static fields initialise in textual order, so this copies the config key's value once at
        /// type initialisation. Assigning MercuryConfigApiKey later does not change MercuryApiKey.
        /// </summary>
        public static string MercuryApiKey               = CloudConstants.MercuryConfigApiKey;

        public static string LicensingProductCode = "ELSAVAN_V1";
    }
}
