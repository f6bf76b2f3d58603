namespace Client.Core.Helpers;

/// <summary>
/// Dashboard is the first member, so a default value falls back to the dashboard.
/// </summary>
public enum LaunchUrlScreen
{
    Dashboard, //if the url is launched but does not match to entity we launch to the dashboard, otherwise behaviors below apply
    Template, //show the template contents
    Form, //If it is a form launch, goes to the form
    /// <summary>
    /// The result depends on what the user is viewing and what is already installed, not on this
    /// value alone.
    /// </summary>
    Same, //depends on what they are in and what we have:
        // we launch the new item while staying in the same context (e.g.:  actually showing draft screen).
        //if they aren't in a list:  if it is a template launch, we instal and goto form daskboard.  if it is a form launch, we install and goto form dashboard
        //if the sections are already installed, we go to the info screen if its a template launch, form will redefine the content
}
