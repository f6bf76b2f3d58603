/*
 * A SQLite row for a template, keyed by string Id, that keeps the full TemplateDef serialized as
 * JSON in Value next to columns copied out of it for querying and sync bookkeeping.
 * ApplyTemplateDefValues fills the row from a TemplateDef, ToDef rebuilds the def from Value, and
 * CopyToSelf copies selected fields from another row.
 */
using System;
using DrabeRia.Common.Contracts.Template.Dtos;
using SQLite;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace Client.Core.DataAccessLayer
{
    public class Template : TableItemWithId<Template>
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string VersionId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Folder { get; set; }

        public string FileId { get; set; }

        public byte[] Thumb { get; set; }

        public string ThumbPath { get; set; }

        public bool? Deleted { get; set; }

        public bool? AllFilesExist { get; set; }

        public DateTime LastUsedDate { get; set; }

        public bool? HideTemplate { get; set; }

        public string LastUpdatedDate { get; set; }

        [Indexed]
        public bool UpdateRequired { get; set; }

        public int SyncLevel { get; set; }

        public Guid? FolderId { get; set; }

        public bool FullSyncPending { get; set; }

        public bool ValueIsDto { get; set; }

        /// <summary>
        /// Id, FileId, Deleted, LastUsedDate, LastUpdatedDate, FolderId, FullSyncPending and
        /// ValueIsDto are not copied, so they keep this row's values.
        /// </summary>
        public void CopyToSelf(Template source)
        {
            Name = source.Name;
            VersionId = source.VersionId;
            Value = source.Value;
            Folder = source.Folder;
            Thumb = source.Thumb;
            ThumbPath = source.ThumbPath;
            AllFilesExist = source.AllFilesExist;
            HideTemplate = source.HideTemplate;
            UpdateRequired = source.UpdateRequired;
            SyncLevel = source.SyncLevel;
        }

        public Template()
        {
        }

        public Template(TemplateDef source)
        {
            ApplyTemplateDefValues(source);
        }

        public void ApplyTemplateDefValues(TemplateDef source)
        {
            Id = source.Id.ToString();
            // Stays null when the source has no version.
            VersionId = source.VersionId?.ToString();
            Name = source.Name;
            FileId = source.FileId.ToString();
            Folder = source.FolderName;
            HideTemplate = source.HideTemplate;
            LastUpdatedDate = source.LastUpdatedDate;
            SyncLevel = source.SyncLevel;
            // Null properties are left out of the JSON, so ToDef leaves them at their defaults.
            Value = JsonConvert.SerializeObject(source, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
        }

        /// <summary>
        /// A null Value makes JsonConvert throw rather than return null.
        /// </summary>
        public TemplateDef ToDef()
        {
            return JsonConvert.DeserializeObject<TemplateDef>(Value);
        }
    }
}
