/*
 * Wraps a web-service status and the resolved IdpConfig, always with the login-failed message.
 * GetIdpConfig passes null as the config when the configuration download fails.
 */
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer.WebServices;

namespace Client.Core.Authentication
{
    public class IdpResult : WebServiceResult
    {
        public IdpResult(WSResult status, IdpConfig idp, string errorDetails = "") : base(status, JargonManager.LOGIN_FAILED, errorDetails)
        {
            Idp = idp;
        }

        public IdpConfig Idp { get; set; }
    }
}
