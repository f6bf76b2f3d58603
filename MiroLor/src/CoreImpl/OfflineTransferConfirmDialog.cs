/*
 * Asks the user whether to accept an incoming form transfer and hands the yes/no answer back
 * through a static TaskCompletionSource. NewInstance cancels any pending answer, creates a fresh
 * source, stores the formatted texts in the fragment arguments and ties the source to a
 * cancellation token. OnCreateDialog builds the dialog from those arguments and completes the
 * source from its buttons.
 */
using Android.App;
using Android.OS;
using System.Threading.Tasks;

namespace MiroLor.CoreImpl
{
    public class OfflineTransferConfirmDialog : DialogFragment
    {
        /// <summary>
        /// Shared by every instance, so only the most recently created dialog's answer is
        /// reachable; callers read its Task right after NewInstance.
        /// </summary>
        public static TaskCompletionSource<bool> OkOrCancel { get; set; }

        public static OfflineTransferConfirmDialog NewInstance(string formName, string senderName, System.Threading.CancellationToken cancelToken)
        {
            if (OkOrCancel != null)
            {
                // An earlier unanswered prompt is cancelled so its awaiter does not wait forever.
                OkOrCancel.TrySetCanceled();
            }

            OkOrCancel = new TaskCompletionSource<bool>();
            OfflineTransferConfirmDialog frag = new OfflineTransferConfirmDialog();
            Bundle args = new Bundle();
            args.PutString("title", string.Format(Client.Core.BusinessLayer.JargonManager.TRANSFER_CONFIRMINCOMING, formName, senderName));
            args.PutString("ok", Client.Core.BusinessLayer.JargonManager.BUTTON_YES);
            args.PutString("cancel", Client.Core.BusinessLayer.JargonManager.BUTTON_NO);
            frag.Arguments = args;

            // A weak reference keeps the token registration from holding the fragment alive. If
            // the fragment is already collected, cancelling only ends the pending answer.
            var wffrag = new System.WeakReference<OfflineTransferConfirmDialog>(frag);
            // Local copy, so the token callback cancels this prompt's source even after OkOrCancel
            // has been replaced by a later one.
            var tcs = OkOrCancel;

            cancelToken.Register(() => {
                tcs.TrySetCanceled();
                OfflineTransferConfirmDialog ofrag = null;
                if (wffrag != null && wffrag.TryGetTarget(out ofrag))
                {
                    ofrag.Dismiss();
                }
            });
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Both buttons use TrySetResult, so a click after cancellation leaves the cancelled
            // state in place.
            return new AlertDialog.Builder(Activity)
                .SetTitle(Arguments.GetString("title"))
                .SetPositiveButton(Arguments.GetString("ok"), (s, e) => { OkOrCancel.TrySetResult(true); })
                .SetNegativeButton(Arguments.GetString("cancel"), (s, e) => { OkOrCancel.TrySetResult(false); })
                .Create();
        }
    }
}
