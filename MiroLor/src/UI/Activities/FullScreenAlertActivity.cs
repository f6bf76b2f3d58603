/*
 * Shows a full-screen alert whose title, message, buttons, password box and device list are all
 * set from a FullScreenAlertParameters object. SetupView inflates the layout and looks up the
 * widgets, and ApplyParameters fills them, so it depends on SetupView having run first. Button
 * clicks pass the matching parameter action to a worker thread, and Password can be read from any
 * thread for such actions. Pressing back exits the whole application instead of closing the alert.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Adapters;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace MiroLor.UI.Activities
{
    /// <summary>
    /// Because these configuration changes are declared, rotation doesn't recreate the activity, so
    /// the applied parameters and any typed password stay on screen.
    /// </summary>
    [Activity(Label = "Full Screen Alert", Theme = "@style/DrabeRiaMaterialWithGradient", ConfigurationChanges = ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
    public class FullScreenAlertActivity : ActivityWithParameters<FullScreenAlertParameters>
    {
        public const string BUNDLE_ACTIVITY_INDEX = "bundle_activity_index";

        /// <summary>
        /// Kept so the click handlers can reach the button actions; it stays null until
        /// ApplyParameters receives a non-null object.
        /// </summary>
        private FullScreenAlertParameters parameters;

        private TextView title, message;

        private EditText password;

        public string Password
        {
            // The text is read on the UI thread; a caller on another thread waits until the read
            // has finished before the value is returned.
            get
            {
                // On the main looper the text is read directly, because waiting there for a posted
                // read would block the very thread that has to run it.
                if (Looper.MyLooper() == Looper.MainLooper)
                {
                    return password.Text;
                }
                string passwordValue = "";
                var readDone = new System.Threading.ManualResetEventSlim(false);
                Threads.RunOnUIThread(() =>
                {
                    try
                    {
                        passwordValue = password.Text;
                    }
                    finally
                    {
                        // Set in finally so the waiting caller is released even if reading the
                        // text throws.
                        readDone.Set();
                    }
                });
                // Blocks the calling thread, with no timeout, until the UI thread has run the
                // read.
                readDone.Wait();
                return passwordValue;
            }
        }

        private Button primaryButton, secondaryButton;

        private RecyclerView devicesListView;

        protected override void SetupView()
        {
            view = LayoutInflater.Inflate(Resource.Layout.FullScreenAlertActivity, null);

            SetContentView(view);

            title = view.FindViewById<TextView>(Resource.Id.textViewFullScreenAlertTitle);
            message = view.FindViewById<TextView>(Resource.Id.textViewFullScreenAlertMessage);
            password = view.FindViewById<EditText>(Resource.Id.editTextFullScreenAlertPassword);
            password.Hint = JargonManager.LOGIN_PASSWORD;
            primaryButton = view.FindViewById<Button>(Resource.Id.buttonFullScreenAlertPrimaryButton);
            secondaryButton = view.FindViewById<Button>(Resource.Id.buttonFullScreenAlertSecondaryButton);
            devicesListView = view.FindViewById<RecyclerView>(Resource.Id.rvFullScreenAlertDevices);
            devicesListView.SetLayoutManager(new LinearLayoutManager(this));
            devicesListView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
        }

        /// <summary>
        /// Null parameters are logged and leave the screen as SetupView left it. Exceptions while
        /// filling the widgets are shown through the Alert singleton and are not rethrown.
        /// </summary>
        public override void ApplyParameters(FullScreenAlertParameters parameters)
        {
            if (parameters == null)
            {
                Logger.Log(LogLevel.Error, "Missing FullScreenAlertParameters");
                return;
            }
            this.parameters = parameters;
            try
            {
                title.Text = parameters.title;
                message.Text = parameters.message;

                if (parameters.alertType == FullScreenAlertType.DeviceRegistration)
                {
                    devicesListView.Visibility = ViewStates.Visible;


                    // The list gets an adapter only when a DeviceRegistrationManager is
                    // registered; otherwise it is visible but empty. OtherDevices may be passed as
                    // null when there is no registration result.
                    if (Services.TryGet(out DeviceRegistrationManager deviceRegistrationManager))
                    {
                        DeviceListAdapter deviceListAdapter = new DeviceListAdapter(deviceRegistrationManager.DeviceRegistrationResult?.OtherDevices, this);
                        devicesListView.SetAdapter(deviceListAdapter);
                    }
                }
                else
                {
                    devicesListView.Visibility = ViewStates.Gone;
                }

                if (string.IsNullOrWhiteSpace(parameters.primaryButtonText))
                {
                    primaryButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    primaryButton.Text = parameters.primaryButtonText;
                    primaryButton.Visibility = ViewStates.Visible;
                }

                if(string.IsNullOrWhiteSpace(parameters.secondaryButtonText))
                {
                    // Unlike the primary button, which is Gone, an unused secondary button is only
                    // Invisible, so it still takes up its space in the layout.
                    secondaryButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    secondaryButton.Text = parameters.secondaryButtonText;
                    secondaryButton.Visibility = ViewStates.Visible;
                }

                // The password box appears only for the login layout.
                if (parameters.isShowingLoginLayout)
                {
                    password.Visibility = ViewStates.Visible;
                }
                else
                {
                    password.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception e)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, e);
            }
        }

        protected override void ActivityOnResume()
        {
            base.ActivityOnResume();

            // Handlers are added on resume and removed on pause, so taps while paused do nothing
            // and each resume and pause pair adds and removes one binding.
            primaryButton.Click += OnPrimaryButtonClicked;
            secondaryButton.Click += OnSecondaryButtonClicked;
        }

        protected override void ActivityOnPause()
        {
            primaryButton.Click -= OnPrimaryButtonClicked;
            secondaryButton.Click -= OnSecondaryButtonClicked;

            base.ActivityOnPause();
        }

        public override void OnBackPressed()
        {
            // Back doesn't finish this activity; it asks DeviceManager to exit the application.
            Services.Get<DeviceManager>().ExitApplication();
        }

        private void OnPrimaryButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Running the action off the UI thread keeps it from blocking the screen, and an
                // action that reads Password then takes its cross-thread path.
                Threads.InvokeToWorkerThread(parameters.primaryButtonAction);
            }
            catch (Exception ex)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
            }
        }

        private void OnSecondaryButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Threads.InvokeToWorkerThread(parameters.secondaryButtonAction);
            }
            catch (Exception ex)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException(JargonManager.ERROR_GENERIC, ex);
            }
        }
    }
}
