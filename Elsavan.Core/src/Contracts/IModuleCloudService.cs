/*
 * Declares module cloud calls; Setup alone is asynchronous, and StartOTA and StopOTA default
 * isTestRun to false.
 */
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IModuleCloudService
    {
        Task Setup();

        void ReadServiceVersion();

        void SyncTwinData();

        void StartOTA(bool isTestRun = false);

        void StopOTA(bool isTestRun = false);
    }
}
