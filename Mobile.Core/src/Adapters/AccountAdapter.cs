/*
 * Bridges account data into the client core's shared services. It converts client DTOs using the
 * session's client id and pushes the client and user into the credential store. It also stores
 * date and time formats as jargon exceptions before updating the live jargon value. Only the
 * session manager is injected; the other collaborators are looked up from the service locator.
 */
using System;
using System.Threading.Tasks;
using Client.Core;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Dbos;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Adapters;

public class AccountAdapter : IAccountAdapter
{
    private readonly ISessionManager _sessionManager;

    public AccountAdapter(ISessionManager sessionManager)
    {
        _sessionManager = sessionManager;
    }

    /// <summary>
    /// Resolved from the service locator on every access rather than cached, so each call uses
    /// whatever instance is registered at that moment.
    /// </summary>
    private CredentialStore _credentialStore => Client.Core.Helpers.Services.Get<CredentialStore>();
    private DeviceManager _deviceManager => Client.Core.Helpers.Services.Get<DeviceManager>();
    private FileManager _fileManager => Client.Core.Helpers.Services.Get<FileManager>();
    private Client.Core.DataLayer.Database _db => Client.Core.Helpers.Services.Get<Client.Core.DataLayer.Database>();

    public async Task<ClientDef> ToLegacyClient(ClientDto client)
    {
        var sessionManager = await _sessionManager.GetSessionInfo();

        return Mobile.Core.Adapters.ConverterAdapter.ToLegacyClient(sessionManager.ClientId, client);
    }

    public void SetClientInCredentialStore(ClientDef client) => _credentialStore.Client = client;

    public void SetUserInCredentialStore(UserDbo user) => _credentialStore.CurrentUser = ConverterAdapter.ToEmployeeDef(user);

    public void SetCultureFromAccount() => _deviceManager.SetCultureFromAccount();

    public async Task SaveBrandingImage(string brandingImageUrl)
    {
        // Blank or whitespace URLs are ignored, so no download is attempted for them.
        if (!string.IsNullOrWhiteSpace(brandingImageUrl)) await _fileManager.SaveBrandingImage(brandingImageUrl);
    }

    public void SetDateFormat(string dateFormat)
    {
        const string jargonKey = "DATE.LOCALIZATION.SHORTDATE";
        // Reusing the stored row's Id makes the upsert replace the existing entry instead of
        // adding a second one for the same key; a new Guid is made only when none exists. A blank
        // format is still written but flagged Deleted, e.g. "" gives Value "" and Deleted true.
        var item = _db.GetJargonExceptionByKey(jargonKey);
        _db.InsertOrUpdateJargonException(new()
        {
            Id = item?.Id ?? Guid.NewGuid().ToString(),
            Key = jargonKey,
            Value = dateFormat,
            Deleted = String.IsNullOrWhiteSpace(dateFormat)
        });
        Client.Core.BusinessLayer.JargonManager.SetValue(jargonKey, dateFormat);
    }

    public void SetTimeFormat(string timeFormat)
    {
        const string jargonKey = "DATE.LOCALIZATION.SHORTTIME";
        // Same upsert as SetDateFormat, keyed on the short time entry.
        var item = _db.GetJargonExceptionByKey(jargonKey);
        _db.InsertOrUpdateJargonException(new()
        {
            Id = item?.Id ?? Guid.NewGuid().ToString(),
            Key = jargonKey,
            Value = timeFormat,
            Deleted = String.IsNullOrWhiteSpace(timeFormat)
        });
        Client.Core.BusinessLayer.JargonManager.SetValue(jargonKey, timeFormat);
    }
}
