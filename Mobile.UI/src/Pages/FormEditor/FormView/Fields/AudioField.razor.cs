/*
 * Draws an audio field as an svg box at the field's position, labelled with the recording's
 * duration and name, and opens the audio modal on press. ApplyValue builds the label once at
 * initialization and again on each value-changed event. The other field view events only
 * re-render, since BuildRenderTree reads those values straight from FieldView. Handlers run
 * through Threads.InvokeToUIThread, and Dispose detaches every handler OnInitialized attaches.
 */
using System;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class AudioField : ComponentBase, IDisposable
    {
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        string LabelValue { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A hidden field emits no markup at all, not even its box, so it also cannot receive
            // presses.
            if (!FieldView.IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
            builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
            builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
            builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
            // Presses are wired whether or not the field is locked; the lock only drops the
            // pointer cursor here and is checked again in Tapped.
            builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
            builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));

            builder.OpenElement(7, "g");

            builder.OpenElement(8, "rect");
            builder.AddAttribute(9, "width", "100%");
            builder.AddAttribute(10, "height", "100%");
            builder.AddAttribute(11, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
            // The colour's alpha goes in a separate fill-opacity because the fill receives only
            // six hex digits.
            builder.AddAttribute(12, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
            builder.CloseElement();

            builder.OpenComponent<Components.SVG.Label>(13);
            builder.AddComponentParameter(14, "Text", LabelValue);
            builder.AddComponentParameter(15, "Align", FieldView.Alignment);
            builder.AddComponentParameter(16, "Padding", FieldView.Padding);
            builder.AddComponentParameter(17, "Width", FieldView.Position.W);
            builder.AddComponentParameter(18, "FontSize", FieldView.FontSize);
            builder.AddComponentParameter(19, "FontName", FieldView.FontName);
            builder.AddComponentParameter(20, "ForegroundColor", FieldView.ForegroundColor);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        #region Lifecycle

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
            var value = FieldView.Value as AudioValue;

            string fileName = value?.Name ?? "";
            string length = $"{ConvertSecondsToTime(value?.Length ?? 0)}";

            // A value without a Name leaves the label empty even if it has a length; otherwise,
            // for Length 65 and Name "memo", the label reads "1:05 - memo".
            LabelValue = value?.Name is not null ? length + " - " + fileName : "";
        }

        private static string ConvertSecondsToTime(double seconds)
        {
            // Fractions are dropped, not rounded: 125.7 s gives minutes 2 and seconds floor(5.7) =
            // 5, so "2:05".
            var minutes = Math.Floor(seconds / 60);
            var remainingseconds = Math.Floor(seconds % 60);
            // The seconds always take two digits, as in the dialog: 65 s shows "1:05", 120 s "2:00".
            var secondsString = $"{remainingseconds:00}";

            return $"{minutes}:{secondsString}";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => { StateHasChanged(); });
        }

        /// <summary>
        /// Binding to content change event
        /// </summary>
        protected void OnValueChanged()
        {
            // Recomputing the label and re-rendering in the same UI-thread callback makes the
            // render see the new LabelValue.
            Threads.InvokeToUIThread(() =>
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            // Opens the modal unless the field is both locked and has no recording name, so a
            // locked field that holds a recording still opens it.
            if (((AudioValue)FieldView.Value).Name is null && FieldView.IsLocked)
            {
                return;
            }

            Editors.AudioModal.AudioModalUtility.Show(FieldView);
        }

        #endregion

        /// <summary>
        /// Cleanup on dispose
        /// </summary>
        public void Dispose()
        {
            // These must match the subscriptions in OnInitialized one for one; a handler left
            // attached keeps this component reachable from the field view and keeps being invoked
            // after the component is removed.
            FieldView.OnValueChanged -= OnValueChanged;

            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;

            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
