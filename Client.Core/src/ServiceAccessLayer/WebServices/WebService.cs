using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.Extensions;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.WebServices.Models;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer.WebServices
{
    /// <summary>
    /// Client of the mobile-app gateway (Uris.GatewayUrl). Every call but the configuration
    /// download and the account creation carries the signed-in user's bearer token. JSON replies
    /// come in a GatewayResponseMessage envelope; failures come back as a WSResult, not thrown,
    /// except where a caller maps exceptions itself (SaveEmployee, SendReplaceDeviceRequest).
    /// </summary>
    public class WebService
    {
        private HttpClientManager httpClientManager => Services.Get<HttpClientManager>();

        /// <summary>
        /// Result of the sign-up call, read as it is for both success and error answers.
        /// </summary>
        public class CreateAccountApiResult
        {
            public int code { get; set; }
            public string message { get; set; }
            public int templateCount { get; set; }
            public OAuthToken AuthToken { get; set; }
            public List<string> errors { get; set; } = new List<string>();
            public string ErrorDetails { get; set; }
        }

        #region Configuration and accounts

        /// <summary>
        /// Runs synchronously; ConfigurationManager calls it from its own task.
        /// </summary>
        public ConfigurationDownloadResult DownloadMobileAppConfiguration()
        {
            // Blocks on the async send. An HTTP success without a valid configuration still counts
            // as failure below.
            var result = Send<MobileAppConfiguration>(HttpMethod.Get, "configuration", authenticate: false).GetAwaiter().GetResult();
            if (result.ReturnStatus != WSResult.Success)
            {
                return new ConfigurationDownloadResult(result.ReturnStatus, null, "configuration download failed: " + result.ReturnStatus);
            }
            // An empty body reaches here as a null entity.
            if (result.ExtraInformation == null || !result.ExtraInformation.IsValid())
            {
                return new ConfigurationDownloadResult(WSResult.FailedOther, null, "configuration download returned an invalid configuration");
            }
            return new ConfigurationDownloadResult(WSResult.Success, result.ExtraInformation);
        }

        public async Task<ReturnValue<WSResult, CreateAccountApiResult>> CreateAccount(string firstName, string lastName, string company, string jobTitle,
            string email, string password, string promoCode, string signupEnvironment, string phone, string industry, string companySize,
            string country, bool termsServiceAccepted)
        {
            try
            {
                var request = CreateRequest(HttpMethod.Post, "accounts", new
                {
                    firstName, lastName, company, jobTitle, email, password, promoCode, signupEnvironment, phone, industry, companySize, country, termsServiceAccepted
                });
                // This bypasses Send, so the body is read whatever the status and is not unwrapped
                // from the envelope.
                var response = await httpClientManager.SendRequestExpectingStringContent(request);
                // Error answers carry the same shape, so the caller can read code and message.
                var apiResult = string.IsNullOrWhiteSpace(response.Content) ? null : JsonConvert.DeserializeObject<CreateAccountApiResult>(response.Content);
                if (apiResult == null)
                {
                    // With an empty body, code holds the HTTP status, for example 503.
                    apiResult = new CreateAccountApiResult { code = (int)response.StatusCode, ErrorDetails = HttpClientManager.GenerateHttpClientErrorDetails(response) };
                }
                // The status comes from HTTP alone, not from apiResult.code.
                return new ReturnValue<WSResult, CreateAccountApiResult>(GetWSResult(response), apiResult);
            }
            catch (Exception e)
            {
                Logger.LogExceptionIfConnected("WebService.CreateAccount failed", e);
                // The caller always gets a non-null result, with ErrorDetails filled in.
                return new ReturnValue<WSResult, CreateAccountApiResult>(GenerateWSResultFromHttpClientException(e),
                    new CreateAccountApiResult { ErrorDetails = JargonManager.ExceptionToString(e) });
            }
        }

        #endregion

        #region Sync

        /// <summary>
        /// First sync after sign-in. The credentials are not stored yet, so their token is used
        /// directly; the server registers this device for the user.
        /// </summary>
        public async Task<ReturnValue<WSResult, SyncObjectDef>> LoginSync(Credential credentials)
        {
            var deviceManager = Services.Get<DeviceManager>();
            var device = new DeviceDef
            {
                Name = deviceManager.GetName(),
                Model = deviceManager.GetModel(),
                Platform = deviceManager.Platform.ToString(),
                Version = deviceManager.GetVersion(),
                Type = (int)deviceManager.GetDeviceType(),
                SerialNumber = deviceManager.GetSerialNumber(),
                AuthToken = await deviceManager.GetDeviceToken()
            };
            // The credentials are passed in, so AddAuthorization uses them instead of the stored
            // ones.
            return await Send<SyncObjectDef>(HttpMethod.Post, "sync/login", device, credentials);
        }

        /// <summary>
        /// Changes since the device's last successful sync.
        /// </summary>
        public async Task<ReturnValue<WSResult, SyncObjectDef>> Sync(Guid deviceId)
        {
            return await Send<SyncObjectDef>(HttpMethod.Get, $"sync?deviceId={deviceId}");
        }

        public async Task MarkSyncSuccessful(Guid deviceId, long syncStartTime)
        {
            // The outcome is not returned; a failure is only logged inside Send.
            await Send<object>(HttpMethod.Post, "sync/success", new { DeviceId = deviceId, SyncStartTime = syncStartTime });
        }

        /// <summary>
        /// Ids of everything the user may still hold, so local leftovers can be cleaned up.
        /// </summary>
        public async Task<ReturnValue<WSResult, SyncObjectDef>> DataCompareSync()
        {
            return await Send<SyncObjectDef>(HttpMethod.Get, "sync/compare");
        }

        #endregion

        #region Templates and forms

        public async Task<ReturnValue<WSResult, List<OperationResult<TemplateDef>>>> GetTemplates(IEnumerable<DataAccessLayer.TemplateAndVersionIds> templates)
        {
            return await Send<List<OperationResult<TemplateDef>>>(HttpMethod.Post, "templates/batch", templates.ToList());
        }

        public async Task<ReturnValue<WSResult, List<OperationResult<FormDef>>>> GetForms(string[] formIds)
        {
            return await Send<List<OperationResult<FormDef>>>(HttpMethod.Post, "forms/batch", formIds);
        }

        public async Task<WSResult> SaveForm(FormDef form, DataAccessLayer.CopiedFormInfo copiedForm)
        {
            // Only the status is kept; any entity in the reply is dropped.
            return (await Send<object>(HttpMethod.Put, $"forms/{form.Id}", new { Form = form, CopiedForm = copiedForm })).ReturnStatus;
        }

        public async Task<bool> ExecuteFormAction(Guid formId, Guid actionId)
        {
            return (await Send<object>(HttpMethod.Post, $"forms/{formId}/actions/{actionId}")).ReturnStatus == WSResult.Success;
        }

        /// <summary>
        /// Takes a form shared with one of the user's groups over to the user.
        /// </summary>
        public async Task<WebServiceResult> AssignForm(string formId)
        {
            var result = await Send<object>(HttpMethod.Post, $"forms/{formId}/assign");
            return result.ReturnStatus == WSResult.Success
                ? WebServiceResult.SuccessResult
                : new WebServiceResult(result.ReturnStatus, JargonManager.FORM_DOWNLOADERROR, "AssignForm failed for form ID " + formId);
        }

        public async Task<ReturnValue<WSResult, List<DataAccessLayer.Form>>> SearchForms(string searchText, int top)
        {
            // Null search text is sent as empty. A success with an empty body gives an empty list.
            var result = await Send<List<FormDef>>(HttpMethod.Get, $"forms/search?text={Uri.EscapeDataString(searchText ?? "")}&top={top}");
            if (result.ReturnStatus != WSResult.Success)
            {
                return new ReturnValue<WSResult, List<DataAccessLayer.Form>>(result.ReturnStatus);
            }
            return new ReturnValue<WSResult, List<DataAccessLayer.Form>>(WSResult.Success,
                (result.ExtraInformation ?? new List<FormDef>()).Select(x => new DataAccessLayer.Form(x, true)).ToList());
        }

        public async Task<ReturnValue<WSResult, List<string>>> GetTags()
        {
            return await Send<List<string>>(HttpMethod.Get, "tags");
        }

        public async Task<ReturnValue<WSResult, string>> GetNextAutoNumber(string fieldId, int? autoNumberPadding = null)
        {
            // The padding is added only when given: 5 gives "?padding=5".
            return await Send<string>(HttpMethod.Post, $"autonumbers/{fieldId}/next" + (autoNumberPadding.HasValue ? $"?padding={autoNumberPadding}" : ""));
        }

        #endregion

        #region Users and devices

        /// <summary>
        /// Throws on failure; the caller keeps the local edit and maps the exception.
        /// </summary>
        public async Task SaveEmployee(EmployeeDef employee)
        {
            // CreateAuthenticatedRequest throws UnauthorizedAccessException when there is no
            // token, and nothing here catches it.
            var response = await httpClientManager.SendRequestExpectingStringContent(await CreateAuthenticatedRequest(HttpMethod.Put, $"employees/{employee.Id}", employee));
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Unregisters the given device so this one can take its place. Throws on failure.
        /// </summary>
        public async Task<DeviceRegistrationResult> SendReplaceDeviceRequest(Guid deviceId)
        {
            var result = await Send<DeviceRegistrationResult>(HttpMethod.Post, $"devices/{deviceId}/replace",
                new { SerialNumber = Services.Get<DeviceManager>().GetSerialNumber() });
            if (result.ReturnStatus != WSResult.Success)
            {
                // Any failure status becomes an exception here for the caller to map.
                throw new HttpRequestException("SendReplaceDeviceRequest failed: " + result.ReturnStatus);
            }
            return result.ExtraInformation;
        }

        #endregion

        #region Data sources

        public async Task<ReturnValue<WSResult, PagingResult<IEnumerable<DataSourceRow>>>> GetDataSourceRows(string dataSourceId, DateTime? lastSyncDate, int pageNumber, int pageSize)
        {
            // lastSync is sent as DateTime.Ticks, with no time zone conversion; leaving it out
            // asks for all rows.
            var query = $"datasources/{dataSourceId}/rows?page={pageNumber}&pageSize={pageSize}" + (lastSyncDate.HasValue ? $"&lastSync={lastSyncDate.Value.Ticks}" : "");
            return await Send<PagingResult<IEnumerable<DataSourceRow>>>(HttpMethod.Get, query);
        }

        public async Task<ReturnValue<WSResult, string>> GetDataSourceValue(string dataSourceName, string key)
        {
            return await Send<string>(HttpMethod.Get, $"datasources/value?name={Uri.EscapeDataString(dataSourceName ?? "")}&key={Uri.EscapeDataString(key ?? "")}");
        }

        public async Task<List<string>> GetDataSourceAutoCompleteOptions(string dataSourceId, string indexName, string searchTerm, string filter, string selectList, int? limit)
        {
            var result = await Send<List<string>>(HttpMethod.Post, $"datasources/{dataSourceId}/autocomplete",
                new { IndexName = indexName, SearchTerm = searchTerm, Filter = filter, SelectList = selectList, Limit = limit });
            if (result.ReturnStatus != WSResult.Success)
            {
                // Unlike most calls this one throws on failure. A success with an empty body
                // returns null.
                throw new DataSourceException($"GetDataSourceAutoCompleteOptions failed: {result.ReturnStatus}");
            }
            return result.ExtraInformation;
        }

        #endregion

        #region Files

        /// <summary>
        /// Blob URL prefix and signature for uploading files straight to storage.
        /// </summary>
        public async Task<ReturnValue<WSResult, FileUploadUrlDef>> GetFileUploadUrl(string fileId)
        {
            return await Send<FileUploadUrlDef>(HttpMethod.Get, $"files/{fileId}/uploadurl");
        }

        /// <summary>
        /// PUTs the bytes to a signed blob URL; no bearer token goes to storage.
        /// </summary>
        public async Task<ReturnValue<WSResult, string>> MakeFileUploadStreamRequest(string url, byte[] data, string contentType, int timeoutMilliseconds)
        {
            try
            {
                // The URL is absolute, not under the gateway. Null data sends an empty body.
                var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = new ByteArrayContent(data ?? new byte[0]) };
                request.Content.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
                // Blob storage requires x-ms-blob-type on a PUT that creates a blob; BlockBlob
                // makes it a block blob.
                request.Headers.Add("x-ms-blob-type", "BlockBlob");

                var sendTask = httpClientManager.SendRequestExpectingStringContent(request);
                // On timeout the send is not cancelled; it runs on and its result is ignored.
                if (await Task.WhenAny(sendTask, Task.Delay(timeoutMilliseconds)) != sendTask)
                {
                    return new ReturnValue<WSResult, string>(WSResult.Timeout);
                }
                var response = await sendTask;
                // The response text is returned even when the status is a failure.
                return new ReturnValue<WSResult, string>(GetWSResult(response), response.Content);
            }
            catch (Exception e)
            {
                Logger.LogExceptionIfConnected("WebService.MakeFileUploadStreamRequest failed", e);
                return new ReturnValue<WSResult, string>(GenerateWSResultFromHttpClientException(e));
            }
        }

        /// <summary>
        /// Saves the file records (not their bytes) of files already uploaded to storage.
        /// An empty list on failure, so no file counts as saved.
        /// </summary>
        public async Task<List<OperationResult<Guid>>> SaveFiles(IEnumerable<FileDef> files)
        {
            var result = await Send<List<OperationResult<Guid>>>(HttpMethod.Post, "files", files.ToList());
            // A failed call gives an empty list.
            return result.ExtraInformation ?? new List<OperationResult<Guid>>();
        }

        /// <summary>
        /// Each returned FileDef carries its download URL as UTF-8 text in Data.
        /// </summary>
        public async Task<ReturnValue<WSResult, FileDef[]>> GetFileDetailsByIds(List<string> fileIds)
        {
            return await Send<FileDef[]>(HttpMethod.Post, "files/details", fileIds);
        }

        /// <summary>
        /// Bytes of an attachment, or null when it can't be had.
        /// </summary>
        public async Task<byte[]> GetFileByAttachmentId(string attachmentId)
        {
            // This sits outside any try, so a missing token or a transport failure reaches the
            // caller as an exception.
            var request = await CreateAuthenticatedRequest(HttpMethod.Get, $"files/attachments/{attachmentId}");
            using (var response = await httpClientManager.SendRequestExpectingStreamContent(request))
            {
                // A failure status gives null, the same as missing content.
                return response.IsSuccessStatusCode ? response.Content?.ToArray() : null;
            }
        }

        /// <summary>
        /// Downloads an absolute URL (a signed blob URL, a branding image); the bearer token is
        /// only added when asked for.
        /// </summary>
        public async Task<ReturnValue<WSResult, byte[]>> DownloadFile(string url, string contentType, bool authenticate)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrWhiteSpace(contentType))
                {
                    // This request is not built by CreateRequest, so the only Accept value is the
                    // given type.
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(contentType));
                }
                // With authenticate false no bearer header is added, so signed URLs and public
                // images get no token.
                if (authenticate && !await AddAuthorization(request, null))
                {
                    return new ReturnValue<WSResult, byte[]>(WSResult.Unauthorized);
                }
                using (var response = await httpClientManager.SendRequestExpectingStreamContent(request))
                {
                    var status = GetWSResult(response);
                    return new ReturnValue<WSResult, byte[]>(status, status == WSResult.Success ? response.Content?.ToArray() : null);
                }
            }
            catch (Exception e)
            {
                Logger.LogExceptionIfConnected("WebService.DownloadFile failed", e);
                return new ReturnValue<WSResult, byte[]>(GenerateWSResultFromHttpClientException(e));
            }
        }

        /// <summary>
        /// The gateway fetches the image at url and stamps the text on it when one is given.
        /// </summary>
        public async Task<ReturnValue<WSResult, byte[]>> GetImageWithDateStamp(string url, int width, int height, string dateStamp, string fontName, string color, int? fontSize)
        {
            try
            {
                // This is inside the try, so a missing token becomes Unauthorized through the
                // exception mapping.
                var request = await CreateAuthenticatedRequest(HttpMethod.Post, "images/datestamp",
                    new { Url = url, Width = width, Height = height, DateStamp = dateStamp, FontName = fontName, Color = color, FontSize = fontSize });
                using (var response = await httpClientManager.SendRequestExpectingStreamContent(request))
                {
                    var status = GetWSResult(response);
                    return new ReturnValue<WSResult, byte[]>(status, status == WSResult.Success ? response.Content?.ToArray() : null);
                }
            }
            catch (Exception e)
            {
                Logger.LogExceptionIfConnected("WebService.GetImageWithDateStamp failed", e);
                return new ReturnValue<WSResult, byte[]>(GenerateWSResultFromHttpClientException(e));
            }
        }

        #endregion

        #region Plumbing

        public static WSResult GenerateWSResultFromHttpClientException(Exception e)
        {
            // Only one level of wrapping is removed.
            if (e is AggregateException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            if (e is WebException)
            {
                return WSResult.NoConnection;
            }
            // TaskCanceledException derives from OperationCanceledException, so it must be tested
            // first. HttpClient timeouts surface as TaskCanceledException.
            if (e is TaskCanceledException || e is TimeoutException)
            {
                return WSResult.Timeout;
            }
            if (e is OperationCanceledException)
            {
                return WSResult.Cancelled;
            }
            if (e is UnauthorizedAccessException)
            {
                return WSResult.Unauthorized;
            }
            return WSResult.FailedOther;
        }

        public static WSResult GetWSResult(HttpResponse response)
        {
            // A cancelled request counts as Cancelled whatever status it carries.
            if (response.WasCancelled)
            {
                return WSResult.Cancelled;
            }
            if (response.IsSuccessStatusCode)
            {
                return WSResult.Success;
            }
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized: return WSResult.Unauthorized;
                case HttpStatusCode.Forbidden: return WSResult.Forbidden;
                case HttpStatusCode.NotFound: return WSResult.NotFound;
                case HttpStatusCode.RequestTimeout: return WSResult.Timeout;
                // The gateway's 409 is read as the device being in use.
                case HttpStatusCode.Conflict: return WSResult.DeviceInUse;
                case HttpStatusCode.UnavailableForLegalReasons: return WSResult.UnavailableForLegalReasons;
                // Every other failure status, 5xx included, becomes FailedOther.
                default: return WSResult.FailedOther;
            }
        }

        private async Task<ReturnValue<WSResult, T>> Send<T>(HttpMethod method, string pathAndQuery, object body = null, Credential credentials = null, bool authenticate = true)
        {
            try
            {
                var request = CreateRequest(method, pathAndQuery, body);
                // Without a token the request is never sent.
                if (authenticate && !await AddAuthorization(request, credentials))
                {
                    return new ReturnValue<WSResult, T>(WSResult.Unauthorized);
                }

                var response = await httpClientManager.SendRequestExpectingStringContent(request);
                var status = GetWSResult(response);
                if (status != WSResult.Success)
                {
                    Logger.Log(LogLevel.Warning, $"WebService {method} {pathAndQuery}: " + HttpClientManager.GenerateHttpClientErrorDetails(response));
                    return new ReturnValue<WSResult, T>(status);
                }

                // An empty body counts as success with default(T), for example null or 0. An
                // envelope with Success false is a failure even after HTTP success.
                var message = string.IsNullOrWhiteSpace(response.Content) ? null : JsonConvert.DeserializeObject<GatewayResponseMessage<T>>(response.Content);
                if (message != null && !message.Success)
                {
                    Logger.Log(LogLevel.Warning, $"WebService {method} {pathAndQuery}: {message.Status} {message.Message}");
                    return new ReturnValue<WSResult, T>(WSResult.FailedOther);
                }
                return new ReturnValue<WSResult, T>(WSResult.Success, message != null ? message.Entity : default(T));
            }
            catch (Exception e)
            {
                Logger.LogExceptionIfConnected($"WebService {method} {pathAndQuery} failed", e);
                return new ReturnValue<WSResult, T>(GenerateWSResultFromHttpClientException(e));
            }
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string pathAndQuery, object body = null)
        {
            // pathAndQuery may carry a query string, which the builder appends along with the
            // path.
            var uri = new UriBuilder(Services.Get<Uris>().GatewayUrl).AppendPathAndQuery(pathAndQuery).Uri;
            var request = new HttpRequestMessage(method, uri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (body != null)
            {
                // The body is serialised with Json.NET defaults. A null body sends no content at
                // all.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return request;
        }

        private async Task<HttpRequestMessage> CreateAuthenticatedRequest(HttpMethod method, string pathAndQuery, object body = null)
        {
            var request = CreateRequest(method, pathAndQuery, body);
            if (!await AddAuthorization(request, null))
            {
                throw new UnauthorizedAccessException("No valid credentials for " + pathAndQuery);
            }
            return request;
        }

        /// <summary>
        /// Uses the given credentials, else the stored ones (refreshed when about to expire).
        /// False when there is no access token to send.
        /// </summary>
        private async Task<bool> AddAuthorization(HttpRequestMessage request, Credential credentials)
        {
            // Credentials passed in are used as they are, with no expiry check or refresh.
            credentials = credentials ?? await Services.Get<CredentialStore>().RequestValidAuthCredentials();
            var accessToken = credentials?.AuthToken?.AccessToken;
            // A token that is empty or only whitespace counts as no token.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return false;
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return true;
        }

        #endregion
    }
}
