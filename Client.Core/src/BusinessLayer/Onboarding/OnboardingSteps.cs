/*
 * Onboarding steps, implicitly numbered from Welcome zero to OnboardingComplete four.
 */
namespace Client.Core.BusinessLayer.Onboarding;

public enum OnboardingSteps
{
    Welcome,
    FillForm,
    FormComplete,
    HowToBuildTemplate,
    OnboardingComplete
}
