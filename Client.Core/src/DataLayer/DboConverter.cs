/*
 * Extension methods that turn form, data source and data source row dbos into the older SQLite
 * record types, returning null for a null input. Each conversion turns Guid keys into strings and
 * copies the matching fields. Fields with no counterpart in the dbo keep their defaults on the new
 * record.
 */
using System;
using System.Net.Mail;
using Client.Core.DataAccessLayer;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Dbos;
using Newtonsoft.Json;

namespace Client.Core.DataLayer
{
    public static class DboConverter
    {
        public static Form ToLegacyFormDbo(this FormDbo dbo)
        {
            if (dbo == null) return null;
            DateTime deletedDate;
            // DeletedDate text becomes a DateTime only when it parses; null, empty or unparsable
            // text such as "abc" gives null.
            var legacyDeletedDate = DateTime.TryParse(dbo.DeletedDate, out deletedDate) ? deletedDate : (DateTime?) null;
            // Optional ids that use ?. (employee, group, transfer source, completed by) become
            // null when absent. Tags, TransferHistory and ExtraProperties are copied as they are.
            return new Form
            {
                Id = dbo.Id.ToString(),
                TemplateVersionId = dbo.TemplateVersionId.ToString(),
                Name = dbo.Name,
                Value = dbo.Value,
                RevisionId = dbo.RevisionId,
                TemplateId = dbo.TemplateId,
                UpdateRequired = dbo.UpdateRequired,
                CompletedDate = dbo.CompletedDate,
                LastUpdatedDate = dbo.LastUpdatedDate,
                Deleted = dbo.Deleted,
                Operation = dbo.Operation,
                EmployeeId = dbo.EmployeeId?.ToString(),
                GroupId = dbo.GroupId?.ToString(),
                TransferSourceId = dbo.TransferSourceId?.ToString(),
                TransferDate = dbo.TransferDate,
                ManualNameOverride = dbo.ManualNameOverride,
                Tags = dbo.Tags,
                CreatedDate = dbo.CreatedDate,
                CreatedBy = dbo.CreatedBy.ToString(),
                LastUpdatedBy = dbo.LastUpdatedBy.ToString(),
                CompletedBy = dbo.CompletedBy?.ToString(),
                TransferHistory = dbo.TransferHistory,
                ExtraProperties = dbo.ExtraProperties,
                DownloadRequired = dbo.DownloadRequired,
                AllFilesExist = dbo.AllFilesExist,
                FullSyncPending = dbo.FullSyncPending,
                DeletedDate = legacyDeletedDate
            };
        }

        /// <summary>
        /// CopyLocal is set to true for every converted data source; Downloaded and the sync flags
        /// keep their defaults.
        /// </summary>
        public static DataSource ToLegacyDataSource(this DataSourceDbo dbo)
        {
            if (dbo == null) return null;
            return new DataSource
            {
                Id = dbo.Id.ToString(),
                Name = dbo.Name,
                ColumnNames = dbo.ColumnNames,
                CopyLocal = true
            };
        }

        /// <summary>
        /// Deleted, UniqueVersionId, UpdatedSinceSync and FullSyncPending are not taken from the
        /// dbo and keep their defaults.
        /// </summary>
        public static DataSourceRow ToLegacyDataSourceRow(this DataSourceRowDbo dbo)
        {
            if (dbo == null) return null;
            return new DataSourceRow()
            {
                Id = dbo.Id.ToString(),
                DataSourceId = dbo.DataSourceId.ToString(),
                KeyColumn = dbo.KeyColumn,
                Value = dbo.Value,
                Index1 = dbo.Index1,
                Index2 = dbo.Index2,
                Index3 = dbo.Index3,
                Index4 = dbo.Index4,
                Index5 = dbo.Index5,
                LastUpdatedDate = dbo.LastUpdatedDate
            };
        }
    }
}
