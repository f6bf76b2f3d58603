/*
 * Renders a checkbox field as an SVG box. The background rectangle is always drawn, and a
 * Components.SVG.CheckBox mark is added only while FieldView.IsChecked is true. The component
 * keeps no state of its own: every render reads FieldView directly, so all five subscribed events,
 * value changes included, just request a re-render through Threads.InvokeToUIThread. Pressing an
 * unlocked field calls FieldView.SetValue without an argument on a worker thread. Dispose detaches
 * the handlers OnInitialized attached.
 */
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Colors = Client.Core.Helpers.Colors;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields;

public class CheckBoxField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnPageView FieldView { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden checkbox renders nothing and cannot be pressed.
        if (!FieldView.IsVisible)
            return;

        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
        builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
        builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
        builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
        // The cursor reflects the lock state; Tapped enforces the lock separately.
        builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
        builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));

        builder.OpenElement(7, "g");

        builder.OpenElement(8, "rect");
        builder.AddAttribute(9, "width", "100%");
        builder.AddAttribute(10, "height", "100%");
        // The colour and its opacity go into separate fill and fill-opacity attributes.
        builder.AddAttribute(11, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
        builder.AddAttribute(12, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
        builder.CloseElement();

        // An unchecked box shows only its background. The mark receives the full width, height,
        // padding and alignment so it can place itself within the box.
        if (FieldView.IsChecked)
        {
            builder.OpenComponent<Components.SVG.CheckBox>(13);
            builder.AddComponentParameter(14, "DisplayType", FieldView.DisplayType);
            builder.AddComponentParameter(15, "ForegroundColor", FieldView.ForegroundColor);
            builder.AddComponentParameter(16, "Padding", FieldView.Padding);
            builder.AddComponentParameter(17, "Width", FieldView.Position.W);
            builder.AddComponentParameter(18, "Height", FieldView.Position.H);
            builder.AddComponentParameter(19, "Align", FieldView.Alignment);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // No ApplyValue step is needed because IsChecked is read during render, so a plain
        // re-render is enough.
        FieldView.OnValueChanged += StateHasChangedUIThread;
        FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
        FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
        FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
        FieldView.OnIsLockedChanged += StateHasChangedUIThread;
    }
    
    protected void StateHasChangedUIThread()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    protected void Tapped()
    {
        if (FieldView.IsLocked)
            return;

        // The call is not awaited. The new checked state appears only after FieldView raises
        // OnValueChanged.
        Threads.InvokeToWorkerThread(async () => { await FieldView.SetValue(); });
    }
    
    public void Dispose()
    {
        // These must match the subscriptions one-for-one so that FieldView stops calling into a
        // disposed component.
        FieldView.OnValueChanged -= StateHasChangedUIThread;
        FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
        FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
        FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
    }
}
