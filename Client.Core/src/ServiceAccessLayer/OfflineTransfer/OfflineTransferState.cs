/*
 * Wraps one OfflineTransferManagerStates value in an object that cannot change, and turns it into
 * display text. The constructor fixes the state. State returns that state unchanged, while
 * Description calls GetProgressDescription on every read, and that method looks up the matching
 * JargonManager string. There is no setter, so reporting a new state means creating a new
 * instance. An unmapped value is only detected when Description is read, not when the object is
 * constructed.
 */
using System;
using Client.Core.BusinessLayer;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer
{
    public class OfflineTransferState
    {
        /// <summary>
        /// Written only by the constructor; no other member assigns it.
        /// </summary>
        private OfflineTransferManagerStates _state;

        /// <summary>
        /// Accepts any enum value, including integers cast to the enum that match no named member.
        /// Such a value is stored without complaint and fails later, when Description is read.
        /// </summary>
        public OfflineTransferState(OfflineTransferManagerStates state)
        {
            _state = state;
        }

        public OfflineTransferManagerStates State
        {
            get
            {
                return _state;
            }
        }

        /// <summary>
        /// Nothing is cached here: every read runs the switch again, and any read can throw
        /// ArgumentOutOfRangeException for a state that has no mapping.
        /// </summary>
        public string Description
        {
            get
            {
                return GetProgressDescription(_state);
            }
        }

        /// <summary>
        /// Maps each of the 24 named states to the JargonManager field with the matching upper-case
        /// name. For example, ConfirmTimeout returns JargonManager.TRANSFER_STATE_CONFIRMTIMEOUT.
        /// Canceled maps to TRANSFER_STATE_CANCELLED, which has a double L.
        /// </summary>
        private string GetProgressDescription(OfflineTransferManagerStates state)
        {
            switch (state)
            {
                case OfflineTransferManagerStates.None:
                    return JargonManager.TRANSFER_STATE_NONE;

                case OfflineTransferManagerStates.Canceled:
                    return JargonManager.TRANSFER_STATE_CANCELLED;

                case OfflineTransferManagerStates.EnableSuccess:
                    return JargonManager.TRANSFER_STATE_ENABLESUCCESS;

                case OfflineTransferManagerStates.EnableFail:
                    return JargonManager.TRANSFER_STATE_ENABLEFAIL;

                case OfflineTransferManagerStates.DisableSuccess:
                    return JargonManager.TRANSFER_STATE_DISABLESUCCESS;

                case OfflineTransferManagerStates.DisableFail:
                    return JargonManager.TRANSFER_STATE_DISABLEFAIL;

                case OfflineTransferManagerStates.ConnectBegin:
                    return JargonManager.TRANSFER_STATE_CONNECTBEGIN;

                case OfflineTransferManagerStates.ConnectSuccess:
                    return JargonManager.TRANSFER_STATE_CONNECTSUCCESS;

                case OfflineTransferManagerStates.ConnectFail:
                    return JargonManager.TRANSFER_STATE_CONNECTFAIL;

                case OfflineTransferManagerStates.ConfirmWait:
                    return JargonManager.TRANSFER_STATE_CONFIRMWAIT;

                case OfflineTransferManagerStates.ConfirmRefused:
                    return JargonManager.TRANSFER_STATE_CONFIRMREFUSED;

                case OfflineTransferManagerStates.ConfirmTemplateDoesntExist:
                    return JargonManager.TRANSFER_STATE_CONFIRMTEMPLATEDOESNTEXIST;

                case OfflineTransferManagerStates.ConfirmFailed:
                    return JargonManager.TRANSFER_STATE_CONFIRMFAILED;

                case OfflineTransferManagerStates.ConfirmTimeout:
                    return JargonManager.TRANSFER_STATE_CONFIRMTIMEOUT;

                case OfflineTransferManagerStates.ConfirmOK:
                    return JargonManager.TRANSFER_STATE_CONFIRMOK;

                case OfflineTransferManagerStates.TransferBegin:
                    return JargonManager.TRANSFER_STATE_TRANSFERBEGIN;

                case OfflineTransferManagerStates.TransferFailed:
                    return JargonManager.TRANSFER_STATE_TRANSFERFAILED;

                case OfflineTransferManagerStates.TransferTimeout:
                    return JargonManager.TRANSFER_STATE_TRANSFERTIMEOUT;

                case OfflineTransferManagerStates.TransferSuccess:
                    return JargonManager.TRANSFER_STATE_TRANSFERSUCCESS;

                // The WhoAreYou cases come in a different order from the enum declaration. A
                // switch matches by value, so this order has no effect on the result.
                case OfflineTransferManagerStates.WhoAreYouBegin:
                    return JargonManager.TRANSFER_STATE_WHOAREYOUBEGIN;

                case OfflineTransferManagerStates.WhoAreYouEmployeeFound:
                    return JargonManager.TRANSFER_STATE_WHOAREYOUEMPLOYEEFOUND;

                case OfflineTransferManagerStates.WhoAreYouEmployeeNotFound:
                    return JargonManager.TRANSFER_STATE_WHOAREYOUEMPLOYEENOTFOUND;

                case OfflineTransferManagerStates.WhoAreYouFailure:
                    return JargonManager.TRANSFER_STATE_WHOAREYOUFAILURE;

                case OfflineTransferManagerStates.WhoAreYouSuccess:
                    return JargonManager.TRANSFER_STATE_WHOAREYOUSUCCESS;

                // Reached by integers cast to the enum that match no named member, and by any
                // member added to the enum without a case here. A new state therefore needs both a
                // new case and a new JargonManager entry, or else reading Description throws.
                default:
                    throw new ArgumentOutOfRangeException("No Jargon found for OfflineTransferManagerState: " + state.ToString());
            }
        }
    }
}
