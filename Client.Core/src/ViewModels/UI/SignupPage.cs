/*
 * Signup form model holding the text fields, drop-downs, terms checkbox and a create-account
 * button that starts disabled. Before the first create-account click, only the terms checkbox
 * acts, enabling or disabling the button. The first click switches on live validation. From then
 * on, every change to a required field reruns CheckRequiredFieldsForErrors, which sets each
 * control's ErrorText and enables the button only when IsErrorOnAnyRequiredField is false. A click
 * with no errors sends the entered values, the drop-downs' selected keys, the device platform and
 * an item from the locale country lookup to LoginManager.CreateAccountFromButton.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.UI.Controls;

namespace Client.Core.ViewModels.UI
{
    public abstract class SignupPage : BasicPage
    {
        /// <summary>
        /// Set by the first create-account click and never cleared, so validation stays live
        /// afterwards.
        /// </summary>
        private bool hasClickedCreateAccount = false;
        public bool IsErrorOnAnyRequiredField
        {
            get
            {
                // An unchecked terms box counts as an error even though nothing sets an error text
                // on it.
                return this.emailAddress.HasError ||
                       this.password.HasError ||
                       this.firstName.HasError ||
                       this.lastName.HasError ||
                       this.company.HasError ||
                       this.companySize.HasError ||
                       this.industry.HasError ||
                       this.termsCheckbox.IsChecked == false;
            }
        }
        protected TextBox emailAddress;
        protected PasswordBox password;
        protected TextBox firstName;
        protected TextBox lastName;
        protected TextBox company;
        protected TextBox phone;
        protected TextBox promoCode;
        protected DropDown companySize;
        protected DropDown industry;
        protected CheckBox termsCheckbox;
        protected Button createAccountButton;

        public SignupPage()
        {
            this.emailAddress = new TextBox(JargonManager.SIGNUP_EMAIL);
            this.password = new PasswordBox(JargonManager.SIGNUP_PASSWORD);
            this.firstName = new TextBox(JargonManager.SIGNUP_FIRSTNAME);
            this.lastName = new TextBox(JargonManager.SIGNUP_LASTNAME);
            this.company = new TextBox(JargonManager.SIGNUP_COMPANY);
            this.phone = new TextBox(JargonManager.SIGNUP_PHONE);
            this.promoCode = new TextBox(JargonManager.SIGNUP_PROMOCODE);
            this.companySize = new DropDown(JargonManager.SIGNUP_COMPANYSIZE);
            this.industry = new DropDown(JargonManager.SIGNUP_INDUSTRY);
            this.termsCheckbox = new CheckBox();
            this.createAccountButton = new Button();
            this.createAccountButton.Text = JargonManager.SIGNUP_CREATEACCOUNT;
            this.createAccountButton.IsEnabled = false;
        }

        protected override void SetControlDefaultValues()
        {
            // Loading items leaves each DropDown's index at -1, so both start unselected and fail
            // validation until a choice is made.
            this.companySize.SetItemsSourceFromStringValueDictionary(JargonManager.SIGNUP_COMPANYSIZE_VALUES);
            this.industry.SetItemsSourceFromStringValueDictionary(JargonManager.SIGNUP_INDUSTRY_VALUES);
        }

        protected override void AttachUIListeners()
        {
            // Phone and promoCode get no handlers and are never validated, so they are optional.
            this.emailAddress.OnTextChanged += this.OnRequiredTextboxChanged;
            this.password.OnTextChanged += this.OnRequiredTextboxChanged;
            this.firstName.OnTextChanged += this.OnRequiredTextboxChanged;
            this.lastName.OnTextChanged += this.OnRequiredTextboxChanged;
            this.company.OnTextChanged += this.OnRequiredTextboxChanged;
            this.companySize.OnSelectionChanged += this.OnRequiredDropDownChanged;
            this.industry.OnSelectionChanged += this.OnRequiredDropDownChanged;
            this.termsCheckbox.OnIsCheckedChanged += this.OnTermsCheckBoxChanged;
            this.createAccountButton.OnClicked += this.OnCreateAccountClicked;
        }
        protected override void DetachUIListeners()
        {
            this.emailAddress.OnTextChanged -= this.OnRequiredTextboxChanged;
            this.password.OnTextChanged -= this.OnRequiredTextboxChanged;
            this.firstName.OnTextChanged -= this.OnRequiredTextboxChanged;
            this.lastName.OnTextChanged -= this.OnRequiredTextboxChanged;
            this.company.OnTextChanged -= this.OnRequiredTextboxChanged;
            this.companySize.OnSelectionChanged -= this.OnRequiredDropDownChanged;
            this.industry.OnSelectionChanged -= this.OnRequiredDropDownChanged;
            this.termsCheckbox.OnIsCheckedChanged -= this.OnTermsCheckBoxChanged;
            this.createAccountButton.OnClicked -= this.OnCreateAccountClicked;
        }

        private void OnRequiredTextboxChanged(BasicControl source, string changedText)
        {
            if (this.hasClickedCreateAccount)
            {
                CheckRequiredFieldsForErrors();
            }
        }

        private void OnRequiredDropDownChanged(DropDown source, int selectedIndex)
        {
            if (this.hasClickedCreateAccount)
            {
                CheckRequiredFieldsForErrors();
            }
        }

        private void OnTermsCheckBoxChanged(CheckBox source, bool isChecked)
        {
            if (this.hasClickedCreateAccount)
            {
                this.CheckRequiredFieldsForErrors();
            }
            else
            {
                // Before the first click the button simply follows the checkbox, e.g. unchecking
                // it disables the button again even when every field is filled.
                this.createAccountButton.IsEnabled = isChecked;
            }
        }

        private void CheckRequiredFieldsForErrors()
        {
            // Only the email gets a format check; the other text fields only need to be non-empty.
            if (LoginManager.IsEmailValid(this.emailAddress.Text) == false)
            {
                this.emailAddress.ErrorText = JargonManager.SIGNUP_VALIDEMAILREQUIRED;
            }
            else
            {
                this.emailAddress.ErrorText = "";
            }

			this.CheckRequiredPasswordBoxForError(this.password);
			this.CheckRequiredTextboxForError(this.firstName);
			this.CheckRequiredTextboxForError(this.lastName);
			this.CheckRequiredTextboxForError(this.company);
			this.CheckRequiredDropDownForError(this.companySize);
			this.CheckRequiredDropDownForError(this.industry);
			// Evaluated after every ErrorText assignment above.
			this.createAccountButton.IsEnabled = this.IsErrorOnAnyRequiredField == false;
        }

        /// <summary>
        /// A whitespace-only entry such as " " is non-empty and passes.
        /// </summary>
        private void CheckRequiredTextboxForError(TextBox textBox)
        {
            if (String.IsNullOrEmpty(textBox.Text))
            {
                textBox.ErrorText = JargonManager.REQUIREDFIELD_ERROR;
            }
            else
            {
                textBox.ErrorText = "";
            }
        }

        /// <summary>
        /// Same rule as CheckRequiredTextboxForError, in its own method because PasswordBox and
        /// TextBox are separate BasicControl types.
        /// </summary>
        private void CheckRequiredPasswordBoxForError(PasswordBox passwordBox)
        {
            if (String.IsNullOrEmpty(passwordBox.Text))
            {
                passwordBox.ErrorText = JargonManager.REQUIREDFIELD_ERROR;
            }
            else
            {
                passwordBox.ErrorText = "";
            }
        }

        private void CheckRequiredDropDownForError(DropDown dropDown)
        {
            // -1 is DropDown's nothing-selected index. Because its setter rejects negatives, a
            // drop-down that has once been chosen never returns to this error.
            if (dropDown.SelectedIndex == -1)
            {
                dropDown.ErrorText = JargonManager.REQUIREDFIELD_ERROR;
            }
            else
            {
                dropDown.ErrorText = "";
            }
        }

        public void OnCreateAccountClicked(BasicControl source)
        {
            this.hasClickedCreateAccount = true;
            // Validation runs on every click, so a later click after corrections can submit.
            this.CheckRequiredFieldsForErrors();

            if (this.IsErrorOnAnyRequiredField)
            {
                this.createAccountButton.IsEnabled = false;
            }
            else
            {
                LoginManager loginManager = Services.Get<LoginManager>();

                var jurisdictionInfo = JargonManager.Instance.GetCountryFromLocaleOrDefault();
                // The drop-downs contribute their keys rather than display values, and only Item2
                // of the country lookup is sent.
                loginManager.CreateAccountFromButton(this.firstName.Text, this.lastName.Text, this.emailAddress.Text, this.password.Text, this.promoCode.Text, Services.Get<DeviceManager>().Platform.ToString(),
                    this.company.Text, this.companySize.SelectedKey, this.industry.SelectedKey, null, this.phone.Text, jurisdictionInfo.Item2, this.termsCheckbox.IsChecked);
            }
        }
    }
}
