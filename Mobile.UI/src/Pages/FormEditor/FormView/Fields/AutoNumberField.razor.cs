/*
 * Draws a form field as an SVG box: a background rectangle and a Components.SVG.Label. The label
 * shows the field's StringValue display text, or a grey italic placeholder when that text is
 * empty. FieldView supplies the position, colours, font and lock state. OnInitialized subscribes
 * five FieldView change events, and Dispose detaches the same handlers. A press on an unlocked
 * field asks FieldView.SetValue to run on a worker thread. When FieldView raises OnValueChanged,
 * ApplyValue refreshes the cached label state and the component re-renders through
 * Threads.InvokeToUIThread.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Colors = Client.Core.Helpers.Colors;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields;

public class AutoNumberField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnPageView FieldView { get; set; }

    /// <summary>
    /// The label text, font style and colour are cached by ApplyValue rather than read during
    /// render, so they change only when ApplyValue runs.
    /// </summary>
    string LabelValue { get; set; }
    string FontStyle { get; set; }
    Colors.Rgba ForegroundColor { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden field renders nothing, not even the press handler, until a visibility event
        // triggers a re-render.
        if (!FieldView.IsVisible)
            return;

        // Sequence numbers are constant literals so Blazor's diff can match frames between
        // renders, and they must stay unique and unchanged across renders.
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
        builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
        builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
        builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
        // The pointer cursor only hints that the field can be tapped; Tapped checks the lock again
        // itself.
        builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
        builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));

        builder.OpenElement(7, "g");

        builder.OpenElement(8, "rect");
        builder.AddAttribute(9, "width", "100%");
        builder.AddAttribute(10, "height", "100%");
        // The colour and its opacity are written as two attributes, fill and fill-opacity.
        builder.AddAttribute(11, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
        builder.AddAttribute(12, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
        builder.CloseElement();

        builder.OpenComponent<Components.SVG.Label>(13);
        builder.AddComponentParameter(14, "Text", LabelValue);
        builder.AddComponentParameter(15, "Align", FieldView.Alignment);
        builder.AddComponentParameter(16, "Padding", FieldView.Padding);
        builder.AddComponentParameter(17, "Width", FieldView.Position.W);
        builder.AddComponentParameter(18, "FontSize", FieldView.FontSize);
        builder.AddComponentParameter(19, "FontName", FieldView.FontName);
        builder.AddComponentParameter(20, "FontStyle", FontStyle);
        builder.AddComponentParameter(21, "ForegroundColor", ForegroundColor);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
        FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
        FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
        FieldView.OnIsLockedChanged += StateHasChangedUIThread;

        // Fills the cached label state before the first render reads it.
        ApplyValue();
    }

    protected void ApplyValue()
    {       
        var value = FieldView.Value as StringValue;
        
        // The placeholder wins only when the display text is empty and a placeholder exists. For
        // example, DisplayText "" with PlaceholderText "Auto" shows "Auto" in italic #777777 at
        // full alpha. A null value, or one without a placeholder, falls to the else branch and
        // shows an empty label.
        if (string.IsNullOrEmpty(value?.DisplayText) && !string.IsNullOrEmpty(value?.PlaceholderText))
        {
            ForegroundColor = Colors.HexToRGBA("#777777", 255);
            FontStyle = "italic";
            LabelValue = value.PlaceholderText;
        }
        else
        {
            ForegroundColor = FieldView.ForegroundColor;
            FontStyle = "";
            LabelValue = value?.DisplayText ?? "";
        }
    }

    protected void StateHasChangedUIThread()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    protected void OnValueChanged()
    {
        // ApplyValue runs before StateHasChanged so the render reads the new text.
        Threads.InvokeToUIThread(() =>
        {
            ApplyValue();
            StateHasChanged();
        });
    }

    protected void Tapped()
    {
        if (FieldView.IsLocked)
            return;

        // SetValue gets no argument here, so FieldView decides the value itself. The call is not
        // awaited, and the display updates only through the later OnValueChanged event.
        Threads.InvokeToWorkerThread(async () => { await FieldView.SetValue(); });
    }

    public void Dispose()
    {
        // Dispose must mirror every subscription in OnInitialized, or FieldView keeps this
        // component reachable and keeps calling StateHasChanged on it.
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
        FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
    }
}
