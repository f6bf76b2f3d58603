/*
 * Shows a modal dialog with a multi-line text field and Cancel and OK buttons, built in code
 * rather than markup. Callers open it through Show, which passes the starting text and a callback
 * as dialog parameters. Typing updates Text, and either button reports to the callback before
 * closing the dialog.
 */
using System;
using Client.Core.BusinessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Mobile.UI.Components
{
    public class TextPrompt : ComponentBase
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; }


        [Parameter]
        public string Text { get; set; }

        [Parameter]
        public Action<bool, string> DoneCallback { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers stay fixed at each call site so the renderer can match frames
            // between renders.
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "text-prompt");
                content.AddAttribute(4, "b-p6l6gsrb5f");
                content.OpenComponent<MudTextField<string>>(5);
                content.AddComponentParameter(6, "Variant", Variant.Outlined);
                content.AddComponentParameter(7, "Lines", 3);
                content.AddComponentParameter(8, "AutoFocus", true);
                content.AddComponentParameter(9, "Value", Text);
                // Writing each change back into Text makes this parameter also hold the edited
                // value, which Done later reads.
                content.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Text = value; }));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.AddAttribute(11, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(12);
                actions.AddComponentParameter(13, "Color", Color.Secondary);
                actions.AddComponentParameter(14, "Variant", Variant.Filled);
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(label => label.AddContent(17, JargonManager.BUTTON_CANCEL)));
                actions.CloseComponent();
                actions.AddMarkupContent(18, "\r\n        ");
                actions.OpenComponent<MudButton>(19);
                actions.AddComponentParameter(20, "Color", Color.Primary);
                actions.AddComponentParameter(21, "Variant", Variant.Filled);
                actions.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Done));
                actions.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, JargonManager.BUTTON_OK)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void Close()
        {
            // Cancel reports an empty string, not the text typed so far.
            DoneCallback?.Invoke(false, String.Empty);
            // Both buttons close with an Ok result, so the true/false flag, not the result kind,
            // tells the two apart.
            MudDialog.Close(DialogResult.Ok(false));
        }

        private void Done()
        {
            DoneCallback?.Invoke(true, Text);
            MudDialog.Close(DialogResult.Ok(true));
        }

        public static void Show(IDialogService dialogService, string title, string text, Action<bool, string> doneCallback)
        {
            DialogParameters parameters = new DialogParameters();
            // These keys must match the parameter property names, or the values are not assigned.
            parameters["Text"] = text;
            parameters["DoneCallback"] = doneCallback;
            // BackdropClick off keeps a tap outside from closing the dialog, so the callback
            // always fires through one of the two buttons.
            dialogService.Show<TextPrompt>(title, parameters, new DialogOptions() { BackdropClick = false });
        }
    }
}
