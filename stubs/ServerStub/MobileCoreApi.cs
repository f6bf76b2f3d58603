// Stand-in for the product's APIM services that Mobile.Core (014) calls: the sync service (full and
// incremental sync, acknowledgements), the template service (templates, forms, item collections),
// the data-source service, the file service (SAS for the blob store, file records) and the account
// service (users, groups, profile). Paths sit under /internal/mobile, where the app's APIM route
// points; they work on the same DataStore as the gateway. Answers are plain JSON.
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Azure.Storage.Sas;
using DrabeRia.Common.Contracts.Converters.Template;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Contracts.Template.Dtos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStub;

public static class MobileCoreApi
{
    /// <summary>
    /// Per data set (a reset starts a new one): the change time each device has acknowledged up to,
    /// set by its full sync, and the device a user last synced with.
    /// </summary>
    private class SyncState
    {
        public Dictionary<Guid, long> Acknowledged { get; } = new();
        public Dictionary<Guid, Guid> LastDevice { get; } = new();
    }

    private static readonly ConditionalWeakTable<ServerData, SyncState> States = new();

    private static IResult Json(object value, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(value), "application/json", statusCode: status);

    private static DateTime Ticks(long ticks) => new(ticks, DateTimeKind.Utc);

    private static Guid NameId(string kind, string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(kind + ":" + name)));

    public static void MapMobileCoreApi(this WebApplication app, DataStore store, SignIn signIn, BlobStore blobs)
    {
        var api = app.MapGroup("/internal/mobile");

        // An authenticated call run under the store's lock; a pattern starting at the root is
        // mapped there instead of under the APIM path.
        void Map(string method, string pattern, Func<Call, IResult> handler) =>
            MapAsync(method, pattern, call =>
            {
                lock (store)
                {
                    return Task.FromResult(handler(call));
                }
            });

        void MapAsync(string method, string pattern, Func<Call, Task<IResult>> handler) =>
            (pattern.StartsWith("~") ? (IEndpointRouteBuilder)app : api).MapMethods(pattern.TrimStart('~'), new[] { method }, async (HttpContext context) =>
                await Call.Authenticate(context, store, signIn) is { } call ? await handler(call) : Json(new { errorCode = "unauthorized" }, 401));

        SyncState State() => States.GetValue(store.Data, _ => new SyncState());

        // Sync service
        Map("POST", "/sync/full", call =>
        {
            var device = call.Read<JObject>();
            var serialNumber = (string)device["serialNumber"] ?? (string)device["SerialNumber"];
            var record = call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id && d.Device.SerialNumber == serialNumber);
            if (record == null)
            {
                // A new device is registered while the user has room for it.
                record = new DeviceRecord
                {
                    UserId = call.User.Id,
                    Device = new DeviceDef
                    {
                        Id = Guid.NewGuid(), SerialNumber = serialNumber,
                        IsActive = call.Client.Devices.Count(d => d.UserId == call.User.Id && d.Device.IsActive) < call.Client.MaxRegisteredDevices
                    }
                };
                call.Client.Devices.Add(record);
            }
            record.Device.Name = (string)device["name"] ?? (string)device["Name"];
            record.Device.Model = (string)device["model"] ?? (string)device["Model"];
            record.Device.Platform = (string)device["platform"] ?? (string)device["Platform"];
            record.Device.Version = (string)device["version"] ?? (string)device["Version"];
            record.Device.Type = (int?)(device["deviceType"] ?? device["DeviceType"]) ?? 0;

            // Everything changed so far comes with the full sync and its minimal downloads.
            State().Acknowledged[record.Device.Id] = DateTime.UtcNow.Ticks;
            State().LastDevice[call.User.Id] = record.Device.Id;
            return Json(new
            {
                call.Client.Client,
                User = new
                {
                    call.User.Id, UserName = call.User.Username, call.User.FirstName, call.User.LastName, call.User.PhoneNumber,
                    call.User.GroupIds, Settings = call.User.UserSettings ?? new UserSettings()
                },
                Device = DeviceDto(record),
                MaxDevices = MaxDevices(call, record),
                Revoked = !record.Device.IsActive,
                UserPermissions = call.Client.Permissions.ToDictionary(x => x.Name, x => x.Value)
            });
        });
        Map("POST", "/sync/incremental", call =>
        {
            var serialNumber = call.Read<JObject>().Properties().FirstOrDefault(x => string.Equals(x.Name, "serialNumber", StringComparison.OrdinalIgnoreCase))?.Value.ToString();
            var record = call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id && d.Device.SerialNumber == serialNumber);
            if (record == null)
            {
                return Json(new { errorCode = "device_not_found" }, 404);
            }
            if (!State().Acknowledged.TryGetValue(record.Device.Id, out var since))
            {
                return Json(new { errorCode = "full_sync_required" }, 400);
            }
            State().LastDevice[call.User.Id] = record.Device.Id;
            return Json(new
            {
                Revoked = !record.Device.IsActive,
                MaxDevices = MaxDevices(call, record),
                ResourceChanges = record.Device.IsActive ? Changes(call, since) : new List<object>()
            });
        });
        Map("POST", "/sync/acknowledge", call =>
        {
            var acknowledged = call.Read<List<JObject>>().Select(x => x.Properties().First(p => string.Equals(p.Name, "timeStamp", StringComparison.OrdinalIgnoreCase)).Value.ToObject<DateTime>().ToUniversalTime().Ticks).ToList();
            if (acknowledged.Any() && State().LastDevice.TryGetValue(call.User.Id, out var deviceId))
            {
                State().Acknowledged[deviceId] = Math.Max(State().Acknowledged.GetValueOrDefault(deviceId), acknowledged.Max());
            }
            return Results.Ok();
        });

        // Template service
        Map("GET", "/templates/sync/templates", call => Json(call.Client.Templates.Where(x => x.Deleted != true).Select(TemplateDto).ToList()));
        Map("GET", "/templates/sync/forms", call => Json(Visible(call).Where(x => x.Deleted != true).Select(x => x.ConvertToFormDto()).ToList()));
        Map("GET", "/templates/sync/folders", call => Json(call.Client.Templates.Select(x => x.FolderName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct()
            .Select(x => new { Id = NameId("folder", x), Name = x, LastUpdatedDate = Ticks(0) }).ToList()));
        Map("GET", "/templates/sync/tags", call => Json(call.Client.Tags.Select(x => new { Id = NameId("tag", x.Key), Name = x.Key, LastUpdatedDate = Ticks(x.Value) }).ToList()));
        Map("GET", "/templates/sync/itemcollections", call => Json(call.Client.ItemCollections.Select(x => new { x.Id, x.Name, LastUpdatedDate = Ticks(call.Client.ChangedAt(x.Id)) }).ToList()));
        Map("POST", "/templates/getbatch", call => Json(Templates(call, call.Read<JObject>()["templates"] ?? call.Read<JObject>()["Templates"])));
        Map("POST", "/templates/sync/templates/getbatch", call => Json(Templates(call, call.Read<JArray>())));
        Map("PUT", "/templates/{id}", call =>
        {
            // Publishing a template replaces the stored one; devices hear of it in their next sync.
            var template = call.Read<TemplateDto>()?.ConvertToTemplateDef();
            var index = call.Client.Templates.FindIndex(t => t.Id == call.Route("id"));
            if (template == null || template.Id != call.Route("id") || index < 0)
            {
                return Json(new { errorCode = "not_found" }, 404);
            }
            call.Client.Templates[index] = template;
            call.Client.MarkChanged(template.Id);
            return Results.Ok();
        });
        Map("POST", "/itemcollections/getbatch", call =>
        {
            var ids = (call.Read<JObject>()["ids"] ?? call.Read<JObject>()["Ids"]).ToObject<List<Guid>>();
            return Json(call.Client.ItemCollections.Where(x => ids.Contains(x.Id)).ConvertToItemCollectionDtos()
                .Select(x => { x.LastUpdatedDate = Ticks(call.Client.ChangedAt(x.Id)); return x; }).ToList());
        });
        Map("POST", "/forms/getbatch", call =>
        {
            var ids = (call.Read<JObject>()["formIds"] ?? call.Read<JObject>()["FormIds"]).ToObject<List<Guid>>();
            return Json(Visible(call).Where(x => ids.Contains(x.Id)).Select(x => x.ConvertToFormDto()).ToList());
        });
        Map("PUT", "/forms/{id}", call =>
        {
            var form = call.Read<FormDto>()?.ConvertToFormDef();
            if (form == null || form.Id != call.Route("id") || call.Client.Templates.All(t => t.Id != form.TemplateId))
            {
                return Json(new { Errors = new[] { new { Error = new { Code = "InvalidForm" } } } });
            }
            var record = call.Client.Forms.FirstOrDefault(x => x.Form.Id == form.Id);
            if (record != null && !Visible(call).Contains(record.Form))
            {
                return Json(new { Errors = new[] { new { Error = new { Code = form.Deleted == true ? "DeletePermission" : "SavePermission" } } } });
            }
            if (record == null)
            {
                record = new FormRecord();
                call.Client.Forms.Add(record);
                form.CreatedBy ??= call.User.Id;
            }
            call.Client.StoreForm(record, form, call.User);
            return Json(new { Errors = new object[0] });
        });
        Map("POST", "/forms/{id}/actions/{actionId}/execute", call =>
            call.Client.RecordAction(call.Route("id"), call.Route("actionId")) ? Results.Ok() : Json(new { errorCode = "not_found" }, 404));

        // Data-source service; no data source is offered as a blob, so rows come through these paths.
        Map("GET", "/datasources/sync/datasources", call => Json(call.Client.DataSources.Where(x => x.Deleted != true).Select(x => DataSourceDto(call, x)).ToList()));
        Map("POST", "/datasources/batch", call =>
        {
            var ids = (call.Read<JObject>()["dataSourceIds"] ?? call.Read<JObject>()["DataSourceIds"]).ToObject<List<Guid>>();
            return Json(call.Client.DataSources.Where(x => ids.Contains(x.Id)).Select(x => DataSourceDto(call, x)).ToList());
        });
        Map("GET", "/datasources/sync/datasources/{id}/rows", call =>
        {
            // Without a date the rows not deleted; with one, every row changed after it, oldest first.
            var after = DateTime.TryParse(call.Query("afterDate"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var date) ? date.ToUniversalTime().Ticks : -1;
            return Json(Rows(call, call.Route("id"), after).Take(int.TryParse(call.Query("numRows"), out var numRows) ? numRows : 500).ToList());
        });
        Map("GET", "/datasourcerows", call =>
        {
            var rows = Rows(call, Guid.Parse(call.Query("dataSourceId")), -1).ToList();
            var pageSize = int.Parse(call.Query("pageSize"));
            return Json(new { Items = rows.Skip((int.Parse(call.Query("pageNumber")) - 1) * pageSize).Take(pageSize), TotalCount = rows.Count });
        });
        Map("GET", "/datasources/sync/datasources/sas", call => Json(Sas(blobs, BlobContainerSasPermissions.Read)));

        // File service: bytes go straight to the blob store under the SAS; the records follow.
        Map("GET", "/files/sas", call => Json(new { StatusCode = 200, Data = Sas(blobs, BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Create | BlobContainerSasPermissions.Write) }));
        foreach (var path in new[] { "/files/sync", "/files" })
        {
            MapAsync("POST", path, async call =>
            {
                foreach (var file in call.Read<List<JObject>>().Select(x => x.ToObject<FileUpload>()))
                {
                    // Only files whose bytes are in storage are recorded.
                    if (!await blobs.Exists(file.Id))
                    {
                        continue;
                    }
                    lock (store)
                    {
                        call.Client.Files.RemoveAll(x => x.Id == file.Id);
                        call.Client.Files.Add(new FileRecord
                        {
                            Id = file.Id, Width = file.Width, Height = file.Height, FileStorageUrl = file.Url,
                            AttachmentId = file.AttachmentId == Guid.Empty ? null : file.AttachmentId, FormId = file.FormId
                        });
                    }
                }
                return Results.Ok();
            });
        }

        // Account service
        Map("GET", "/users", call => Json(call.Client.Users.Select(x => new
        {
            x.Id, UserName = x.Username, x.FirstName, x.LastName, x.PhoneNumber, LastUpdatedDate = Ticks(call.Client.ChangedAt(x.Id))
        }).ToList()));
        Map("GET", "/groups", call => Json(call.Client.Groups.Where(x => x.Deleted != true).Select(x => new { x.Id, x.Name, LastUpdatedDate = Ticks(call.Client.ChangedAt(x.Id)) }).ToList()));
        Map("GET", "/profile", call => Json(new { call.User.UserSettings?.SavedSignatures }));
        Map("PUT", "/profile/signature", call =>
        {
            var upload = call.Read<JObject>();
            var type = (int?)(upload["type"] ?? upload["Type"]) ?? 0;
            var signature = (upload["signature"] ?? upload["Signature"])?.ToObject<SavedSignature>();
            call.User.UserSettings ??= new UserSettings();
            call.User.UserSettings.SavedSignatures ??= new SavedSignatures();
            if (type == 1)
            {
                call.User.UserSettings.SavedSignatures.Initials = signature;
            }
            else
            {
                call.User.UserSettings.SavedSignatures.Signature = signature;
            }
            return Results.Ok();
        });
        // The app sends this one with a leading slash, so it arrives at the root of the server.
        Map("POST", "~/users/{id}/profile", call =>
        {
            if (call.Route("id") != call.User.Id)
            {
                return Json(new { errorCode = "forbidden" }, 403);
            }
            var user = call.Read<JObject>();
            call.User.FirstName = (string)(user["firstName"] ?? user["FirstName"]);
            call.User.LastName = (string)(user["lastName"] ?? user["LastName"]);
            call.User.PhoneNumber = (string)(user["phoneNumber"] ?? user["PhoneNumber"]);
            call.Client.MarkChanged(call.User.Id);
            return Results.Ok();
        });
    }

    private static IEnumerable<FormDef> Visible(Call call) =>
        call.Client.Forms.Select(x => x.Form).Where(x => x.EmployeeId == call.User.Id || (x.GroupId.HasValue && call.User.GroupIds.Contains(x.GroupId.Value)));

    private static TemplateDto TemplateDto(TemplateDef template)
    {
        // A seeded template with no date of its own is sent as last changed at the start.
        var lastUpdatedDate = template.LastUpdatedDate;
        template.LastUpdatedDate ??= Ticks(0).ToString("o");
        var dto = template.ConvertToTemplateDto();
        template.LastUpdatedDate = lastUpdatedDate;
        dto.FolderId = string.IsNullOrWhiteSpace(template.FolderName) ? null : NameId("folder", template.FolderName);
        return dto;
    }

    /// <summary>
    /// The templates asked for by id, of any version the stand-in keeps (it keeps one per template).
    /// </summary>
    private static List<TemplateDto> Templates(Call call, JToken ids) =>
        ids.Select(x => ((JObject)x).Properties().First(p => string.Equals(p.Name, "templateId", StringComparison.OrdinalIgnoreCase)).Value.ToObject<Guid>())
            .Distinct()
            .Select(id => call.Client.Templates.FirstOrDefault(t => t.Id == id && t.Deleted != true))
            .Where(x => x != null)
            .Select(TemplateDto)
            .ToList();

    private static object DeviceDto(DeviceRecord record) => new
    {
        record.Device.Id, record.Device.SerialNumber, record.Device.Name, record.Device.Model, record.Device.Platform,
        DeviceType = record.Device.Type, record.Device.Version, record.Device.IsActive
    };

    private static object MaxDevices(Call call, DeviceRecord record) => new
    {
        DeviceRegistered = record.Device.IsActive,
        call.Client.MaxRegisteredDevices,
        OtherDevices = call.Client.Devices.Where(x => x.UserId == call.User.Id && x != record && x.Device.IsActive)
            .Select(x => new { DeviceId = x.Device.Id, x.Device.Name, x.Device.Model }).ToList()
    };

    private static object DataSourceDto(Call call, DataSourceDef dataSource) => new
    {
        dataSource.Id, dataSource.Name, dataSource.ColumnNames, dataSource.CopyLocal, LastUpdatedDate = Ticks(call.Client.ChangedAt(dataSource.Id))
    };

    private static IEnumerable<object> Rows(Call call, Guid dataSourceId, long after) =>
        (call.Client.DataSources.FirstOrDefault(x => x.Id == dataSourceId)?.Rows ?? new List<DataSourceRowDef>())
            .Where(x => after < 0 ? x.Deleted != true : call.Client.ChangedAt(x.Id) > after)
            .OrderBy(x => call.Client.ChangedAt(x.Id))
            .Select(x => new
            {
                x.Id, DataSourceId = dataSourceId, x.KeyColumn, x.Value, x.Index1, x.Index2, x.Index3, x.Index4, x.Index5,
                LastUpdatedDate = Ticks(call.Client.ChangedAt(x.Id)),
                DeletedDate = x.Deleted == true ? Ticks(call.Client.ChangedAt(x.Id)) : (DateTime?)null
            });

    private static object Sas(BlobStore blobs, BlobContainerSasPermissions permissions)
    {
        var expires = DateTimeOffset.UtcNow.AddHours(4);
        return new { Account = blobs.AccountUrl, Container = blobs.ContainerName, Signature = blobs.Signature(permissions, expires), Expiration = expires };
    }

    /// <summary>
    /// What changed after <paramref name="since"/> (UTC ticks) that the user may see, as resource
    /// changes in the form the app reads them.
    /// </summary>
    private static List<object> Changes(Call call, long since)
    {
        var client = call.Client;
        var changes = new List<object>();
        void Add(Guid id, string type, string operation, object data, long? at = null) =>
            changes.Add(new { ResourceId = id.ToString(), ResourceType = type, Operation = operation, TimeStamp = Ticks(at ?? client.ChangedAt(id)), Data = data });

        foreach (var template in client.Templates.Where(x => client.ChangedAt(x.Id) > since))
        {
            Add(template.Id, "Template", template.Deleted == true ? "delete" : "modify", template.Deleted == true ? null : new
            {
                template.Name, template.VersionId, TemplateDto(template).FolderId, template.FileId, template.SyncLevel
            });
        }
        foreach (var form in Visible(call).Where(x => client.ChangedAt(x.Id) > since))
        {
            Add(form.Id, "Form", form.Deleted == true ? "delete" : "modify", form.Deleted == true ? null : new
            {
                form.Name, form.TemplateId, form.TemplateVersionId,
                CompletedDate = DateTime.TryParse(form.CompletedDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var completed) ? completed : (DateTime?)null
            });
        }
        foreach (var user in client.Users.Where(x => client.ChangedAt(x.Id) > since))
        {
            Add(user.Id, "User", "modify", new { UserName = user.Username, user.FirstName, user.LastName, user.PhoneNumber });
        }
        foreach (var group in client.Groups.Where(x => client.ChangedAt(x.Id) > since))
        {
            Add(group.Id, "Group", group.Deleted == true ? "delete" : "modify", new { group.Name });
        }
        foreach (var tag in client.Tags.Where(x => x.Value > since))
        {
            Add(NameId("tag", tag.Key), "Tag", "add", new { Name = tag.Key }, tag.Value);
        }
        foreach (var itemCollection in client.ItemCollections.Where(x => client.ChangedAt(x.Id) > since))
        {
            Add(itemCollection.Id, "ItemCollection", "modify", null);
        }
        foreach (var dataSource in client.DataSources)
        {
            if (client.ChangedAt(dataSource.Id) > since)
            {
                Add(dataSource.Id, "DataSource", dataSource.Deleted == true ? "delete" : "modify",
                    new { LastUpdatedDate = Ticks(client.ChangedAt(dataSource.Id)), NewBlobAvailable = false });
            }
            foreach (var row in (dataSource.Rows ?? new List<DataSourceRowDef>()).Where(x => client.ChangedAt(x.Id) > since))
            {
                Add(dataSource.Id, "DataSourceRow", "modify", null, client.ChangedAt(row.Id));
            }
        }

        return changes;
    }

    private record FileUpload(Guid Id, Guid? FormId, Guid? AttachmentId, string Url, int Width, int Height);
}
