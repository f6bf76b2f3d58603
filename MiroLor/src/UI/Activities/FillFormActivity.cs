using Android.App;
using Android.Views;

namespace MiroLor.UI.Activities
{
    /// <summary>
    /// The onboarding step "fill in a form": the form editor on the onboarding template, which
    /// NavigationManager names in the FormEditor parameters before it shows this page.
    /// </summary>
    [Activity(Theme = "@style/DrabeRiaMaterial", WindowSoftInputMode = SoftInput.AdjustPan)]
    public class FillFormActivity : FormEditorActivity
    {
    }
}
