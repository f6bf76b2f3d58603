/*
 * Carries the outcome of one sync: the web-service result, error text, whether the new sync path
 * was used, and the created, updated and deleted records as untyped objects.
 */
using Client.Core.ServiceAccessLayer.WebServices;

namespace Client.Core.ServiceAccessLayer.Sync
{
    public class DoSyncResult
    {
        public string ErrorInfo;

        /// <summary>
        /// The three lists start empty, so callers can add records without creating them first.
        /// </summary>
        public DoSyncResult()
        {
            Created = new System.Collections.Generic.List<object>();
            Updated = new System.Collections.Generic.List<object>();
            Deleted = new System.Collections.Generic.List<object>();
        }

        public WSResult WSResult { get; set; }

        public System.Collections.Generic.List<object> Created { get; set; }

        public System.Collections.Generic.List<object> Updated { get; set; }

        public System.Collections.Generic.List<object> Deleted { get; set; }

        public bool UseNewSync { get; set; }
    }
}
