/*
 * Shows a form field's current text either as a positioned read-only textarea, when text wrapping
 * is on, or as an SVG box with a filled background and a label. OnInitialized subscribes to the
 * field view's value, color, visibility and lock events and copies the value's display text into
 * LabelValue. Dispose removes the same handlers. Each event re-renders on the UI thread, and a
 * value change re-reads the text before rendering. Focusing or pressing an unlocked field opens
 * DropDownModal for the same field view.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.Editors;
using SkiaSharp.Views.Maui;
using SvgLabel = Mobile.UI.Components.SVG.Label;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class DropDownField : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute to every rendered element, so that the component's scoped
        /// stylesheet rules that select on it apply.
        /// </summary>
        const string CssScope = "b-1uep7hp3z1";

        /// <summary>
        /// Text shown in both render modes. ApplyValue sets it to the value's display text, or to
        /// "" when the value is not a StringValue.
        /// </summary>
        string LabelValue
        {
            get;
            set;
        }

        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A hidden field renders nothing. OnIsVisibleChanged triggers a re-render, so the
            // field reappears when visibility flips back.
            if (!FieldView.IsVisible)
                return;

            var position = FieldView.Position;
            var padding = FieldView.Padding;

            // WrapText is nullable, and null counts as false, which selects the SVG path below.
            if (FieldView.WrapText.GetValueOrDefault())
            {
                // Numbers are written with the invariant culture so decimals keep a dot, e.g. X =
                // 12.5 gives "left:12.5px;". Line height is the font size plus 2, so 14 gives
                // 16px. Padding follows the CSS shorthand order top, right, bottom, left.
                string style =
                    "left:" + NumberExtensions.ToInvariantCultureString(position.X) + "px;" +
                    "top:" + NumberExtensions.ToInvariantCultureString(position.Y) + "px;" +
                    "width:" + NumberExtensions.ToInvariantCultureString(position.W) + "px;" +
                    "height:" + NumberExtensions.ToInvariantCultureString(position.H) + "px;" +
                    "background:" + ColorHelper.ToRgbaString(FieldView.BackgroundColor) + ";" +
                    "color:" + ColorHelper.ToRgbaString(FieldView.ForegroundColor) + ";" +
                    "font-size:" + NumberExtensions.ToInvariantCultureString(FieldView.FontSize) + "px;" +
                    "font-family:" + FieldView.FontName + ";" +
                    "line-height:" + NumberExtensions.ToInvariantCultureString(FieldView.FontSize + 2f) + "px;" +
                    "padding:" + NumberExtensions.ToInvariantCultureString(padding.Top) + "px " +
                    NumberExtensions.ToInvariantCultureString(padding.Right) + "px " +
                    NumberExtensions.ToInvariantCultureString(padding.Bottom) + "px " +
                    NumberExtensions.ToInvariantCultureString(padding.Left) + "px;" +
                    "text-align:" + FieldView.Alignment + ";";

                builder.OpenElement(0, "textarea");
                // The modal opens on focus rather than on a click, and readonly stops the user
                // from typing into the box.
                builder.AddAttribute(1, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, Tapped));
                builder.AddAttribute(2, "style", style);
                builder.AddAttribute(3, "readonly");
                builder.AddAttribute(4, "value", BindConverter.FormatValue(LabelValue));
                // This is the standard Blazor binding pair: a change writes the element's value
                // back into LabelValue, and SetUpdatesAttributeName marks "value" as the attribute
                // the element itself updates.
                builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, value => LabelValue = value, LabelValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(6, CssScope);
                builder.CloseElement();
                // Returning here keeps the SVG markup from also being emitted for a wrapped field.
                return;
            }

            // Sequence numbers continue after the textarea branch so that every source position
            // keeps its own constant number for render diffing.
            builder.OpenElement(7, "svg");
            builder.AddAttribute(8, "x", NumberExtensions.ToInvariantCultureString(position.X));
            builder.AddAttribute(9, "y", NumberExtensions.ToInvariantCultureString(position.Y));
            builder.AddAttribute(10, "width", NumberExtensions.ToInvariantCultureString(position.W));
            builder.AddAttribute(11, "height", NumberExtensions.ToInvariantCultureString(position.H));
            // The pointer cursor appears only when the field is unlocked, in line with Tapped
            // ignoring locked fields.
            builder.AddAttribute(12, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
            builder.AddAttribute(13, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));
            builder.AddAttribute(14, CssScope);

            builder.OpenElement(15, "g");
            builder.AddAttribute(16, CssScope);

            builder.OpenElement(17, "rect");
            builder.AddAttribute(18, "width", "100%");
            builder.AddAttribute(19, "height", "100%");
            // The SVG fill takes only the RGB part as six hex digits. The alpha channel goes
            // separately into fill-opacity.
            builder.AddAttribute(20, "fill", "#" + Client.Core.Helpers.Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
            builder.AddAttribute(21, "fill-opacity", NumberExtensions.ToInvariantCultureString(Client.Core.Helpers.Colors.GetOpacity(FieldView.BackgroundColor)));
            builder.AddAttribute(22, CssScope);
            builder.CloseElement();

            // The label receives the width but no height, so the box height does not constrain the
            // text.
            builder.OpenComponent<SvgLabel>(24);
            builder.AddComponentParameter(25, "Text", LabelValue);
            builder.AddComponentParameter(26, "Align", FieldView.Alignment);
            builder.AddComponentParameter(27, "Padding", padding);
            builder.AddComponentParameter(28, "Width", position.W);
            builder.AddComponentParameter(29, "FontSize", FieldView.FontSize);
            builder.AddComponentParameter(30, "FontName", FieldView.FontName);
            builder.AddComponentParameter(31, "ForegroundColor", FieldView.ForegroundColor);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Every handler added here has a matching removal in Dispose. Without it, the field
            // view would keep calling into a disposed component.
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;
           
            // Fills LabelValue before the first render.
            ApplyValue();
        }

        protected void ApplyValue()
        {
            // A null value or any other value type falls back to an empty label.
            StringValue sv = FieldView.Value as StringValue;

            this.LabelValue = sv?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            // Field view events are not assumed to arrive on the UI thread, so the re-render is
            // run there through Threads.InvokeToUIThread.
            Threads.InvokeToUIThread(() =>
            {
                StateHasChanged();
            });
        }

        protected void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                // The text is refreshed before StateHasChanged so the render sees the new value.
                this.ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            // A locked field ignores taps and focus.
            if (FieldView.IsLocked)
                return;

            DropDownModal.Show(FieldView);
        }

        #region IDisposable Support
        /// <summary>
        /// Mirrors OnInitialized one for one, removing each subscription it added.
        /// </summary>
        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
        #endregion
    }
}
