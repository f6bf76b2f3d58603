/*
 * Draws a form field as a positioned SVG box with its background colour and a text label that
 * shows the GPS value's display text. OnInitialized subscribes to the field view's change events
 * and sets the label text synchronously. A value change recomputes the text on the UI thread and
 * re-renders, while colour, visibility and lock changes only re-render. A mouse-down on an
 * unlocked field opens the map modal when the field requires a map image, and the text modal
 * otherwise; Dispose removes the five handlers.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;
using System;


namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class LocationTextField : ComponentBase, IDisposable
    {
        /// <summary>
        /// The sequence numbers are fixed per node so that Blazor's diff can match them across
        /// renders, and a hidden field renders nothing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (FieldView.IsVisible)
            {
                builder.OpenElement(0, "svg");
                builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
                builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
                builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
                builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
                // Only unlocked fields get a pointer cursor, because Tapped returns early for
                // locked ones.
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Tapped));
                {
                    builder.OpenElement(8, "g");
                    {
                        builder.OpenElement(10, "rect");
                        builder.AddAttribute(11, "width", "100%");
                        builder.AddAttribute(12, "height", "100%");
                        // The hex part of the colour becomes the fill and its alpha becomes
                        // fill-opacity, since the two are separate SVG attributes.
                        builder.AddAttribute(13, "fill", $"#{Colors.RGBATo6DigitHex(FieldView.BackgroundColor)}");
                        builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                        builder.CloseElement();

                        // This whitespace markup adds a text node between the rect and the label
                        // but draws nothing.
                        builder.AddMarkupContent(16, "\r\n\r\n            ");

                        builder.OpenComponent<Mobile.UI.Components.SVG.Label>(17);
                        // LabelValue is never null here, because ApplyValue sets it to an empty
                        // string when there is no GPS value.
                        builder.AddComponentParameter(18, nameof(Label.Text), LabelValue);
                        builder.AddComponentParameter(19, nameof(Label.Align), FieldView.Alignment);
                        builder.AddComponentParameter(20, nameof(Label.Padding), FieldView.Padding);
                        // Only the width is passed, while the label's position comes from the
                        // enclosing svg's x and y.
                        builder.AddComponentParameter(21, nameof(Label.Width), FieldView.Position.W);
                        builder.AddComponentParameter(22, nameof(Label.FontSize), FieldView.FontSize);
                        builder.AddComponentParameter(23, nameof(Label.FontName), FieldView.FontName);
                        builder.AddComponentParameter(24, nameof(Label.ForegroundColor), FieldView.ForegroundColor);
                        builder.CloseComponent();

                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Holds the text shown in the label, which is recomputed only by ApplyValue.
        /// </summary>
        private string LabelValue { get; set; }

        /// <summary>
        /// This must be set before OnInitialized, which subscribes to its events at once.
        /// </summary>
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override void OnInitialized()
        {
            // The handlers here and in Dispose must stay paired, because removing a delegate
            // matches by equality.
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        /// <summary>
        /// This works synchronously because DisplayText is a plain property, unlike the awaited
        /// file path in the map field.
        /// </summary>
        protected void ApplyValue()
        {
            var gpsValue = FieldView.Value as GpsValue;
            // A null value or a non-GPS value produces an empty label.
            LabelValue = gpsValue == null ? "" : gpsValue.DisplayText;
        }

        protected void StateHasChangedUIThread()
        {
            // The field view's events may arrive on another thread, and StateHasChanged has to run
            // on the UI thread.
            Threads.InvokeToUIThread(new Action(() =>
            {
                StateHasChanged();
            }));
        }
        protected void OnValueChanged()
        {
            // The text is recomputed and the component re-rendered in one UI-thread step, so the
            // render always sees the new LabelValue.
            Threads.InvokeToUIThread(new Action(() =>
            {
                ApplyValue();
                StateHasChanged();
            }));
        }

        protected void Tapped()
        {
            if (FieldView.IsLocked)
                return;

            // Only an explicit true selects the map modal, so false, or no value, falls through to
            // the text modal.
            if (FieldView.FieldValueViewModel.Field.RequireMapImage == true)
                LocationMapModal.Show(FieldView);
            else
                LocationTextModal.Show(FieldView);
        }

        /// <summary>
        /// This undoes each subscription made in OnInitialized, so the component is not kept alive
        /// or re-rendered after disposal.
        /// </summary>
        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
