/*
 * Renders a barcode field as an SVG box: a background rectangle and a label showing the field's
 * StringValue display text, left blank when there is none. FieldView supplies the geometry,
 * colours and font. OnInitialized subscribes five change events, and Dispose detaches them again.
 * Pressing an unlocked field awaits BarcodeHelper.LaunchBarcode with this FieldView. A new value
 * appears when FieldView raises OnValueChanged, which re-runs ApplyValue and re-renders through
 * Threads.InvokeToUIThread.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields;

public class BarcodeField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnPageView FieldView { get; set; }

    /// <summary>
    /// Only the label text is cached by ApplyValue. Colours, font and geometry are read from
    /// FieldView on every render.
    /// </summary>
    string LabelValue { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Invisible fields produce no markup and no press handler.
        if (!FieldView.IsVisible)
            return;

        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
        builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
        builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
        builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
        builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
        builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));

        builder.OpenElement(7, "g");

        builder.OpenElement(8, "rect");
        builder.AddAttribute(9, "width", "100%");
        builder.AddAttribute(10, "height", "100%");
        // The colour and its opacity are split into the fill and fill-opacity attributes.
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
        // The foreground colour comes straight from FieldView; this field has no placeholder
        // styling.
        builder.AddComponentParameter(20, "ForegroundColor", FieldView.ForegroundColor);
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

        // Sets LabelValue before the first render uses it.
        ApplyValue();
    }

    protected void ApplyValue()
    {       
        var value = FieldView.Value as StringValue;
        // A null value or null display text both give an empty label, so a field without a value
        // shows an empty box.
        LabelValue = value?.DisplayText ?? "";
    }

    protected void StateHasChangedUIThread()
    {
        // FieldView events are funnelled through Threads.InvokeToUIThread before asking Blazor to
        // re-render.
        Threads.InvokeToUIThread(StateHasChanged);
    }

    protected void OnValueChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            // The text is refreshed before StateHasChanged so the render sees it.
            ApplyValue();
            StateHasChanged();
        });
    }

    protected async Task Tapped()
    {
        if (FieldView.IsLocked)
            return;

        // Unlike the other fields' SetValue calls, the barcode launch is awaited inside the event
        // callback rather than sent to a worker thread.
        await Components.BarcodeHelper.LaunchBarcode(FieldView);
    }
    
    public void Dispose()
    {
        // These detachments pair one-for-one with the subscriptions in OnInitialized.
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
        FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
    }
}
