/*
 * Renders a read-only label form field as a nested SVG block positioned from FieldView. The block
 * holds a background rectangle and an SVG Label component that draws the text. The text is copied
 * from the field's StringValue into LabelValue at initialisation and on every OnValueChanged.
 * Colour, visibility and lock changes only queue a re-render on the UI thread, because the render
 * reads those settings straight from FieldView. Dispose removes each handler that OnInitialized
 * added.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Client.Core.Helpers;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Mobile.UI.Common;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;

#nullable disable

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class LabelField : ComponentBase, IDisposable
    {
        [Parameter] public FieldOnPageView FieldView { get; set; }
        private string LabelValue { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A hidden field renders no markup, so it leaves nothing on the page.
            if (FieldView.IsVisible)
            {
                builder.OpenElement(0, "svg");
                builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
                builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
                builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
                builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");

                builder.OpenElement(7, "g");

                builder.OpenElement(9, "rect");
                builder.AddAttribute(10, "width", "100%");
                builder.AddAttribute(11, "height", "100%");
                // The RGBA background is split into a hex fill with a '#' prefix and a separate
                // fill-opacity value.
                builder.AddAttribute(12, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
                builder.AddAttribute(13, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                builder.CloseElement();

                // Text comes from the cached LabelValue, while every other parameter is read from
                // FieldView at render time, so a plain re-render picks up style changes.
                builder.OpenComponent<Mobile.UI.Components.SVG.Label>(16);
                builder.AddComponentParameter(17, "Text", LabelValue);
                builder.AddComponentParameter(18, "Align", FieldView.Alignment);
                builder.AddComponentParameter(19, "Padding", FieldView.Padding);
                builder.AddComponentParameter(20, "Width", FieldView.Position.W);
                builder.AddComponentParameter(21, "FontSize", FieldView.FontSize);
                builder.AddComponentParameter(22, "FontName", FieldView.FontName);
                builder.AddComponentParameter(23, "ForegroundColor", FieldView.ForegroundColor);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;
            ApplyValue();
        }

        protected void ApplyValue()
        {
            // A null value, or one that is not a StringValue, shows as an empty label.
            LabelValue = (FieldView.Value as StringValue)?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            // FieldView events are marshalled to the UI thread so StateHasChanged runs on the
            // renderer's thread whichever thread raised them.
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        protected void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                // The text is refreshed and the re-render queued in one UI-thread callback, so the
                // render sees the new LabelValue.
                ApplyValue();
                StateHasChanged();
            });
        }

        public void Dispose()
        {
            // Unsubscribes the same delegates that were added, so FieldView no longer keeps this
            // component reachable after disposal.
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
