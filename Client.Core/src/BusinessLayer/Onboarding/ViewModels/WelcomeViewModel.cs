/*
 * Welcome onboarding screen whose button text, messages and primary action depend on whether a
 * template id was supplied. A non-blank id leads to filling that template's form, while a blank or
 * missing id leads to the how-to-build-a-template step. The secondary action and its text come
 * from the base class.
 */
using System;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.Onboarding.ViewModels
{
    public class WelcomeViewModel : OnboardingViewModel
    {
        /// <summary>
        /// Caches the current user's first name on the first read of WelcomeMessage1, so
        /// CredentialStore is not queried on each binding refresh.
        /// </summary>
        private string _firstName;
        public WelcomeViewModel(string onboardingTemplateId)
            : base(onboardingTemplateId)
        {
           
        }


        public override string PrimaryActionText {
            get
            {
                // A whitespace-only id counts as missing, the same test used by
                // ExecutePrimaryAction and the message properties, so the label and the navigation
                // always agree.
                if (!string.IsNullOrWhiteSpace(this.OnboardingTemplateId))
                {
                    
                    return JargonManager.ONBOARDING_FILLFORM_BUTTONTEXT;
                }
                else
                {
                    return JargonManager.ONBOARDING_BUILDFORM_BUTTONEXT;
                }
            }
        }

        public override void ExecutePrimaryAction()
        {
            if (!string.IsNullOrWhiteSpace(this.OnboardingTemplateId))
            {
                Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.FillForm, OnboardingTemplateId);
            }
            else
            {
                Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.HowToBuildTemplate);
            }
           
        }

        public string WelcomeMessage1
        {
            get
            {

                // An empty cached name is looked up again on every read, so a name set later in
                // CredentialStore is still picked up.
                if (string.IsNullOrEmpty(this._firstName))
                {
                    this._firstName = Services.Get<CredentialStore>().CurrentUser.FirstName;
                }
                return string.Format(JargonManager.ONBOARDING_WELCOME_MESSAGE1, this._firstName);
            }
        }

        public string WelcomeMessage2
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.OnboardingTemplateId))
                {
                    // ToUpper uses the current culture, so the casing of this message can vary
                    // with the device locale.
                    return JargonManager.ONBOARDING_WELCOME_FILLFORM_MESSAGE1.ToUpper();
                }
                else
                {
                    return JargonManager.ONBOARDING_WELCOME_BUILDFORM_MESSAGE1.ToUpper();
                }
            }
        }

        public string WelcomeMessage3
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.OnboardingTemplateId))
                {
                    return JargonManager.ONBOARDING_WELCOME_FILLFORM_MESSAGE2;
                }
                else
                {
                    return JargonManager.ONBOARDING_WELCOME_BUILDFORM_MESSAGE2;
                }
            }
        }
    }
}
