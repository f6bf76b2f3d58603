/*
 * Queues a device disconnect on a worker thread and returns without waiting for it to run.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;

namespace PlatformShared
{
    public static class PlatformDeviceRegistration
    {
        public static void DisconnectDevice(DeviceDef device)
        {
            Threads.InvokeToWorkerThread(() =>
            {
                DeviceRegistrationManager registrationManager;

                // If Services has no DeviceRegistrationManager, the disconnect is skipped without
                // any error.
                if (Services.TryGet(out registrationManager))
                {
                    registrationManager.DisconnectDevice(device);
                }
            });
        }
    }
}
