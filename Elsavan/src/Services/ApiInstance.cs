/*
 * Supplies the API root address, used as HttpClient base address and as a probe target.
 */
namespace Elsavan.Services
{
    public static class ApiInstance
    {
        public static string GetCurrentApi()
        {
            return "https://service-api.example/";
        }
    }
}
