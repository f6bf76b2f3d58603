/*
 * Declares WSResult, seventeen web-service outcome codes with Success as the zero default, and
 * WebServiceSourceType, naming three sources: Sync, Gateway and APIM.
 */
namespace Client.Core.ServiceAccessLayer.WebServices;

public enum WSResult
{
    Success,
    SuccessWithUpdateRequired,
    Unauthorized,
    DeviceInUse,
    SyncFailed,
    NoConnection,
    FailedOther,
    FailedWritingLocal,
    Error,
    SharedFormNotAvailable,
    Timeout,
    SSOUsernameMismatch,
    Cancelled,
    UnavailableForLegalReasons,
    Forbidden,
    NoWifi,
    NotFound,
}

public enum WebServiceSourceType
{
	Sync,
	Gateway,
	APIM
}
