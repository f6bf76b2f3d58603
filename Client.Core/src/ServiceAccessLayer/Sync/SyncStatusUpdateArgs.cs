/*
 * Describes one sync status update: the stage it reports and the objects created, updated or
 * deleted, with flags saying whether each list has entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Core.ServiceAccessLayer.Sync
{
	public class SyncStatusUpdateArgs
    {

        public enum UpdateStageEnum
        {
            EndRetrieveNewData,
            EndDownloadThumbnails,
            EndDownloadForms,
            EndDownloadDatasources,
            EndDownloadTags,
            EndSaveForms,
            EndDownloadTemplates,
            EndDownloadRecentTemplates,
            EndDownloadRecentForms,
            EndDownloadTemplateResources,
            DownloadAttachmentsEnd,
            None
        }

        public SyncStatusUpdateArgs()
        {
        }

        /// <summary>
        /// Each Has flag reads false for a null list as well as an empty one; only UpdatedIds
        /// starts as an empty list.
        /// </summary>
        public bool HasCreates
        {
            get { return CreatedObjects != null ? CreatedObjects.Any() : false; }
        }

        public bool HasUpdates
        {
            get { return UpdatedObjects != null ? UpdatedObjects.Any() : false; }
        }

        public bool HasDeletes
        {
            get { return DeletedObjects != null ? DeletedObjects.Any() : false; }
        }

        /// <summary>
        /// A new instance reports EndRetrieveNewData, the enum's zero value, not None, until a
        /// caller sets it.
        /// </summary>
        public SyncStatusUpdateArgs.UpdateStageEnum UpdateStage { get; set; }

        public IList<object> CreatedObjects { get; set; }

        public IList<object> UpdatedObjects { get; set; }

        public IList<Guid> UpdatedIds { get; set; } = new List<Guid>();

        public IList<object> DeletedObjects { get; set; }
    }
}
