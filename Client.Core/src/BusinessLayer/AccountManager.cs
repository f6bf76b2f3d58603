/*
 * Defines an account manager that resolves the web service from the service registry, with a
 * nested AccountDetails type holding the sign-up fields a new account needs.
 */
using System.Net.Http;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;

namespace Client.Core.BusinessLayer;

public class AccountManager
{
    /// <summary>
    /// Resolved through Services.Get on every access rather than stored in a field.
    /// </summary>
    WebService webService => Services.Get<WebService>();

    public AccountManager()
    {}

    public void CreateAccount(AccountDetails details)
    {
        
    }
    
    /// <summary>
    /// Every property starts as string.Empty, so a new instance has no null strings until a caller
    /// assigns one.
    /// </summary>
    public class AccountDetails
    {
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string Company { get; set; } = string.Empty;
        public string CompanySize { get; set; } = string.Empty;
        public string Industry { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string PromoCode { get; set; } = string.Empty;
    }
}
