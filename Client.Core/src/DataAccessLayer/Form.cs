/*
 * Local SQLite record of a form. It keeps the whole service contract as JSON in Value, next to
 * columns pulled out of that contract for indexing and listing. The FormDef constructor flattens
 * the contract into those columns. ToDef deserializes Value and then lays the local columns over
 * it, so changes made to the columns win over the stored JSON. ExtraProperties is a separate JSON
 * text read through GetExtraPropertiesObject.
 */
using System;
using DrabeRia.Common.Contracts.Shared.Types;
using System.Linq;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class Form : TableItemWithId<Form>
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string TemplateVersionId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        [Indexed]
        public string RevisionId { get; set; }

        [Indexed]
        public Guid TemplateId { get; set; }

        [Indexed]
        public bool UpdateRequired { get; set; }

        [Indexed]
        public string CompletedDate { get; set; }

        [Indexed]
        public string LastUpdatedDate { get; set; }

        public bool? Deleted { get; set; }

        public Operations? Operation { get; set; }

        [Indexed]
        public string EmployeeId { get; set; }

        public string GroupId { get; set; }

        public string TransferSourceId { get; set; }

        public string TransferDate { get; set; }

        public bool? ManualNameOverride { get; set; }

        public string Tags { get; set; }

        public string CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public string LastUpdatedBy { get; set; }

        public string CompletedBy { get; set; }

        public string TransferHistory { get; set; }

        public string ExtraProperties { get; set; }

        public bool DownloadRequired { get; set; }

        public bool AllFilesExist { get; set; }

        public bool FullSyncPending { get; set; }
        public DateTime? DeletedDate { get; set; }

        /// <summary>
        /// Refreshes only name, template version, the Value JSON and revision; state, ownership and
        /// date columns keep their values.
        /// </summary>
        public void CopyToSelf(Form source)
        {
            Name = source.Name;
            TemplateVersionId = source.TemplateVersionId;
            Value = source.Value;
            RevisionId = source.RevisionId;
        }

        public Form() {}

        /// <summary>
        /// With skipValue true, Value is not written, so only the extracted columns are filled.
        /// </summary>
        public Form(FormDef source, bool skipValue = false)
        {
            Id = source.Id.ToString();
            TemplateVersionId = source.TemplateVersionId?.ToString();
            Name = source.Name;
            TemplateId = source.TemplateId;
            Deleted = source.Deleted;
            Operation = source.Operation;
            LastUpdatedDate = source.LastUpdatedDate;
            CreatedDate = source.CreatedDate;
            ManualNameOverride = source.ManualNameOverride;
            CreatedBy = source.CreatedBy?.ToString();
            LastUpdatedBy = source.LastUpdatedBy?.ToString();
            // Keeps tags whose Operation is absent or anything other than Delete and stores their
            // names as a JSON array. For example, tag A with no operation and tag B marked Delete
            // give ["A"]. source.Tags must be non-null.
            Tags = JsonConvert.SerializeObject(source.Tags.Where(x => !x.Operation.HasValue || x.Operation.Value != Operations.Delete).Select(x => x.Name));
            // A non-empty CompletedDate is parsed and re-formatted through Dates, so the stored
            // text uses that format; a null or empty value leaves the column null.
            if (!string.IsNullOrEmpty(source.CompletedDate))
                CompletedDate = Dates.Format(Dates.Parse(source.CompletedDate));
            EmployeeId = source.EmployeeId?.ToString();
            GroupId = source.GroupId?.ToString();

            if (source != null)
            {
                var transferHistory = source.TransferHistory;
                // If there is no history or it is empty, the transfer columns stay null. Otherwise
                // the last entry supplies TransferSourceId and TransferDate. The stored JSON
                // history keeps only DestId, Date and Type for each entry.
                if (transferHistory?.Count > 0)
                {
                    var lastTransferItem = transferHistory.Last();
                    var id = lastTransferItem.SourceId;
                    TransferSourceId = id?.ToString();
                    TransferDate = lastTransferItem.Date;
                    this.TransferHistory = JsonConvert.SerializeObject(transferHistory.Select(x => new
                    {
                        DestId = x.DestId,
                        Date = x.Date,
                        Type = x.Type
                    }));
                }
            }

            if (!skipValue)
            {
                // Null members are left out of the stored JSON, so when ToDef reads them back they
                // take the values the FormDef constructor gives them.
                Value = JsonConvert.SerializeObject(source, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
        }

        /// <summary>
        /// Operation, Name, CompletedDate, Deleted, ManualNameOverride and LastUpdatedDate from the
        /// local columns replace whatever the JSON held. TemplateVersionId replaces the JSON value
        /// only when it parses as a Guid.
        /// </summary>
        public FormDef ToDef()
        {
            var returnForm = JsonConvert.DeserializeObject<FormDef>(Value);
            returnForm.Operation = Operation;
            returnForm.Name = Name;
            returnForm.CompletedDate = CompletedDate;
            returnForm.Deleted = Deleted;
            returnForm.ManualNameOverride = ManualNameOverride;
            returnForm.LastUpdatedDate = LastUpdatedDate;
            if (Guid.TryParse(TemplateVersionId, out var templateVersionId))
            {
                returnForm.TemplateVersionId = templateVersionId;
            }
            return returnForm;
        }

        /// <summary>
        /// Blank or whitespace text yields a new empty object instead of a deserialize call; any
        /// other text is deserialized as ExtraPropertiesData.
        /// </summary>
        public ExtraPropertiesData GetExtraPropertiesObject()
        {
            if (string.IsNullOrWhiteSpace(ExtraProperties))
            {
                return new ExtraPropertiesData();
            }

            return JsonConvert.DeserializeObject<ExtraPropertiesData>(ExtraProperties);
        }

        /// <summary>
        /// Shape of the ExtraProperties JSON, which holds a CopiedForm entry with an id and a name.
        /// </summary>
        public class ExtraPropertiesData
        {
            public CopiedFormInfo CopiedForm { get; set; }
        }
    }

    public class CopiedFormInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
