/*
 * Shows a portrait-locked screen with a single line of text from JargonManager and ignores the
 * back button.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using MiroLor.Common;

namespace MiroLor.UI.Activities
{
    [Activity(Theme = "@style/DrabeRiaMaterialWithGradient", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan,ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class LoginSyncActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LoginSyncLayout);

            // lock the activity in portrait since scaling isnt fixed known
            RequestedOrientation = ScreenOrientation.Portrait;
        
            FindViewById<TextView>(Resource.Id.loginssosynctext).Text = JargonManager.LOGIN_SSOSYNCTEXT;
        }

        /// <summary>
        /// Overriding without calling the base implementation makes back presses do nothing, so the
        /// activity stays open until other code finishes or replaces it.
        /// </summary>
        public override void OnBackPressed()
        {
        }
    }
}
