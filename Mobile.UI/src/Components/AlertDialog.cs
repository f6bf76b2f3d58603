/*
 * Shows a MudBlazor dialog with a message, a primary button and an optional secondary button. The
 * message is HTML-encoded before it is rendered, and its line breaks become <br /> tags. The
 * primary button closes the cascaded dialog instance with an Ok(true) result. The secondary button
 * cancels the dialog, so the caller can tell the two choices apart.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Mobile.UI.Components;

public class AlertDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog. Submit and Cancel dereference it, so a click
    /// fails with a null reference if the component is rendered without one.
    /// </summary>
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }
    [Parameter] public string Message { get; set; }
    [Parameter] public string PrimaryButtonText { get; set; }
    [Parameter] public string SecondaryButtonText { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<MudBlazor.MudDialog>(0);
      __builder.AddComponentParameter(1, "Gutters", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
      __builder.AddComponentParameter(2, "Class", (object)"alert-dialog");
      __builder.AddAttribute(3, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder2) => {
        __builder2.OpenComponent<MudBlazor.MudContainer>(4);
        // Limits the content to the viewport minus a margin and scrolls long messages inside the
        // dialog instead of growing it.
        __builder2.AddComponentParameter(5, "Style", (object)"max-height: calc(100vh - 160px);max-width: calc(100vw - 16px);overflow-y: scroll;");
        __builder2.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder3) => {
          __builder3.OpenComponent<MudBlazor.MudText>(7);
          __builder3.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder4) => {
            // Encoding runs first, so markup in Message shows as literal text and only the
            // inserted <br /> tags are raw HTML. On Linux, "a<b\nc" becomes "a&lt;b<br />c". Line
            // endings other than Environment.NewLine are left unreplaced, and a null Message
            // renders as empty.
            __builder4.AddContent(9, new MarkupString(System.Net.WebUtility.HtmlEncode(Message ?? "").Replace(Environment.NewLine, "<br />")));
          }));
          __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
      }));
      __builder.AddAttribute(10, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder2) => {
        // With no secondary text, only the primary button is rendered, so no button in the dialog
        // produces a cancelled result.
        if (!string.IsNullOrEmpty(SecondaryButtonText))
        {
          __builder2.OpenComponent<MudBlazor.MudButton>(11);
          __builder2.AddComponentParameter(12, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(Cancel))));
          __builder2.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder3) => {
            __builder3.AddContent(14, SecondaryButtonText);
          }));
          __builder2.CloseComponent();
        }
        __builder2.OpenComponent<MudBlazor.MudButton>(15);
        __builder2.AddComponentParameter(16, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
        __builder2.AddComponentParameter(17, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
        __builder2.AddComponentParameter(18, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, new Action(Submit))));
        __builder2.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) ((__builder3) => {
          __builder3.AddContent(20, PrimaryButtonText);
        }));
        __builder2.CloseComponent();
      }));
      __builder.CloseComponent();
    }

    /// <summary>
    /// Ok(true) marks the primary choice. Cancel gives a cancelled result instead.
    /// </summary>
    void Submit() => MudDialog.Close(DialogResult.Ok(true));
    void Cancel() => MudDialog.Cancel();

}
