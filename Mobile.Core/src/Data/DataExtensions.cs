/*
 * Maps between transport DTOs and local database objects (DBOs) with extension methods, and
 * translates between two operation enums. Dates are converted with ToDbDate. Nullable DTO fields
 * get fixed defaults such as Guid.Empty, 0 or false. Structured payloads are serialized into a
 * Value column by ConverterAdapter, which also does the whole reverse mapping for forms. Each
 * collection overload calls the single-item mapper per element and copies the results into an
 * array, so conversion runs once, eagerly, and the returned sequence can be enumerated again
 * without converting anything twice.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using DrabeRia.Common.Utilities;
using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Core.Data.Dtos;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using System.Net.Mime;
using FileMetadataDto = Mobile.Core.Data.Dtos.FileMetadataDto;
using FileUploadDto = Mobile.Core.Data.Dtos.FileUploadDto;

namespace Mobile.Core.Data;

public static class DataExtensions
{
    /// <summary>
    /// Nullable ids become Guid.Empty rather than null. CompletedBy is filled from OwnerId only
    /// when CompletedDate is set, so a form with no completion date has no completer. Pass
    /// includeValues as false to skip the ConverterAdapter serialization and leave Value unset.
    /// </summary>
    public static FormDbo ToDbo(this FormDto dto, bool includeValues = true)
    {
        // Tags whose operation is Delete are dropped before the remaining names are serialized;
        // for example, tags A (Add) and B (Delete) store only A's name.
        var dbo = new FormDbo
        {
            Id = dto.Id,
            TemplateId = dto.TemplateId,
            TemplateVersionId = dto.TemplateVersionId ?? Guid.Empty,
            Name = dto.Name,
            LastUpdatedDate = dto.LastUpdatedDate?.ToDbDate(),
            LastUpdatedBy = dto.LastUpdatedBy ?? Guid.Empty,
            CompletedDate = dto.CompletedDate?.ToDbDate(),
            CompletedBy = dto.CompletedDate == null ? null : dto.OwnerId,
            CreatedDate = dto.CreatedDate?.ToDbDate(),
            CreatedBy = dto.CreatedBy ?? Guid.Empty,
            EmployeeId = dto.UserId,
            GroupId = dto.GroupId,
            ManualNameOverride = dto.ManualNameOverride,
            Tags = dto.Tags.Where(x => x.Operation != CrudOperation.Delete).Select(x => x.Name).ToJsonNoFormatting()
        };
        // The last entry in the list is taken as the latest transfer: its date and source fill
        // flat columns, and the whole history is stored as JSON. With a null or empty history
        // these three fields stay unset.
        if (dto.TransferHistory != null && dto.TransferHistory.Any())
        {
            var mostRecentTransferEvent = dto.TransferHistory.Last();
            dbo.TransferDate = mostRecentTransferEvent.Date.ToDbDate();
            dbo.TransferSourceId = mostRecentTransferEvent.SourceId;
            dbo.TransferHistory = dto.TransferHistory.ToJson();
        }

        if (includeValues)
            dbo.Value = dto.ToValue();

        return dbo;
    }

    /// <summary>
    /// Delegates to ConverterAdapter, the same serializer ToDbo uses to fill Value.
    /// </summary>
    public static string ToValue(this FormDto dto) => Core.Adapters.ConverterAdapter.ToValue(dto);

    /// <summary>
    /// ToArray converts every form right away, so later enumeration does not convert each form
    /// again.
    /// </summary>
    public static IEnumerable<FormDbo> ToDbos(this IEnumerable<FormDto> dtos, bool includeValues = true) => 
        dtos.Select(x => x.ToDbo(includeValues)).ToArray();

    /// <summary>
    /// The reverse mapping is done entirely by ConverterAdapter, not by field copies here.
    /// </summary>
    public static FormDto ToDto(this FormDbo dbo) => Core.Adapters.ConverterAdapter.ToFormDto(dbo);

    public static IEnumerable<FormDto> ToDtos(this IEnumerable<FormDbo> dbos) => dbos.Select(x => x.ToDto()).ToArray();

    /// <summary>
    /// UpdateRequired is always reset to false, and a null Deleted counts as not deleted.
    /// ValueIsDto is set only together with Value, so with includeValue false both keep their
    /// defaults.
    /// </summary>
    public static TemplateDbo ToTemplateDbo(this TemplateDto dto, bool includeValue = true)
    {
        var dbo = new TemplateDbo
        {
            Id = dto.Id,
            VersionId = dto.VersionId,
            Name = dto.Name,
            FileId = dto.FileId,
            FolderId = dto.FolderId,
            SyncLevel = dto.SyncLevel,
            HideTemplate = dto.HideTemplate,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate(),
            Folder = dto.FolderName,
            Deleted = dto.Deleted ?? false,
            UpdateRequired = false,
        };

        if (includeValue)
        {
            dbo.Value = Core.Adapters.ConverterAdapter.ToValue(dto);
            dbo.ValueIsDto = true;
        }

        return dbo;
    }
    
    public static IEnumerable<TemplateDbo> ToDbos(this IEnumerable<TemplateDto> dtos, bool includeValues = true) => 
        dtos.Select(x => x.ToTemplateDbo(includeValues)).ToArray();

    /// <summary>
    /// Builds one version row from a template: a missing VersionId becomes Guid.Empty and a missing
    /// VersionNumber becomes 0.
    /// </summary>
    public static TemplateVersionDbo ToVersionDbo(this TemplateDto dto)
    {
        var dbo = new TemplateVersionDbo
        {
            Id = dto.VersionId ?? Guid.Empty,
            TemplateId = dto.Id,
            VersionNumber = dto.VersionNumber ?? 0,
            Name = dto.Name,
            FileId = dto.FileId,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate(),
            SyncLevel = dto.SyncLevel,
            ValueIsDto = true
        };

        // Value is assigned after this fill, so the DBO ends with ConverterAdapter's serialized
        // template as its Value, whatever the fill sets.
        Core.Adapters.ConverterAdapter.FillLegacyDboProperties(dbo, dto);

        dbo.Value = Core.Adapters.ConverterAdapter.ToValue(dto);

        return dbo;
    }

    public static IEnumerable<TemplateVersionDbo> ToVersionDbos(this IEnumerable<TemplateDto> dtos) => 
        dtos.Select(x => x.ToVersionDbo()).ToArray();

    /// <summary>
    /// Only the id, the date and the serialized payload are stored; the rest of the collection's
    /// content lives inside Value.
    /// </summary>
    public static ItemCollectionDbo ToDbo(this ItemCollectionDto dto)
    {
        var dbo = new ItemCollectionDbo
        {
            Id = dto.Id,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate(),
            Value = Core.Adapters.ConverterAdapter.ToValue(dto)
        };

        return dbo;
    }

    public static IEnumerable<ItemCollectionDbo> ToDbos(this IEnumerable<ItemCollectionDto> dtos) => dtos.Select(x => x.ToDbo()).ToArray();
    
    /// <summary>
    /// A null CopyLocal is stored as false.
    /// </summary>
    public static DataSourceDbo ToDbo(this DataSourceDto dto)
    {
        var dbo = new DataSourceDbo
        {
            Id = dto.Id,
            Name = dto.Name,
            ColumnNames = dto.ColumnNames,
            CopyLocal = dto.CopyLocal ?? false,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };
        return dbo;
    }

    /// <summary>
    /// Copies the row as given, including its five index columns; nothing is derived.
    /// </summary>
    public static DataSourceRowDbo ToDbo(this DataSourceRowDto dto)
    {
        return new DataSourceRowDbo
        {
            Id = dto.Id,
            DataSourceId = dto.DataSourceId,
            KeyColumn = dto.KeyColumn,
            Value = dto.Value,
            Index1 = dto.Index1,
            Index2 = dto.Index2,
            Index3 = dto.Index3,
            Index4 = dto.Index4,
            Index5 = dto.Index5,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };
    }

    public static IEnumerable<DataSourceRowDbo> ToDbos(this IEnumerable<DataSourceRowDto> dtos) => dtos.Select(x => x.ToDbo()).ToArray();

    /// <summary>
    /// Revocation is not read from the DTO; the caller decides it, and it is stored as
    /// RevokeAccess.
    /// </summary>
    public static DeviceDbo ToDbo(this DeviceDto dto, bool revoked)
    {
        var dbo = new DeviceDbo
        {
            Id = dto.Id,
            SerialNumber = dto.SerialNumber,
            IsActive = dto.IsActive,
            Name = dto.Name,
            Model = dto.Model,
            Platform = dto.Platform,
            Version = dto.Version,
            Type = dto.DeviceType,
            RevokeAccess = revoked
        };
        return dbo;
    }

    /// <summary>
    /// Tags, folders and groups share the BasicMinimalResourceDto shape, so their three mappers
    /// copy the same id, name and date.
    /// </summary>
    public static TagDbo ToTagDbo(this BasicMinimalResourceDto dto) =>
        new TagDbo
        {
            Id = dto.Id,
            Name = dto.Name,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };

    public static IEnumerable<TagDbo> ToTagDbos(this IEnumerable<BasicMinimalResourceDto> dtos) => dtos.Select(x => x.ToTagDbo()).ToArray();

    /// <summary>
    /// Unlike the UserDto overload, this mapper sets no LastUpdatedDate and leaves the DBO's
    /// default.
    /// </summary>
    public static UserDbo ToDbo(this UserSyncDto dto) =>
        new UserDbo
        {
            Id = dto.Id,
            UserName = dto.UserName,
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            PhoneNumber = dto.PhoneNumber,
        };

    public static UserDbo ToDbo(this UserDto dto) => new()
    {
        Id = dto.Id,
        UserName = dto.UserName,
        FirstName = dto.FirstName,
        LastName = dto.LastName,
        PhoneNumber = dto.PhoneNumber,
        LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
    };

    public static IEnumerable<UserDbo> ToDbos(this IEnumerable<UserDto> dtos) => dtos.Select(x => x.ToDbo()).ToArray();

    /// <summary>
    /// LastUpdatedDate is parsed back with DateTime.TryParse under the current culture. A null or
    /// unparseable value leaves the DTO date at its default instead of throwing.
    /// </summary>
    public static UserDto ToDto(this UserDbo dbo)
    {
        var dto = new UserDto
        {
            Id = dbo.Id,
            UserName = dbo.UserName,
            FirstName = dbo.FirstName,
            LastName = dbo.LastName,
            PhoneNumber = dbo.PhoneNumber
        };

        if (DateTime.TryParse(dbo.LastUpdatedDate, out var lastUpdatedDate))
            dto.LastUpdatedDate = lastUpdatedDate;

        return dto;
    }
    
    public static FolderDbo ToFolderDbo(this BasicMinimalResourceDto dto) =>
        new FolderDbo
        {
            Id = dto.Id,
            Name = dto.Name,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };

    public static IEnumerable<FolderDbo> ToFolderDbos(this IEnumerable<BasicMinimalResourceDto> dtos) => dtos.Select(x => x.ToFolderDbo()).ToArray();

    public static GroupDbo ToGroupDbo(this BasicMinimalResourceDto dto) =>
        new GroupDbo
        {
            Id = dto.Id,
            Name = dto.Name,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };

    public static IEnumerable<GroupDbo> ToGroupDbos(this IEnumerable<BasicMinimalResourceDto> dtos) => dtos.Select(x => x.ToGroupDbo()).ToArray();

    /// <summary>
    /// Unlike the DataSourceDto mapper, CopyLocal is copied directly with no null default.
    /// </summary>
    public static DataSourceDbo ToDataSourceDbo(this DataSourceSyncDto dto) =>
        new DataSourceDbo
        {
            Id = dto.Id,
            Name = dto.Name,
            CopyLocal = dto.CopyLocal,
            ColumnNames = dto.ColumnNames,
            LastUpdatedDate = dto.LastUpdatedDate.ToDbDate()
        };

    public static IEnumerable<DataSourceDbo> ToDataSourceDbos(this IEnumerable<DataSourceSyncDto> dtos) => dtos.Select(x => x.ToDataSourceDbo()).ToArray();

    /// <summary>
    /// Builds an upload DTO for an embedded file. Name falls back to the id's text when FieldName
    /// is blank. Extension drops the dots from the location's extension: a location ending in
    /// photo.jpg gives jpg, and one with no extension gives an empty string. Metadata is parsed
    /// from JSON only when present.
    /// </summary>
    public static FileUploadDto ToDto(this FileDbo file, Uri uri) =>
        new FileUploadDto
        {
            Id = file.Id,
            Type = FileType.Embedded,
            Name = !string.IsNullOrWhiteSpace(file.FieldName) ? file.FieldName : file.Id.ToString(),
            Extension = Path.GetExtension(file.Location).Replace(".", ""),
            FormId = file.FormId,
            OriginalFileId = file.OriginalFileId,
            AttachmentId = file.AttachmentId,
            Url = uri.ToString(),
            Height = file.Height,
            Width = file.Width,
            Metadata = file.Metadata?.FromJson<Dictionary<string, string>>()
        };

    /// <summary>
    /// Pairs the file's stored dimensions and content type with bytes and a URL the caller already
    /// has; nothing is read here.
    /// </summary>
    public static FileMetadataDto ToFileMetadataDto(this FileDbo file, Uri uri, byte[] content) =>
        new FileMetadataDto
        {
            Id = file.Id,
            Url = uri.ToString(),
            Width = file.Width,
            Height = file.Height,
            ContentType = file.ContentType,
            AttachmentId = file.AttachmentId,
            Data = content
        };

    /// <summary>
    /// Marks the file as Original and takes the form id and download URL from the caller; no width
    /// or height is carried.
    /// </summary>
    public static FileUploadDto ToDto(this FileManagementFileValue file, Guid formId, Uri downloadUrl) =>
        new FileUploadDto
        {
            Id = file.Id,
            Type = FileType.Original,
            Name = file.Name,
            Extension = file.Extension,
            FormId = formId,
            Description = file.Description,
            Metadata = file.Metadata,
            Url = downloadUrl.ToString(),
        };

    /// <summary>
    /// Null, or any value other than Add, Delete and Update, maps to None; ToOperation below
    /// mirrors this in the other direction.
    /// </summary>
    public static CrudOperation ToCrudOperation(this Operations? operation) => operation switch
    {
        Operations.Add => CrudOperation.Add,
        Operations.Delete => CrudOperation.Delete,
        Operations.Update => CrudOperation.Update,
        _ => CrudOperation.None
    };

    public static Operations ToOperation(this CrudOperation? operation) => operation switch
    {
        CrudOperation.Add => Operations.Add,
        CrudOperation.Delete => Operations.Delete,
        CrudOperation.Update => Operations.Update,
        _ => Operations.None
    };
}
