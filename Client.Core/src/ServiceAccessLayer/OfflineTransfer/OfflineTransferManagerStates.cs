/*
 * Lists the steps and outcomes of the enable, disable, connect, confirm, transfer and who-are-you
 * phases. OfflineTransferState maps each value to display text, and SendFormConfirmResponse
 * carries one as ReasonCode. None is value 0 and therefore the default.
 */
namespace Client.Core.ServiceAccessLayer.OfflineTransfer
{
    public enum OfflineTransferManagerStates
    {
        None,
        Canceled,
        EnableSuccess,
        EnableFail,
        DisableSuccess,
        DisableFail,
        ConnectBegin,
        ConnectSuccess,
        ConnectFail,
        ConfirmWait,
        ConfirmRefused,
        ConfirmTemplateDoesntExist,
        ConfirmFailed,
        ConfirmTimeout,
        ConfirmOK,
        TransferBegin,
        TransferFailed,
        TransferTimeout,
        TransferSuccess,
        WhoAreYouBegin,
        WhoAreYouFailure,
        WhoAreYouSuccess,
        WhoAreYouEmployeeFound,
        WhoAreYouEmployeeNotFound,
    }
}
