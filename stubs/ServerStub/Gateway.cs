// Stand-in for the product's mobile-app gateway (the paths Client.Core's WebService calls, under
// /mobileapp): configuration, login sync and sync, templates, forms, files, data sources, tags,
// auto numbers, users, devices and sign-up, working on the data the DataStore keeps; also the
// data-recovery upload address. JSON answers come in the GatewayResponseMessage envelope
// {Success, Status, Message, Errors, Entity}.
using System.Text;
using Azure.Storage.Sas;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace ServerStub;

public record Call(HttpRequest Request, string Body, ClientRecord Client, UserRecord User)
{
    public T Read<T>() => JsonConvert.DeserializeObject<T>(Body);
    public string Query(string name) => Request.Query[name].ToString();
    public Guid Route(string name) => Guid.Parse(Request.RouteValues[name].ToString());

    /// <summary>
    /// The request with its body and the account and user its token names; null where the token is not valid.
    /// </summary>
    public static async Task<Call> Authenticate(HttpContext context, DataStore store, SignIn signIn)
    {
        var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        lock (store)
        {
            var (client, user) = signIn.Authenticate(context.Request);
            return user == null ? null : new Call(context.Request, body, client, user);
        }
    }
}

public class Gateway
{
    private readonly DataStore store;
    private readonly SignIn signIn;
    private readonly BlobStore blobs;
    private RouteGroupBuilder group;

    public Gateway(DataStore store, SignIn signIn, BlobStore blobs)
    {
        this.store = store;
        this.signIn = signIn;
        this.blobs = blobs;
    }

    public static IResult Ok(object entity = null) =>
        Results.Content(JsonConvert.SerializeObject(new { Success = true, Status = 200, Entity = entity }), "application/json");

    public static IResult Fail(int status, string message) =>
        Results.Content(JsonConvert.SerializeObject(new { Success = false, Status = status, Message = message, Errors = new[] { message } }), "application/json", statusCode: status);

    /// <summary>
    /// An authenticated call run under the store's lock.
    /// </summary>
    private void Map(string method, string pattern, Func<Call, IResult> handler) =>
        MapAsync(method, pattern, call =>
        {
            lock (store)
            {
                return Task.FromResult(handler(call));
            }
        });

