/*
 * Gathers two sets of string constants: claim type names, which are passed as claimName to the
 * TryGet…Claim extensions, and custom HTTP header names. Several concepts, such as system user,
 * group ids, independent user id and special access, appear in both sets with a different spelling
 * in each. Of the headers, only Routing is read by code shown here: GetRoutingConfiguration parses
 * its value as JSON.
 */
namespace DrabeRia.Common.Utilities
{
    /// <summary>
    /// These values are matched exactly by the IEnumerable&lt;Claim&gt; readers but without regard
    /// to case by the FindFirst-based ones. Changing only the case of a value therefore affects
    /// some callers and not others.
    /// </summary>
    public static class DrabeRiaClaims
    {
        public const string SystemUser = "draberia_system_user";
        public const string DrabeRiaClientId = "draberia_client_id";
        public const string GroupIds = "group_ids";
        public const string FullName = "fullname";
        public const string BinaryPermissions = "bp";
        public const string Sso = "useSSO";
        public const string SpecialAccess = "specialAccess";
        public const string ApiEnabled = "api_enabled";
        public const string ScimEnabled = "scim_enabled";
        public const string DataSources = "datasources";
        public const string Forms = "formz";
        public const string Templates = "templates";
        public const string WebHooks = "webhooks";
        public const string Users = "users";
        public const string Groups = "groups";
        public const string Files = "files";
        public const string ScimUsers = "scimusers";
        public const string ScimGroups = "scimgroups";
        public const string ApiLimitDay = "apilday";
        public const string ApiLimitHour = "apilhour";
        public const string ApiLimitMinute = "apilmin";
        public const string IndependentUserId = "iuid";
    }

    public static class HttpHeader
    {
        public const string ClientId = "X-Client-Id";
        public const string UserId = "X-User-Id";
        public const string GroupIds = "X-Group-Ids";
        public const string RequestId = "X-Request-Id";
        public const string UserPermissions = "X-Permissions";
        public const string PolicyId = "X-Policy-Id";
        public const string Source = "X-Source";
        public const string SystemUser = "X-SystemUser";
        public const string DeviceId = "X-Device-Id";
        public const string Routing = "X-Routing";
        public const string IndependentUserId = "X-Independent-User-Id";
        public const string SpecialAccess = "X-Special-Access";
    }
}
