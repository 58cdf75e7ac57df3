/*
 * Contract for platform code that asks for microphone permission and reports whether it was
 * granted.
 */
using System.Threading.Tasks;

namespace speaktome.Services
{
    public interface IMicrophoneService
    {
        Task<bool> GetPermissionAsync();

        void OnRequestPermissionResult(bool isGranted);

    }
}
