/*
 * Registered with DependencyService as the IFileManager. It opens the GATT profile JSON from the
 * app's Android assets, reads all of it and deserializes it into a GATT object; the reader
 * disposes the asset stream when done.
 */
using System.IO;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elsavan.Droid.Device.FileManager_Android))]

namespace Elsavan.Droid.Device
{
    /// <summary>
    /// Reads the module's GATT profile shipped in the app's assets.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class FileManager_Android : IFileManager
    {
        const string GattProfileFile = "GattProfile.json";

        public async Task<GATT> GetGattProfile()
        {
            using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open(GattProfileFile)))
            {
                return JsonConvert.DeserializeObject<GATT>(await reader.ReadToEndAsync());
            }
        }
    }
}
