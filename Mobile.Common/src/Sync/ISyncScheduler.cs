using System.Threading.Tasks;

namespace Mobile.Common.Sync
{
    // This interface manages all sync
    public interface ISyncScheduler
    {
        // Start loop and create queue
        void Start();
        /// <summary>
        /// Async start that returns a success flag.
        /// </summary>
        Task<bool> StartAsync();

        // Stop all processing
        void Stop();

        // Logout and clear queue
        void LogoutReset();
    }
}
