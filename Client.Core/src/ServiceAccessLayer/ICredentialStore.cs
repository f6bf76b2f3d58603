/*
 * Credential storage contract; TryGetCredentials returns a boolean and gives the credential
 * through an out parameter.
 */
namespace Client.Core.ServiceAccessLayer;

public interface ICredentialStore
{
    void StoreCredentials(Credential credentials);
    bool TryGetCredentials(out Credential credentials);
    void ClearCredentials();
}
