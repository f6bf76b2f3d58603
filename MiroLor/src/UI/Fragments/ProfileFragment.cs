/*
 * Shows the user's profile from SettingsManager and lets the user edit first name, last name and
 * phone number through GenericEditDialog. OnCreateView loads the settings by blocking on a worker
 * thread, and OnViewCreated fills the fields from them. If settings are still null at that point,
 * a non-blocking reload runs. While resumed, a touch on the right-hand icon of an editable field
 * opens the matching edit dialog, and the fields are refilled whenever GenericEditDialog raises
 * ProfileUpdated. The tour button navigates to the tour and logs any failure.
 */
using Android.Widget;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using System;


namespace MiroLor.UI.Fragments
{
    public class ProfileFragment : Fragment
    {
        private SettingsViewModel settings;
        private Button retakeTourButton;
        private TextInputEditText firstNameEditText;
        private TextInputEditText lastNameEditText;
        private TextInputEditText phoneNumberEditText;
        private TextInputLayout firstNameLayout;
        private TextInputLayout lastNameLayout;
        private TextInputLayout phoneNumberLayout;
        public EventHandler FirstNameChanged;

        private const int DRAWABLE_RIGHT = 2;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Waits on the settings load before inflating, so the fields can be filled straight
            // away in OnViewCreated; the null checks there allow for settings not being set by
            // this call.
            Threads.WaitOnWorkerThread(async c => {
                settings = await Services.Get<SettingsManager>().GetSettings();
            }, 1000);
            return inflater.Inflate(Resource.Layout.FragmentProfile, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            firstNameLayout = view.FindViewById<TextInputLayout>(Resource.Id.FirstNameLayout);
            // The settings?. access leaves the field empty rather than throwing when no settings
            // were loaded.
            firstNameLayout.EditText.Text = settings?.FirstName;
            firstNameLayout.Hint = JargonManager.SETTINGS_FIRSTNAME;

            lastNameLayout = view.FindViewById<TextInputLayout>(Resource.Id.LastNameLayout);
            lastNameLayout.EditText.Text = settings?.LastName;
            lastNameLayout.Hint = JargonManager.SETTINGS_LASTNAME;

            var emailLayout = view.FindViewById<TextInputLayout>(Resource.Id.EmailLayout);
            emailLayout.EditText.Text = settings?.Username;
            emailLayout.Hint = JargonManager.SETTINGS_EMAILADDRESS;

            phoneNumberLayout = view.FindViewById<TextInputLayout>(Resource.Id.PhoneNumberLayout);
            phoneNumberLayout.EditText.Text = settings?.PhoneNumber;
            phoneNumberLayout.Hint = JargonManager.SETTINGS_PHONENUMBER;

            retakeTourButton = view.FindViewById<Button>(Resource.Id.retakeTourButton);
            retakeTourButton.Text = JargonManager.SETTINGS_RETAKE_TOUR;

            firstNameEditText = view.FindViewById<TextInputEditText>(Resource.Id.FirstNameEditText);
            lastNameEditText = view.FindViewById<TextInputEditText>(Resource.Id.LastNameEditText);
            phoneNumberEditText = view.FindViewById<TextInputEditText>(Resource.Id.PhoneNumberEditText);

            // This fallback load refills the fields when it completes.
            if (settings == null)
                LoadSettingsAsync();
        }

        /// <summary>
        /// Being async void, this runs without the fragment waiting for it. The ProfileUpdated
        /// handler it calls fills first name, last name and phone, and the email field is set here
        /// because that handler does not touch it. View?. skips the email update if the view is
        /// gone by then.
        /// </summary>
        private async void LoadSettingsAsync()
        {
            settings = await Services.Get<SettingsManager>().GetSettings();
            GenericEditDialog_ProfileUpdated(this, EventArgs.Empty);
            var emailLayout = View?.FindViewById<TextInputLayout>(Resource.Id.EmailLayout);
            if (emailLayout != null)
                emailLayout.EditText.Text = settings.Username;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The subscriptions here and in OnPause are paired, so the fragment reacts to profile
            // edits and touches only while resumed.
            GenericEditDialog.ProfileUpdated += GenericEditDialog_ProfileUpdated;

            firstNameEditText.Touch += OnFirstNameTouch;
            lastNameEditText.Touch += OnLastNameTouch;
            phoneNumberEditText.Touch += OnPhoneNumberTouch;
            retakeTourButton.Click += OnRetakeTourClick;
        }

        public override void OnPause()
        {
            base.OnPause();

            GenericEditDialog.ProfileUpdated -= GenericEditDialog_ProfileUpdated;

            firstNameEditText.Touch -= OnFirstNameTouch;
            lastNameEditText.Touch -= OnLastNameTouch;
            phoneNumberEditText.Touch -= OnPhoneNumberTouch;
            retakeTourButton.Click -= OnRetakeTourClick;
        }

        /// <summary>
        /// Refills the fields from the settings loaded anew, as the dialog updated its own settings object.
        /// </summary>
        void GenericEditDialog_ProfileUpdated(object sender, System.EventArgs e)
        {
            // Reloads the settings the same way as OnCreateView, then copies the three editable
            // values into their fields.
            Threads.WaitOnWorkerThread(async c => {
                settings = await Services.Get<SettingsManager>().GetSettings();
            }, 1000);
            firstNameLayout.EditText.Text = settings.FirstName;
            lastNameLayout.EditText.Text = settings.LastName;
            phoneNumberLayout.EditText.Text = settings.PhoneNumber;
        }

        private void OnFirstNameTouch(object sender, View.TouchEventArgs e)
        {
            const int DRAWABLE_RIGHT = 2;

            // Acts on a finger release within the right drawable's width of the field's right
            // edge. GetCompoundDrawables returns the drawables in the order left, top, right,
            // bottom, so index 2 is the right icon. With Right at 600 and a 48-pixel icon, a
            // release at RawX 552 or more opens the dialog.
            if (e.Event.Action == Android.Views.MotionEventActions.Up && e.Event.RawX >= (firstNameEditText.Right - firstNameEditText.GetCompoundDrawables()[DRAWABLE_RIGHT].Bounds.Width()))
            {
                GenericEditDialog.ShowUpdateFirstNameDialog(firstNameEditText.Text);
            }
        }

        private void OnLastNameTouch(object sender, View.TouchEventArgs e)
        {
            const int DRAWABLE_RIGHT = 2;

            // Uses the same right-icon test as the first name, opening the last-name dialog with
            // the current text.
            if (e.Event.Action == Android.Views.MotionEventActions.Up && e.Event.RawX >= (lastNameEditText.Right - lastNameEditText.GetCompoundDrawables()[DRAWABLE_RIGHT].Bounds.Width()))
            {
                GenericEditDialog.ShowUpdateLasttNameDialog(lastNameEditText.Text);
            }
        }

        private void OnPhoneNumberTouch(object sender, View.TouchEventArgs e)
        {
            const int DRAWABLE_RIGHT = 2;

            // Uses the same right-icon test, opening the phone-number dialog with the current
            // text.
            if (e.Event.Action == Android.Views.MotionEventActions.Up && e.Event.RawX >= (phoneNumberEditText.Right - phoneNumberEditText.GetCompoundDrawables()[DRAWABLE_RIGHT].Bounds.Width()))
            {
                GenericEditDialog.ShowUpdatePhoneNumberDialog(phoneNumberEditText.Text);
            }
        }

        public void OnRetakeTourClick(object sender, EventArgs args)
        {
            try
            {
                // Navigation errors are logged and swallowed, so the click handler does not throw.
                Services.Get<NavigationManager>()
                    .NavigateToTour();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
