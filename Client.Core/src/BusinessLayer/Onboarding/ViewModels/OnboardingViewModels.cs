/*
 * Drives the last steps of the onboarding wizard: the form step moves to a completion screen, that
 * screen moves to a template-building guide, and the guide marks the tour complete in the
 * credential store before moving to the final step. Each view model takes its button text,
 * headings and lists from JargonManager constants and overrides ExecutePrimaryAction to navigate
 * to the next OnboardingSteps value, so these overrides fix the order of the screens.
 */
using System.Collections.Generic;
using Client.Core.Helpers;

namespace Client.Core.BusinessLayer.Onboarding.ViewModels
{
    public class FillFormViewModel : OnboardingViewModel
    {
        public FillFormViewModel(string onboardingTemplateId) : base(onboardingTemplateId)
        {
        }

        public override void ExecutePrimaryAction()
        {
            Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.FormComplete, null);
        }

    }

    public class FormCompleteViewModel : OnboardingViewModel
    {
        public FormCompleteViewModel(string onboardingTemplateId) : base(onboardingTemplateId)
        {
        }

        public override string PrimaryActionText => JargonManager.ONBOARDING_FORMCOMPLETE_BUTTONTEXT;

        public override void ExecutePrimaryAction()
        {
            Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.HowToBuildTemplate, null);
        }

        public string HeaderMessage => JargonManager.ONBOARDING_FORMCOMPLETE_HEADER;
       
        public string SubHeaderMessage => JargonManager.ONBOARDING_FORMCOMPLETE_SUBHEADER;

        /// <summary>
        /// A new list is built on every read, so changes a view makes to it are not seen by later
        /// reads.
        /// </summary>
        public List<string> ChecklistMessages => new List<string>
        {
            JargonManager.ONBOARDING_FORMCOMPLETE_CHECKLIST1,
            JargonManager.ONBOARDING_FORMCOMPLETE_CHECKLIST2,
            JargonManager.ONBOARDING_FORMCOMPLETE_CHECKLIST3,
            JargonManager.ONBOARDING_FORMCOMPLETE_CHECKLIST4,
            JargonManager.ONBOARDING_FORMCOMPLETE_CHECKLIST5 
        };
    }
    public class HowToBuildTemplateViewModel : OnboardingViewModel
    {
        /// <summary>
        /// Raw URL as given to the constructor; only GetVideoUrl reads it.
        /// </summary>
        private string videoUrl;
        public HowToBuildTemplateViewModel(string onboardingTemplateId, string videoUrl) : base(onboardingTemplateId)
        {
            this.videoUrl = videoUrl;
        }

        public override string PrimaryActionText => JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_BUTTONTEXT;

        public override void ExecutePrimaryAction()
        {
            // The flag is set before navigating, so it already holds when the OnboardingComplete
            // view is built.
            Services.Get<Client.Core.ServiceAccessLayer.CredentialStore>().TourComplete = true;
            Services.Get<NavigationManager>().NavigateToOnboardingView(OnboardingSteps.OnboardingComplete, null);
        }

        public string HeaderMessage => JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_HEADER;

        public string SubHeaderMessage => JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_SUBHEADER;

        public List<string> StepsMessages => new List<string>
        {
            JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM1,
            JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM2,
            JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_LISTITEM3
        };

        public string Message1 => JargonManager.ONBOARDING_HOWTOBUILDTEMPLATE_MESSAGE1;

        public string GetVideoUrl()
        {
            // Null, empty or whitespace-only URLs yield an empty string; any other URL gets the
            // fixed player query string appended unchanged.
            if(!string.IsNullOrWhiteSpace(videoUrl))
                return $"{videoUrl}?&playsinline=1&modestbranding=1&rel=0&showinfo=0";

            return string.Empty;
        }

    }
}
