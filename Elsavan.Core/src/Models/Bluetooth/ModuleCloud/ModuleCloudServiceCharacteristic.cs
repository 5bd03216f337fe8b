namespace Elsavan.Core.Models.Bluetooth.ModuleCloud
{
    /// <summary>
    /// Cloud Service characteristic UUIDs (lower case, as Android reports them).
    /// </summary>
    public static class ModuleCloudServiceCharacteristic
    {
        public const string Version = "00000701-0000-1000-8000-ec55f9f5b963";
        public const string ControlPoint = "00000702-0000-1000-8000-ec55f9f5b963";
    }
}
