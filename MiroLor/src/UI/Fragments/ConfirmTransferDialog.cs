/*
 * Asks the user to confirm sending a form to a chosen peer. The peer is stored as separate string
 * and int entries in Arguments and is rebuilt from the same keys when OK is pressed. That click
 * opens ConfirmTransferProgressDialog, which performs the transfer; Cancel only closes this
 * dialog.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Client.Core.ViewModels;
using Client.Core.BusinessLayer;
using Android.Content;
using Client.Core.Helpers;
using Android.Widget;

namespace MiroLor.UI.Fragments
{
    public class ConfirmTransferDialog : DialogFragment
    {
        /// <summary>
        /// target must not be null. Its Id, Name, FirstName, LastName, Host and Port are copied
        /// under keys that OnCreateDialog reads back.
        /// </summary>
        public static ConfirmTransferDialog NewInstance(Peer target, string formId)
        {
            var confirmDialog = new ConfirmTransferDialog();
            var bundle = new Bundle();
            bundle.PutString("title", JargonManager.TRANSFER_CONFIRMTITLE);
            bundle.PutString("ok", JargonManager.BUTTON_OK);
            bundle.PutString("cancel", JargonManager.BUTTON_CANCEL);
            bundle.PutString("formId", formId);
            bundle.PutString("targetId", target.Id);
            bundle.PutString("targetName", target.Name);
            bundle.PutString("targetFirstName", target.FirstName);
            bundle.PutString("targetLastName", target.LastName);
            bundle.PutString("targetHost", target.Host);
            bundle.PutInt("targetPort", target.Port);
            confirmDialog.Arguments = bundle;
            confirmDialog.RetainInstance = true;
            return confirmDialog;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.confirmTransfer, null);
            // The confirmation text is the TRANSFER_CONFIRM format filled in with the peer's Name.
            view.FindViewById<TextView>(Resource.Id.description).Text = string.Format(JargonManager.TRANSFER_CONFIRM, Arguments.GetString("targetName"));

            return new AlertDialog.Builder(Activity)
                .SetView(view)
                .SetTitle(Arguments.GetString("title"))
                .SetPositiveButton(Arguments.GetString("ok"), delegate
                {
                    // Rebuilds the peer from Arguments, so the key names here must match those
                    // written in NewInstance.
                    var target = new Peer
                    {
                        Id = Arguments.GetString("targetId"),
                        Name = Arguments.GetString("targetName"),
                        FirstName = Arguments.GetString("targetFirstName"),
                        LastName = Arguments.GetString("targetLastName"),
                        Host = Arguments.GetString("targetHost"),
                        Port = Arguments.GetInt("targetPort"),
                    };

                    ConfirmTransferProgressDialog.NewInstance(target, Arguments.GetString("formId")).Show(Activity.FragmentManager, "confirmTranferProgressDialog");
                })
                .SetNegativeButton(Arguments.GetString("cancel"), delegate { })
                .Create();
        }

        public override void OnDestroyView()
        {
            // Keeps the retained fragment from being dismissed when its dialog is torn down during
            // a configuration change.
            if (Dialog != null && RetainInstance)
                Dialog.SetDismissMessage(null);
            base.OnDestroyView();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }
    }
}
