/*
 * Shows a dialog where the user types a peer's IP address and asks the offline transfer manager to
 * add that peer. In OnStart the buttons are wired to a TaskHelper, which runs the lookup
 * asynchronously and keeps its cancellation source so the negative button can cancel it. The
 * helper also receives progress, which it posts to the UI thread as the dialog title. The fragment
 * is retained across configuration changes, so the helper and the typed text kept in fields
 * survive while the AlertDialog itself is rebuilt; wiredDialog records which dialog instance
 * already has handlers.
 */
using Android.App;
using Android.Content;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.OfflineTransfer;
using Client.Core.ViewModels;
using System;
using System.Reactive.Linq;
using System.Threading;

namespace MiroLor.UI.Fragments
{
	public class AddUserByIPDialog : DialogFragment
	{
		public static AddUserByIPDialog NewInstance()
		{
			var addDialog = new AddUserByIPDialog ();
			Bundle bundle = new Bundle ();
			bundle.PutString ("title", JargonManager.TRANSFER_ADDUSERBYIP);
			bundle.PutString ("ok", JargonManager.BUTTON_OK );
			bundle.PutString ("cancel", JargonManager.BUTTON_CANCEL);
			addDialog.Arguments = bundle;
			// Retaining the instance keeps taskHelper, iptext and any running add alive when the
			// activity is recreated.
			addDialog.RetainInstance = true;
			return addDialog;
		}

        string iptext;
        TaskHelper taskHelper;
        Dialog wiredDialog;

		public override Dialog OnCreateDialog (Bundle savedInstanceState)
		{
		    // Created once per fragment instance. The weak reference lets the helper outlive the
		    // fragment without keeping it from being collected.
		    if (taskHelper == null) {
		        taskHelper = new TaskHelper (new WeakReference<AddUserByIPDialog> (this));
		    }

		    var view = Activity.LayoutInflater.Inflate (Resource.Layout.addPeerByIP, null);
			var et = view.FindViewById<EditText> (Resource.Id.ip);
		    et.Hint = JargonManager.TRANSFER_ENTERPEERIP;
            et.Text = iptext ?? "";
            // Puts the cursor after any restored text.
            view.FindViewById<EditText>(Resource.Id.ip).SetSelection (et.Text.Length);
			// The empty delegates only make the builder create both buttons. The real handlers are
			// attached in OnStart, so a click does not dismiss the dialog automatically.
			return new AlertDialog.Builder (Activity)
				.SetView(view)
				.SetTitle (Arguments.GetString ("title"))
				.SetPositiveButton (Arguments.GetString ("ok"), delegate {})
				.SetNegativeButton (Arguments.GetString ("cancel"), delegate {})
				.Create ();
		}

		public  override void OnStart ()
		{
			base.OnStart ();
			// OnStart can run again for the same dialog, for example after returning from the
			// background. Skipping a dialog that is already wired keeps one click from starting
			// the add twice.
			if (Dialog == null || Dialog == wiredDialog)
				return;
			wiredDialog = Dialog;
			((AlertDialog)Dialog).GetButton ((int)DialogButtonType.Positive).Click += (s, e) => {
			    try {
			        var stringText = Dialog.FindViewById<EditText> (Resource.Id.ip).Text;
			        // The dialog stays open here; TaskHelper dismisses it only when a peer comes
			        // back.
			        taskHelper.DoAdd (stringText);
			    }
			    catch (Exception exc) {
			        Logger.LogException (exc);
			    }
            };

			((AlertDialog)Dialog).GetButton ((int)DialogButtonType.Negative).Click += (s, e) => {
                try 
			    {
			        taskHelper.DoCancel ();
			        Dialog.Dismiss ();
			    }
			    catch(Exception exc)
			    {
			        Logger.LogException (exc);
			    }            
            };
		}

		public override void OnDestroyView ()
		{
			// For a retained fragment, clearing the dismiss message stops the old dialog's
			// teardown during a configuration change from dismissing the fragment itself.
			if (Dialog != null && RetainInstance)
				Dialog.SetDismissMessage (null);
			// Lets OnStart wire the next dialog that is created.
			wiredDialog = null;
			base.OnDestroyView ();
		}

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The text goes into a field rather than into outState, which works because the
            // instance is retained.
            if (Dialog != null && Dialog.FindViewById<EditText>(Resource.Id.ip) != null) {
                iptext = Dialog.FindViewById<EditText>(Resource.Id.ip).Text;
            }
        }

	    private class TaskHelper : IProgress<OfflineTransferState> {

            private CancellationTokenSource cancelTokenSource;

            WeakReference<AddUserByIPDialog> dialog;
	        public TaskHelper (WeakReference<AddUserByIPDialog> dialog)
	        {
	            this.dialog = dialog;
	        }

            public async void DoAdd (string address)
            {
                try 
			    {
                    Peer p=null;
                    using (var cts = new CancellationTokenSource ()) {
                        // Published so DoCancel can reach the running operation; it is cleared
                        // once the await completes.
                        cancelTokenSource = cts;
                        var dlgMan = GFApp.ServiceManager;
                        var isp = Client.Core.Helpers.Services.Get<OfflineTransferManagerBase> ();
                        p = await isp.AddPeerByIP (address, this, cts.Token);
                        cancelTokenSource = null;
                    }
                    // A null peer leaves the dialog open, so the user can correct the address or
                    // cancel.
                    if (p != null) {
                        AddUserByIPDialog ab;
                        if (dialog.TryGetTarget (out ab))
                        {
                            ab.Dialog.Dismiss ();
                        }
                    }
            	}
            	catch(Exception exc)
            	{
				    Logger.LogException (exc);
			    }
            }

            public void DoCancel ()
	        {
	            try {
                    // Only an add that is still in flight has a source to cancel.
                    if (cancelTokenSource != null) {
                        cancelTokenSource.Cancel ();
                    }
	            }
	            catch (Exception exc) {
	                Logger.LogException (exc);
	            }            
	        }

            public void Report (OfflineTransferState value)
            {
                // Progress can arrive off the UI thread, so the title update is posted to the UI
                // handler. It is skipped if the fragment has already been collected.
                GFApp.Current.UIHandler.Post (() => {
                    try
                    {
                        AddUserByIPDialog ab;
                        if (dialog.TryGetTarget (out ab)) {
                            ab.Dialog.SetTitle(value.Description);
                        }
                    }
                    catch(Exception exc)
                    {
                        Logger.LogException(exc);
                    }
                });
            }
	    }
	    
	}
}