    /// <summary>
    /// An authenticated call that does its own locking (it waits on blob storage).
    /// </summary>
    private void MapAsync(string method, string pattern, Func<Call, Task<IResult>> handler) =>
        group.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            await Call.Authenticate(context, store, signIn) is { } call ? await handler(call) : Fail(401, "invalid or expired token"));

    public void Map(WebApplication app)
    {
        group = app.MapGroup("/mobileapp");

        group.MapGet("/configuration", (HttpRequest request) =>
        {
            var data = store.Data;
            return Ok(new
            {
                AccountsUrl = $"{request.Scheme}://{request.Host}",
                data.AuthClientAppId,
                data.AuthClientSecret,
                data.SegmentApiKey,
                data.OnboardingTemplate,
                data.OnboardingFolder,
                data.OnboardingVideo,
                data.UpgradeVideo,
                Features = new { data.NewSignup }
            });
        });
        group.MapPost("/accounts", async (HttpRequest request) => CreateAccount(await request.ReadFromJsonAsync<SignUp>(), request));
        // Data recovery (Client.Core DataRecovery, under the sync service address): where to upload.
        app.MapPost("/NoAuth.svc/DataRecoveryEndpoint", async () =>
            Results.Content(JsonConvert.SerializeObject(await blobs.DataRecoveryContainerUrl()), "application/json"));

        MapSync();
        MapTemplatesAndForms();
        MapUsersAndDevices();
        MapDataSources();
        MapFiles();
    }

    private void MapSync()
    {
        Map("POST", "/sync/login", call =>
        {
            var device = call.Read<DeviceDef>();
            var record = call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id && d.Device.SerialNumber == device.SerialNumber);
            if (record == null)
            {
                // A new device is registered while the user has room for it.
                device.Id = Guid.NewGuid();
                device.IsActive = call.Client.Devices.Count(d => d.UserId == call.User.Id && d.Device.IsActive) < call.Client.MaxRegisteredDevices;
                record = new DeviceRecord { UserId = call.User.Id, Device = device };
                call.Client.Devices.Add(record);
            }
            else
            {
                record.Device.Name = device.Name;
                record.Device.Model = device.Model;
                record.Device.Platform = device.Platform;
                record.Device.Version = device.Version;
                record.Device.AuthToken = device.AuthToken;
            }

            var sync = BuildSync(call.Client, call.User, record, -1);
            sync.Update = new LegacySyncUpdateInfoDto();
            // The login sync hands over everything, so the next sync starts from here.
            record.LastSuccessfulSyncStartTime = sync.SyncStartTime;
            return Ok(sync);
        });
        Map("GET", "/sync", call =>
        {
            var record = FindDevice(call, Guid.Parse(call.Query("deviceId")));
            return record == null ? Fail(404, "device not found") : Ok(BuildSync(call.Client, call.User, record, record.LastSuccessfulSyncStartTime));
        });
        Map("POST", "/sync/success", call =>
        {
            var success = call.Read<SyncSuccess>();
            var record = FindDevice(call, success.DeviceId);
            if (record == null)
            {
                return Fail(404, "device not found");
            }
            record.LastSuccessfulSyncStartTime = success.SyncStartTime;
            return Ok();
        });
        Map("GET", "/sync/compare", call =>
        {
            var record = call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id) ?? new DeviceRecord { Device = new DeviceDef() };
            return Ok(BuildSync(call.Client, call.User, record, -1));
        });
    }

    private static DeviceRecord FindDevice(Call call, Guid deviceId) =>
        call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id && d.Device.Id == deviceId);

    /// <summary>
    /// What changed after <paramref name="since"/> (UTC ticks; -1 for everything) that the user may see.
    /// </summary>
    private static SyncObjectDef BuildSync(ClientRecord client, UserRecord user, DeviceRecord device, long since)
    {
        var forms = VisibleForms(client, user).ToList();
        return new SyncObjectDef
        {
            SyncStartTime = DateTime.UtcNow.Ticks,
            LastSuccessfulSyncStartTime = device.LastSuccessfulSyncStartTime,
            Client = client.Client,
            Device = device.Device,
            Templates = client.Templates.Where(x => client.ChangedAt(x.Id) > since).ToList(),
            ItemCollections = client.ItemCollections.Where(x => client.ChangedAt(x.Id) > since).ToList(),
            Forms = forms.Where(x => client.ChangedAt(x.Id) > since).ToList(),
            AllFormIds = forms.Where(x => x.Deleted != true).Select(x => x.Id).ToList(),
            Employees = client.Users.Where(x => client.ChangedAt(x.Id) > since).Select(x => x.ToDef()).ToList(),
            Groups = client.Groups.Where(x => client.ChangedAt(x.Id) > since).ToList(),
            // Rows are fetched page by page, not with the sync.
            DataSources = client.DataSources.Where(x => client.ChangedAt(x.Id) > since)
                .Select(x => new DataSourceDef { Id = x.Id, Name = x.Name, ColumnNames = x.ColumnNames, CopyLocal = x.CopyLocal, Deleted = x.Deleted }).ToList(),
            JargonExceptions = new List<JargonExceptionDef>(),
            Permissions = client.Permissions,
            Tags = client.Tags.Where(x => x.Value > since).Select(x => x.Key).ToList(),
            CurrentUserGroupIds = user.GroupIds,
            UserSettings = user.UserSettings,
            DeviceRegistration = Registration(client, user, device)
        };
    }

    private static IEnumerable<FormDef> VisibleForms(ClientRecord client, UserRecord user) =>
        client.Forms.Select(x => x.Form).Where(x => x.EmployeeId == user.Id || (x.GroupId.HasValue && user.GroupIds.Contains(x.GroupId.Value)));

    private static DeviceRegistrationResult Registration(ClientRecord client, UserRecord user, DeviceRecord device) => new()
    {
        MaxRegisteredDevices = client.MaxRegisteredDevices,
        DeviceRegistered = device.Device.IsActive,
        OtherDevices = client.Devices.Where(x => x.UserId == user.Id && x != device && x.Device.IsActive).Select(x => x.Device).ToList()
    };

    private void MapTemplatesAndForms()
    {
        Map("POST", "/templates/batch", call => Ok(call.Read<List<TemplateAndVersionIds>>().Select(x =>
        {
            var template = call.Client.Templates.FirstOrDefault(t => t.Id == x.TemplateId);
            return template != null
                ? new OperationResult<TemplateDef>(OperationResultStatus.Success, template)
                : new OperationResult<TemplateDef>(OperationResultStatus.Failure, new TemplateDef { Id = x.TemplateId });
        }).ToList()));
        Map("POST", "/forms/batch", call =>
        {
            var forms = VisibleForms(call.Client, call.User).ToList();
            return Ok(call.Read<List<Guid>>().Select(id =>
            {
                var form = forms.FirstOrDefault(f => f.Id == id);
                return form != null
                    ? new OperationResult<FormDef>(OperationResultStatus.Success, form)
                    : new OperationResult<FormDef>(OperationResultStatus.Failure, new FormDef { Id = id });
            }).ToList());
        });
        Map("PUT", "/forms/{id}", call =>
        {
            var save = call.Read<SaveFormRequest>();
            var form = save.Form;
            if (form == null || form.Id != call.Route("id"))
            {
                return Fail(400, "form id does not match");
            }
            if (call.Client.Templates.All(t => t.Id != form.TemplateId))
            {
                return Fail(404, "template not found");
            }
            var record = call.Client.Forms.FirstOrDefault(x => x.Form.Id == form.Id);
            if (record == null)
            {
                record = new FormRecord { CopiedFromId = save.CopiedForm?.Id };
                call.Client.Forms.Add(record);
                form.CreatedBy ??= call.User.Id;
            }
            else if (!VisibleForms(call.Client, call.User).Contains(record.Form))
            {
                return Fail(403, "form belongs to someone else");
            }
            call.Client.StoreForm(record, form, call.User);
            return Ok();
        });
        Map("POST", "/forms/{id}/actions/{actionId}", call =>
            call.Client.RecordAction(call.Route("id"), call.Route("actionId")) ? Ok() : Fail(404, "form or action not found"));
        Map("POST", "/forms/{id}/assign", call =>
        {
            var form = VisibleForms(call.Client, call.User).FirstOrDefault(x => x.Id == call.Route("id"));
            if (form == null)
            {
                return Fail(404, "form not found");
            }
            form.EmployeeId = call.User.Id;
            form.GroupId = null;
            call.Client.MarkChanged(form.Id);
            return Ok();
        });
        Map("GET", "/forms/search", call =>
        {
            var text = call.Query("text");
            return Ok(VisibleForms(call.Client, call.User)
                .Where(x => x.Deleted != true && (x.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.LastUpdatedDate)
                .Take(int.TryParse(call.Query("top"), out var top) ? top : 25).ToList());
        });
        Map("GET", "/tags", call => Ok(call.Client.Tags.Keys.ToList()));
        Map("POST", "/autonumbers/{fieldId}/next", call =>
        {
            var fieldId = call.Route("fieldId");
            var field = call.Client.Templates.SelectMany(t => t.Fields ?? new List<FieldDef>()).FirstOrDefault(f => f.Id == fieldId);
            if (field == null)
            {
                return Fail(404, "field not found");
            }
            var next = (call.Client.AutoNumbers.TryGetValue(fieldId, out var last) ? last : (field.Seed ?? 1) - 1) + 1;
            call.Client.AutoNumbers[fieldId] = next;
            return Ok(int.TryParse(call.Query("padding"), out var padding) ? next.ToString().PadLeft(padding, '0') : next.ToString());
        });
    }

    private void MapUsersAndDevices()
    {
        Map("PUT", "/employees/{id}", call =>
        {
            if (call.Route("id") != call.User.Id)
            {
                return Fail(403, "only the signed-in user's own record can be saved");
            }
            var employee = call.Read<EmployeeDef>();
            call.User.FirstName = employee.FirstName;
            call.User.LastName = employee.LastName;
            call.User.PhoneNumber = employee.PhoneNumber;
            call.Client.MarkChanged(call.User.Id);
            return Ok();
        });
        Map("POST", "/devices/{id}/replace", call =>
        {
            var serialNumber = call.Read<ReplaceDevice>().SerialNumber;
            var current = call.Client.Devices.FirstOrDefault(d => d.UserId == call.User.Id && d.Device.SerialNumber == serialNumber);
            var replaced = FindDevice(call, call.Route("id"));
            if (current == null || replaced == null || replaced == current)
            {
                return Fail(404, "device not found");
            }
            replaced.Device.IsActive = false;
            replaced.Device.RevokeAccess = true;
            current.Device.IsActive = true;
            return Ok(Registration(call.Client, call.User, current));
        });
    }

    private void MapDataSources()
    {
        Map("GET", "/datasources/{id}/rows", call =>
        {
            var dataSource = call.Client.DataSources.FirstOrDefault(x => x.Id == call.Route("id"));
            if (dataSource == null)
            {
                return Fail(404, "data source not found");
            }
            // Without a date the whole source is sent, less its deleted rows; with one, every change since.
            var since = long.TryParse(call.Query("lastSync"), out var ticks) ? ticks : -1;
            var rows = (dataSource.Rows ?? new List<DataSourceRowDef>())
                .Where(x => since < 0 ? x.Deleted != true : call.Client.ChangedAt(x.Id) > since).ToList();
            var page = int.Parse(call.Query("page"));
            var pageSize = int.Parse(call.Query("pageSize"));
            return Ok(new
            {
                Items = rows.Skip((page - 1) * pageSize).Take(pageSize).Select(x => new
                {
                    x.Id, DataSourceId = dataSource.Id, x.KeyColumn, x.Value,
                    DeletedDate = x.Deleted == true ? new DateTime(call.Client.ChangedAt(x.Id), DateTimeKind.Utc) : (DateTime?)null,
                    x.Index1, x.Index2, x.Index3, x.Index4, x.Index5
                }),
                TotalCount = rows.Count
            });
        });
        Map("GET", "/datasources/value", call =>
        {
            var dataSource = call.Client.DataSources.FirstOrDefault(x => string.Equals(x.Name, call.Query("name"), StringComparison.OrdinalIgnoreCase) && x.Deleted != true);
            var row = dataSource?.Rows?.FirstOrDefault(x => x.KeyColumn == call.Query("key") && x.Deleted != true);
            return row == null ? Fail(404, "row not found") : Ok(row.Value);
        });
        Map("POST", "/datasources/{id}/autocomplete", call =>
        {
            var request = call.Read<AutoCompleteRequest>();
            var dataSource = call.Client.DataSources.FirstOrDefault(x => x.Id == call.Route("id"));
            if (dataSource == null)
            {
                return Fail(404, "data source not found");
            }
            if (!string.IsNullOrWhiteSpace(request.Filter))
            {
                return Fail(400, "the stand-in evaluates no data-source filters");
            }
            Func<DataSourceRowDef, string> column = request.IndexName switch
            {
                "KeyColumn" => x => x.KeyColumn,
                "Index1" => x => x.Index1,
                "Index2" => x => x.Index2,
                "Index3" => x => x.Index3,
                "Index4" => x => x.Index4,
                "Index5" => x => x.Index5,
                _ => null
            };
            if (column == null)
            {
                return Fail(400, "unknown index " + request.IndexName);
            }
            return Ok((dataSource.Rows ?? new List<DataSourceRowDef>()).Where(x => x.Deleted != true).Select(column)
                .Where(x => x != null && x.Contains(request.SearchTerm ?? "", StringComparison.OrdinalIgnoreCase))
                .Distinct().OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Take(request.Limit ?? 100).ToList());
        });
    }

    private void MapFiles()
    {
        Map("GET", "/files/{id}/uploadurl", call =>
        {
            var expires = DateTimeOffset.UtcNow.AddHours(4);
            return Ok(new FileUploadUrlDef
            {
                BaseUrl = $"{blobs.ContainerUrl}/{BlobStore.Prefix}/",
                QueryString = blobs.Signature(BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Create | BlobContainerSasPermissions.Write, expires),
                ExpirationDate = expires.UtcDateTime
            });
        });
        MapAsync("POST", "/files", async call =>
        {
            // Only files whose bytes are in storage are recorded.
            var results = new List<OperationResult<Guid>>();
            foreach (var file in call.Read<List<FileDef>>())
            {
                var stored = await blobs.Exists(file.Id);
                lock (store)
                {
                    if (stored)
                    {
                        call.Client.Files.RemoveAll(x => x.Id == file.Id);
                        call.Client.Files.Add(new FileRecord
                        {
                            Id = file.Id, ContentType = file.ContentType, Width = file.Width, Height = file.Height, FileStorageUrl = file.FileStorageUrl,
                            AttachmentId = file.AttachmentId, FormId = file.FormId, TemplateId = file.TemplateId
                        });
                    }
                }
                results.Add(new OperationResult<Guid>(stored ? OperationResultStatus.Success : OperationResultStatus.Failure, file.Id));
            }
            return Ok(results);
        });
        Map("POST", "/files/details", call =>
        {
            var signature = blobs.Signature(BlobContainerSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(1));
            return Ok(call.Read<List<Guid>>().Distinct()
                .Select(id => call.Client.Files.FirstOrDefault(x => x.Id == id)).Where(x => x != null)
                .Select(x => new FileDef
                {
                    Id = x.Id, Width = x.Width, Height = x.Height, ContentType = x.ContentType,
                    Data = Encoding.UTF8.GetBytes(blobs.BlobUrl(x.Id) + signature)
                }).ToArray());
        });
        MapAsync("GET", "/files/attachments/{attachmentId}", async call =>
        {
            FileRecord file;
            lock (store)
            {
                file = call.Client.Files.FirstOrDefault(x => x.AttachmentId == call.Route("attachmentId"));
            }
            return file == null ? Fail(404, "attachment not found") : Results.Bytes(await blobs.Download(file.Id), file.ContentType ?? "application/octet-stream");
        });
        MapAsync("POST", "/images/datestamp", async call =>
        {
            var request = call.Read<DateStampRequest>();
            // The stand-in reaches no outside host and draws no text.
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var url) || !url.IsLoopback)
            {
                return Fail(502, "the stand-in fetches images from this machine only");
            }
            if (request.DateStamp != null)
            {
                return Fail(501, "the stand-in does not stamp dates on images");
            }
            using var http = new HttpClient();
            return Results.Bytes(await http.GetByteArrayAsync(url), "image/jpeg");
        });
    }

    /// <summary>
    /// A new trial account: its own client with the signing-up user as its first user.
    /// </summary>
    private IResult CreateAccount(SignUp signUp, HttpRequest request)
    {
        IResult Answer(int code, string message, SignIn.AuthToken token = null) =>
            Results.Content(JsonConvert.SerializeObject(new { code, message, templateCount = 0, AuthToken = token, errors = code == 200 ? new string[0] : new[] { message } }),
                "application/json", statusCode: code);

        if (signUp?.termsServiceAccepted != true)
        {
            return Answer(400, "terms of service not accepted");
        }
        lock (store)
        {
            var (client, user, error) = store.CreateAccount(signUp.email, signUp.password, signUp.firstName, signUp.lastName, signUp.phone);
            return error != null ? Answer(400, error) : Answer(200, "created", signIn.CreateAuthToken(client, user, $"{request.Scheme}://{request.Host}"));
        }
    }

    private record SyncSuccess(Guid DeviceId, long SyncStartTime);
    private record ReplaceDevice(string SerialNumber);
    private record TemplateAndVersionIds(Guid TemplateId, Guid? VersionId);
    private record CopiedForm(Guid Id, string Name);
    private record SaveFormRequest(FormDef Form, CopiedForm CopiedForm);
    private record AutoCompleteRequest(string IndexName, string SearchTerm, string Filter, string SelectList, int? Limit);
    private record DateStampRequest(string Url, int Width, int Height, string DateStamp, string FontName, string Color, int? FontSize);
    private record SignUp(string firstName, string lastName, string company, string jobTitle, string email, string password, string promoCode,
        string signupEnvironment, string phone, string industry, string companySize, string country, bool termsServiceAccepted);
}
