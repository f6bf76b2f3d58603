/*
 * Bundles one sync payload: the start times of this sync and of the last successful one as Int64,
 * the client and device, lists of forms, templates, item collections, employees, groups, data
 * sources, jargon exceptions, permissions, tags and recent items, plus user settings, device
 * registration and update info. DeviceRegistrationResult reports the device limit, whether the
 * device was registered, and the other devices. None of these types carries serialization
 * attributes.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class SyncObjectDef
    {

        public virtual Int64 SyncStartTime
        {
            get;
            set;
        }

        public virtual Int64 LastSuccessfulSyncStartTime
        {
            get;
            set;
        }

        public virtual ClientDef Client
        {
            get;
            set;
        }

        public virtual DeviceDef Device
        {
            get;
            set;
        }

        public virtual List<FormDef> Forms
        {
            get;
            set;
        }

        /// <summary>
        /// Ids only, kept apart from the full FormDef objects in Forms.
        /// </summary>
        public virtual List<Guid> AllFormIds
        {
            get;
            set;
        }

        public virtual List<TemplateDef> Templates
        {
            get;
            set;
        }

        public virtual List<ItemCollectionDef> ItemCollections
        {
            get;
            set;
        }

        public virtual List<EmployeeDef> Employees
        {
            get;
            set;
        }

        public virtual List<GroupDef> Groups
        {
            get;
            set;
        }

        public virtual List<DataSourceDef> DataSources
        {
            get;
            set;
        }

        public virtual List<JargonExceptionDef> JargonExceptions
        {
            get;
            set;
        }

        public virtual List<PermissionDef> Permissions
        {
            get;
            set;
        }

        /// <summary>
        /// These tags are plain strings, unlike the TagDef entries carried on each FormDef.
        /// </summary>
        public virtual List<string> Tags
        {
            get;
            set;
        }

        public virtual List<RecentItemDef> RecentTemplates { get; set; }
        public virtual List<RecentItemDef> RecentForms { get; set; }

        /// <summary>
        /// Typed as IList rather than List, so any list implementation can be assigned.
        /// </summary>
        public virtual IList<Guid> CurrentUserGroupIds { get; set; }
        public virtual UserSettings UserSettings { get; set; }
        public virtual DeviceRegistrationResult DeviceRegistration { get; set; }
        public virtual LegacySyncUpdateInfoDto Update { get; set; }
    }

    public class DeviceRegistrationResult
    {
        public int MaxRegisteredDevices { get; set; }
        public bool DeviceRegistered { get; set; }
        public List<DeviceDef> OtherDevices { get; set; }
    }
}
