/*
 * Declares account operations: mapping a ClientDto to a legacy ClientDef asynchronously, storing
 * client and user in a credential store, and applying culture, date/time formats and a branding
 * image.
 */
using System.Threading.Tasks;
using Mobile.Core.Data.Dtos;
using Mobile.Common.Dbos;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Mobile.Core.Adapters;

public interface IAccountAdapter
{
    Task<ClientDef> ToLegacyClient(ClientDto client);
    void SetClientInCredentialStore(ClientDef client);
    void SetUserInCredentialStore(UserDbo user);
    void SetCultureFromAccount();
    void SetDateFormat(string dateFormat);
    void SetTimeFormat(string timeFormat);
    Task SaveBrandingImage(string brandingImageUrl);
}
