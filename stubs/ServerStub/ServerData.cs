// Stand-in for the product's server data store: what the server keeps for each client account
// (subscription and features, users and groups, templates, item collections, data sources, tags,
// forms, file records, devices), loaded from seed.json and held in memory until the next reset.
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace ServerStub;

public class ServerData
{
    public string AuthClientAppId { get; set; }
    public string AuthClientSecret { get; set; }
    public string SegmentApiKey { get; set; }
    public string OnboardingTemplate { get; set; }
    public string OnboardingFolder { get; set; }
    public string OnboardingVideo { get; set; }
    public string UpgradeVideo { get; set; }
    public bool NewSignup { get; set; }
    public List<ClientRecord> Clients { get; set; } = new();
}

public class ClientRecord
{
    public ClientDef Client { get; set; }
    public int MaxRegisteredDevices { get; set; } = 3;
    public List<PermissionDef> Permissions { get; set; } = new();
    public List<UserRecord> Users { get; set; } = new();
    public List<GroupDef> Groups { get; set; } = new();
    public List<TemplateDef> Templates { get; set; } = new();
    public List<ItemCollectionDef> ItemCollections { get; set; } = new();
    public List<DataSourceDef> DataSources { get; set; } = new();
    /// <summary>Tag name to the time (ticks) it was added.</summary>
    public Dictionary<string, long> Tags { get; set; } = new();
    public List<FormRecord> Forms { get; set; } = new();
    public List<FileRecord> Files { get; set; } = new();
    public List<DeviceRecord> Devices { get; set; } = new();
    /// <summary>Last number handed out per auto-number field.</summary>
    public Dictionary<Guid, long> AutoNumbers { get; set; } = new();
    /// <summary>Time (UTC ticks) each entity last changed; seeded entities count as changed at 0.</summary>
    public Dictionary<Guid, long> Changed { get; set; } = new();

    public long ChangedAt(Guid id) => Changed.TryGetValue(id, out var ticks) ? ticks : 0;
    public void MarkChanged(Guid id) => Changed[id] = DateTime.UtcNow.Ticks;

    /// <summary>
    /// Keeps a form the user saves in its record: the user's own where it has no owner, with its
    /// tags added to the account's.
    /// </summary>
    public void StoreForm(FormRecord record, FormDef form, UserRecord user)
    {
        if (form.EmployeeId == null && form.GroupId == null)
        {
            form.EmployeeId = user.Id;
        }
        form.LastUpdatedBy = user.Id;
        record.Form = form;
        foreach (var tag in form.Tags ?? new List<TagDef>())
        {
            if (!string.IsNullOrWhiteSpace(tag.Name) && tag.Operation != Operations.Delete)
            {
                Tags.TryAdd(tag.Name, DateTime.UtcNow.Ticks);
            }
        }
        MarkChanged(form.Id);
    }

    /// <summary>
    /// Records that an action of the form's template ran on the form; false where there is no
    /// such form or its template has no such action.
    /// </summary>
    public bool RecordAction(Guid formId, Guid actionId)
    {
        var record = Forms.FirstOrDefault(x => x.Form.Id == formId);
        var template = Templates.FirstOrDefault(t => t.Id == record?.Form.TemplateId);
        if (record == null || template?.Actions?.Any(a => a.Id == actionId) != true)
        {
            return false;
        }
        record.ExecutedActions.Add(actionId);
        return true;
    }
}

public class UserRecord
{
    public Guid Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PhoneNumber { get; set; }
    public bool UseSSO { get; set; }
    public bool SpecialAccess { get; set; }
    public List<Guid> GroupIds { get; set; } = new();
    public UserSettings UserSettings { get; set; } = new();

    public EmployeeDef ToDef() => new() { Id = Id, Username = Username, FirstName = FirstName, LastName = LastName, PhoneNumber = PhoneNumber };
}

public class FormRecord
{
    public FormDef Form { get; set; }
    public Guid? CopiedFromId { get; set; }
    public List<Guid> ExecutedActions { get; set; } = new();
}

public class FileRecord
{
    public Guid Id { get; set; }
    /// <summary>For seeded files: path under SeedFiles/ of the bytes put into blob storage at start.</summary>
    public string SeedFile { get; set; }
    public string ContentType { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public string FileStorageUrl { get; set; }
    public Guid? AttachmentId { get; set; }
    public Guid? FormId { get; set; }
    public Guid? TemplateId { get; set; }
}

public class DeviceRecord
{
    public Guid UserId { get; set; }
    public DeviceDef Device { get; set; }
    public long LastSuccessfulSyncStartTime { get; set; }
}

/// <summary>
/// Holds the data; every reader and writer locks on the store.
/// </summary>
public class DataStore
{
    private readonly string seedFile;
    public ServerData Data { get; private set; }

    public DataStore(string seedFile)
    {
        this.seedFile = seedFile;
        Reset();
    }

    public void Reset()
    {
        lock (this)
        {
            Data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(seedFile));
        }
    }

    public (ClientRecord client, UserRecord user) FindUser(string username) =>
        Data.Clients.SelectMany(c => c.Users.Select(u => (c, u)))
            .FirstOrDefault(x => string.Equals(x.u.Username, username, StringComparison.OrdinalIgnoreCase));

    public (ClientRecord client, UserRecord user) FindUser(Guid clientId, Guid userId)
    {
        var client = Data.Clients.FirstOrDefault(c => c.Client.Id == clientId);
        return (client, client?.Users.FirstOrDefault(u => u.Id == userId));
    }

    /// <summary>
    /// A new trial account, as the gateway's and the sign-in service's sign-up make it: its own client
    /// with the signing-up user as its first user; the reason instead where the email is not valid or in use.
    /// </summary>
    public (ClientRecord client, UserRecord user, string error) CreateAccount(string email, string password, string firstName, string lastName, string phone)
    {
        email = email?.Trim() ?? "";
        var at = email.IndexOf('@');
        if (at < 1 || email.IndexOf('.', at) < at + 2 || email.EndsWith('.'))
        {
            return (null, null, "email invalid");
        }
        if (FindUser(email).user != null)
        {
            return (null, null, "email in use");
        }
        var client = new ClientRecord
        {
            Client = new ClientDef
            {
                Id = Guid.NewGuid(), Subscription = "gf-basic", TrialEndDate = DateTime.UtcNow.AddDays(14), SyncTimer = 60,
                Locale = "en-US", Features = new Dictionary<string, object> { { "NewSync", false } }
            }
        };
        var user = new UserRecord
        {
            Id = Guid.NewGuid(), Username = email, Password = password, FirstName = firstName, LastName = lastName, PhoneNumber = phone
        };
        client.Users.Add(user);
        Data.Clients.Add(client);
        return (client, user, null);
    }
}
