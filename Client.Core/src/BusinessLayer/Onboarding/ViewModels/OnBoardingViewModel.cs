/*
 * Base for onboarding screens: subclasses supply the primary action and its label, while the
 * default secondary action marks the tour complete in CredentialStore and then navigates to the
 * completion step.
 */
namespace Client.Core.BusinessLayer.Onboarding.ViewModels
{
    public abstract class OnboardingViewModel
    {
        protected string OnboardingTemplateId;
        public OnboardingViewModel(string onboardingTemplateId)
        {
            this.OnboardingTemplateId = onboardingTemplateId;
        }

        public abstract void ExecutePrimaryAction();

        public virtual void ExecuteSecondaryAction()
        {
            Client.Core.Helpers.Services.Get<ServiceAccessLayer.CredentialStore>().TourComplete = true;
            Client.Core.Helpers.Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.OnboardingComplete);
        }

        public virtual string PrimaryActionText { get; } = string.Empty;

        public virtual string SecondaryActionText { get; } = JargonManager.ONBOARDING_WELCOME_IMNOTNEW;
    }
}
