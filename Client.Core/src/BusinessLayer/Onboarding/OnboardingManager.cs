using Client.Core.BusinessLayer.Onboarding.ViewModels;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.Onboarding
{
    /// <summary>
    /// Answers the tour's questions from the downloaded app configuration: which template is the
    /// demo form, which video explains building a template, and the view model of each step.
    /// </summary>
    public class OnboardingManager
    {
        private MobileAppConfiguration Configuration => Services.Get<ConfigurationManager>().WaitForConfiguration().Configuration;

        public string GetDemoTemplateId()
        {
            return Configuration?.OnboardingTemplate;
        }

        /// <summary>
        /// Only a demo template that the user's templates include can be filled in.
        /// </summary>
        public bool HasDemoTemplate()
        {
            var templateId = GetDemoTemplateId();
            return !string.IsNullOrWhiteSpace(templateId) && Services.Get<Database>().GetTemplateById(templateId) != null;
        }

        public string GetVideoUrl()
        {
            return Configuration?.OnboardingVideo;
        }

        public bool HasVideoUrl()
        {
            return !string.IsNullOrWhiteSpace(GetVideoUrl());
        }

        public OnboardingViewModel GetViewModelForStep(OnboardingSteps step)
        {
            var templateId = HasDemoTemplate() ? GetDemoTemplateId() : null;
            switch (step)
            {
                case OnboardingSteps.Welcome:
                    return new WelcomeViewModel(templateId);
                case OnboardingSteps.FillForm:
                    return new FillFormViewModel(templateId);
                case OnboardingSteps.FormComplete:
                    return new FormCompleteViewModel(templateId);
                case OnboardingSteps.HowToBuildTemplate:
                    return new HowToBuildTemplateViewModel(templateId, GetVideoUrl());
                default:
                    return null;
            }
        }
    }
}
