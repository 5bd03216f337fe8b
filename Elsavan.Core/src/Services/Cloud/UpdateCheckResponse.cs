namespace Elsavan.Core.Services.Cloud
{
    /// <summary>
    /// Reply of the app update check; no field of it is read.
    /// </summary>
    public class UpdateCheckResponse
    {
    }
}
