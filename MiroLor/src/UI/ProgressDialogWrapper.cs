/*
 * Shows and hides a single blocking progress spinner. ShowProgress creates the dialog only while
 * none exists, so repeated calls keep the first dialog. HideProgress dismisses it and clears the
 * field, so the next ShowProgress builds a new one.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI
{
    class ProgressDialogWrapper
    {
        ProgressDialog progressDialog;

        public void ShowProgress(Context context, string message = null)
        {
            if (this.progressDialog == null)
            {
                this.progressDialog = new ProgressDialog(context);
                this.progressDialog.SetCanceledOnTouchOutside(false);
                // Neither the back button nor a tap outside closes it; HideProgress does.
                this.progressDialog.SetCancelable(false);

                if (this.progressDialog != null)
                    this.progressDialog.SetMessage(message);

                this.progressDialog.Show();

                //keep the ProgresBar spin even if still, otherwise it looks like the app is dying
                this.progressDialog.SetContentView(new ProgressBar(context));
                // A transparent window background leaves only the spinner visible over the screen.
                this.progressDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            }
        }

        public void HideProgress()
        {
            try
            {
                // The field is cleared only after a showing dialog is dismissed.
                if (this.progressDialog != null && this.progressDialog.IsShowing)
                {
                    this.progressDialog.Dismiss();
                    this.progressDialog = null;
                }
            }
            catch (System.Exception ex)
            {
                // Errors from Dismiss are only logged, with an empty string in place of a null
                // message.
                Log.Debug("PDW", ex.Message ?? "");
            }
        }
    }
}
