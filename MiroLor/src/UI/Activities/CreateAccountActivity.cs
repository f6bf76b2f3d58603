using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Activities
{
	/// <summary>
	/// The sign-up form: the new account's owner, company and terms, sent as Client.Core's
	/// signup page sends them (the drop-downs send their keys, the country comes from the locale).
	/// </summary>
	[Activity(Theme = "@style/DrabeRiaMaterialWithGradient", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class CreateAccountActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.CreateAccount);

			var firstName = FindViewById<EditText>(Resource.Id.firstName);
			var lastName = FindViewById<EditText>(Resource.Id.lastName);
			var email = FindViewById<EditText>(Resource.Id.email);
			var password = FindViewById<EditText>(Resource.Id.password);
			var company = FindViewById<EditText>(Resource.Id.company);
			var phone = FindViewById<EditText>(Resource.Id.phone);
			var promoCode = FindViewById<EditText>(Resource.Id.promoCode);
			// The spinner shows the values in enumeration order, and the click maps the chosen
			// position back through Keys.ElementAt. Keys and Values must therefore enumerate in
			// the same order.
			var companySize = SetupSpinner(Resource.Id.companySize, JargonManager.SIGNUP_COMPANYSIZE_VALUES.Values.ToList());
			var industry = SetupSpinner(Resource.Id.industry, JargonManager.SIGNUP_INDUSTRY_VALUES.Values.ToList());
			var termsCheckbox = FindViewById<CheckBox>(Resource.Id.termsCheckbox);

			firstName.Hint = JargonManager.SIGNUP_FIRSTNAME;
			lastName.Hint = JargonManager.SIGNUP_LASTNAME;
			email.Hint = JargonManager.SIGNUP_EMAIL;
			password.Hint = JargonManager.SIGNUP_PASSWORD;
			company.Hint = JargonManager.SIGNUP_COMPANY;
			phone.Hint = JargonManager.SIGNUP_PHONE;
			promoCode.Hint = JargonManager.SIGNUP_PROMOCODE;

			var createAccountButton = FindViewById<Button>(Resource.Id.createAccountButton);
			createAccountButton.Text = JargonManager.SIGNUP_CREATEACCOUNT;
			// The fields, spinners and locale country are read when the button is clicked, not
			// when the screen is built. The handler is attached once for the activity's lifetime.
			createAccountButton.Click += (sender, e) =>
			{
				var country = JargonManager.Instance.GetCountryFromLocaleOrDefault();
				// An empty spinner has SelectedItemPosition -1, on which ElementAt throws.
				Services.Get<LoginManager>().CreateAccountFromButton(firstName.Text, lastName.Text, email.Text, password.Text, promoCode.Text, Services.Get<DeviceManager>().Platform.ToString(),
					company.Text, JargonManager.SIGNUP_COMPANYSIZE_VALUES.Keys.ElementAt(companySize.SelectedItemPosition), JargonManager.SIGNUP_INDUSTRY_VALUES.Keys.ElementAt(industry.SelectedItemPosition),
					null, phone.Text, country.Item2, termsCheckbox.Checked);
			};
		}

		Spinner SetupSpinner(int spinnerId, System.Collections.Generic.List<string> items)
		{
			var spinner = FindViewById<Spinner>(spinnerId);
			spinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, items);
			return spinner;
		}
	}
}
