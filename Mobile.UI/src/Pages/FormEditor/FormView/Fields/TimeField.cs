/*
 * Shows a time value as a tappable SVG box: a background rect plus a Label carrying the value's
 * display text. The field cannot be typed into. A tap either asks the view model to set a value or
 * opens TimeModal for the field. Colour, visibility and lock changes only trigger a re-render,
 * because those properties are read straight from FieldView while building the tree. A value
 * change also refreshes the cached LabelValue first.
 */
using System;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class TimeField : ComponentBase, IDisposable
    {
        /// <summary>
        /// Cached display text, refreshed only by ApplyValue; rendering reads this instead of
        /// FieldView.Value.
        /// </summary>
        private string LabelValue { get; set; }

        [Parameter]
        public FieldOnPageView FieldView { get; set; }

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
            // Values that are null or not DateValue show as an empty label.
            LabelValue = (FieldView.Value as DateValue)?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            // Event handlers may be raised off the UI thread, and StateHasChanged must run on the
            // renderer's dispatcher.
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        protected void OnValueChanged()
        {
            Threads.InvokeToUIThread(() => 
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            // The mousedown handler stays attached while locked, so this check is what blocks
            // interaction; only the pointer cursor is removed in rendering.
            if (FieldView.IsLocked)
            {
                return;
            }
            if (FieldView.ShouldUseCurrent)
            {
                Threads.InvokeToWorkerThread(async () => 
                {
                    // SetValue is called without an argument and is not awaited, so the tap
                    // handler returns at once and any visible change comes back through
                    // OnValueChanged.
                    await FieldView.SetValue();
                });
            }
            else
            {
                // Otherwise the choice is handed to TimeModal, which receives the whole FieldView.
                TimeModal.Show(FieldView);
            }
            
        }

        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (FieldView.IsVisible)
            {
                // The field renders as a nested svg element, so x and y position it inside the
                // enclosing page SVG.
                builder.OpenElement(0, "svg");
                builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
                builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
                builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
                builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));
                builder.AddAttribute(7, "b-vhphmifmk1");

                builder.OpenElement(8, "g");
                builder.AddAttribute(9, "b-vhphmifmk1");

                builder.OpenElement(10, "rect");
                builder.AddAttribute(11, "width", "100%");
                builder.AddAttribute(12, "height", "100%");
                // SVG takes colour and opacity separately: the RGBA background is split into a "#"
                // plus six-digit hex fill and a separate fill-opacity number.
                builder.AddAttribute(13, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
                builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                builder.AddAttribute(15, "b-vhphmifmk1");
                builder.CloseElement();

                builder.AddMarkupContent(16, "\r\n\r\n            ");

                builder.OpenComponent<Label>(17);
                builder.AddComponentParameter(18, "Text", LabelValue);
                builder.AddComponentParameter(19, "Align", FieldView.Alignment);
                builder.AddComponentParameter(20, "Padding", FieldView.Padding);
                // The Label gets the field width so it can place text within the box; the height
                // is not passed.
                builder.AddComponentParameter(21, "Width", FieldView.Position.W);
                builder.AddComponentParameter(22, "FontSize", FieldView.FontSize);
                builder.AddComponentParameter(23, "FontName", FieldView.FontName);
                builder.AddComponentParameter(24, "ForegroundColor", FieldView.ForegroundColor);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

    }
}
