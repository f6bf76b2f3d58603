/*
 * Signs up a new account through the service registry. CreateAccount first checks for a
 * registered, connected ConnectionManagerBase, then sends the sign-up fields to the registered
 * WebService and turns its reply into a CreateAccountResult. A success copies the template count,
 * auth token and error list from the reply. A legal block keeps the server message and the first
 * error. Any other failure becomes either a user-facing email message or a generic sign-up failure
 * with the raw status as details.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.WebServices;
using Newtonsoft.Json;
using System.Collections.Generic;
using Client.Core.Authentication;

namespace Client.Core.ServiceAccessLayer
{
    public class UserManager
    {
        public async Task<CreateAccountResult> CreateAccount(
            string firstName,
            string lastName,
            string email,
            string password,
            string promoCode,
            string signupEnvironment,
            string company,
            string companySize,
            string industry,
            string jobTitle,
            string phone,
            string country,
            bool termsServiceAccepted)
        {
            // Both a missing connection manager and having no connection give NoConnection, before
            // any web call is made.
            if (Services.TryGet(out ConnectionManagerBase connectionManager) == false 
                || connectionManager.HasConnection() == false)
            {
                return new CreateAccountResult(WSResult.NoConnection, JargonManager.SIGNUP_NOINTERNETCONNECTION);
            }

            // Arguments go by position in the web service's own order, which differs from this
            // method's parameter order, so any change to either signature must keep the two
            // matched.
            var createResult = await Services.Get<WebService>().CreateAccount(firstName, lastName, company, 
                jobTitle, email, password, promoCode, signupEnvironment, phone, industry, companySize, country, termsServiceAccepted);

            if (createResult.ReturnStatus == WSResult.Success)
            {
                // On success ExtraInformation is read without a null check. ClientId is never set
                // here, so it keeps its default value.
                CreateAccountResult apiResult = new CreateAccountResult(WSResult.Success)
                {
                    TemplateCount = createResult.ExtraInformation.templateCount,
                    AuthToken = createResult.ExtraInformation.AuthToken,
                    Errors = createResult.ExtraInformation.errors
                };
                return apiResult;
            }

            if (createResult.ReturnStatus == WSResult.UnavailableForLegalReasons)
            {
                // errors is assumed non-null here. An empty list gives an empty string for the
                // details.
                var firstError = createResult.ExtraInformation.errors.Count > 0 ? createResult.ExtraInformation.errors[0] : "";
                return new CreateAccountResult(WSResult.UnavailableForLegalReasons,
                    createResult.ExtraInformation.message, firstError);
            }

            // Despite its name, this holds the user-facing message, or null when the failure is
            // not a recognised email problem.
            var isEmailInvalid = EmailNotValidOrUnavailable(createResult.ExtraInformation);
            // A whitespace-only message counts as no message and falls through to the generic
            // failure below.
            if (!string.IsNullOrWhiteSpace(isEmailInvalid))
            {
                return new CreateAccountResult(WSResult.FailedOther, isEmailInvalid);
            }

            // Every status not handled above ends here, including failures from the web call
            // itself. Unlike the success and legal branches, ErrorDetails is read null-safely.
            return new CreateAccountResult(WSResult.FailedOther, JargonManager.SIGNUP_FAILED,
                $"createResult.ReturnStatus: {createResult.ReturnStatus} createResult.ReturnStatus: {createResult.ExtraInformation?.ErrorDetails}");
        }

        /// <summary>
        /// Maps a 400 reply to a sign-up email message. For example, code 400 with "email is
        /// invalid" gives SIGNUP_EMAILNOTVALID. A message containing both texts also gives the
        /// invalid message, because that test runs first.
        /// </summary>
        public string EmailNotValidOrUnavailable(WebService.CreateAccountApiResult gatewayMsg)
        {
            // Only a 400 response is checked, using case-sensitive substring tests. A null message
            // throws, and an unmatched message returns null.
            if (gatewayMsg?.code == 400)
            {
                if (gatewayMsg.message.Contains("invalid"))
                {
                    return JargonManager.SIGNUP_EMAILNOTVALID;
                }
                else if (gatewayMsg.message.Contains("in use"))
                {
                    return JargonManager.SIGNUP_EMAILALREADYEXISTS;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Only the status, message and details pass through the constructor. The sign-up fields are
    /// set afterwards by object initializers.
    /// </summary>
    public class CreateAccountResult : WebServiceResult
    {
        public CreateAccountResult(WSResult status, string errorMessage = null, string errorDetails = null) : base(status, errorMessage, errorDetails)
        {
        }

        public int TemplateCount { get; set; }
        public Guid ClientId { get; set; }
        public OAuthToken AuthToken { get; set; }
        public List<string> Errors { get; set; }

    }
}
