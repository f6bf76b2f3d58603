/*
 * Draws a sketch field as a positioned SVG box with its background colour and up to two stacked
 * images: a background picture and a drawing layer over it. ApplyValue reads both paths from the
 * sketch value, and either path stays null when its file id is missing. OnInitialized subscribes
 * to the field view's change events and applies the value; value changes reapply it on the UI
 * thread and re-render, while colour, visibility and lock changes only re-render. Tapping an
 * unlocked field opens the sketch modal, and Dispose removes the five handlers.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors.Sketch;
using System;


namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class SketchField : ComponentBase, IDisposable
    {
        /// <summary>
        /// The sequence numbers are fixed so that Blazor's diff can match nodes; the two Image
        /// components use separate ranges (16 to 22 and 23 to 29) so that each keeps its own
        /// identity.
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
                // A pointer cursor appears only when the field can be tapped, because Tapped
                // returns early for locked fields.
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Tapped));
                {
                    builder.OpenElement(8, "g");
                    {
                        builder.OpenElement(10, "rect");
                        builder.AddAttribute(11, "width", "100%");
                        builder.AddAttribute(12, "height", "100%");
                        // The hex part of the colour gives the fill and the alpha gives
                        // fill-opacity, because SVG sets them separately.
                        builder.AddAttribute(13, "fill", $"#{Colors.RGBATo6DigitHex(FieldView.BackgroundColor)}");
                        builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                        builder.CloseElement();

                        // The background is emitted first so that it paints under the drawing
                        // layer, because SVG draws later siblings on top.
                        if (backgroundImageLocation != null)
                        {
                            builder.OpenComponent<Mobile.UI.Components.SVG.Image>(16);
                            builder.AddComponentParameter(17, nameof(Image.ImageLocation), backgroundImageLocation);
                            // Upscale is true for both layers, and they share the same padding,
                            // size and alignment, so a drawing made over the picture stays lined
                            // up with it.
                            builder.AddComponentParameter(18, nameof(Image.Upscale), true);
                            builder.AddComponentParameter(19, nameof(Image.Padding), FieldView.Padding);
                            builder.AddComponentParameter(20, nameof(Image.Width), FieldView.Position.W);
                            builder.AddComponentParameter(21, nameof(Image.Height), FieldView.Position.H);
                            builder.AddComponentParameter(22, nameof(Image.Align), FieldView.Alignment);
                            builder.CloseComponent();
                        }
                        // This check is independent of the one above, so a sketch can show the
                        // drawing alone, the background alone, both, or neither.
                        if (drawImageLocation != null)
                        {
                            builder.OpenComponent<Mobile.UI.Components.SVG.Image>(23);
                            builder.AddComponentParameter(24, nameof(Image.ImageLocation), drawImageLocation);
                            builder.AddComponentParameter(25, nameof(Image.Upscale), true);
                            builder.AddComponentParameter(26, nameof(Image.Padding), FieldView.Padding);
                            builder.AddComponentParameter(27, nameof(Image.Width), FieldView.Position.W);
                            builder.AddComponentParameter(28, nameof(Image.Height), FieldView.Position.H);
                            builder.AddComponentParameter(29, nameof(Image.Align), FieldView.Alignment);
                            builder.CloseComponent();
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Holds the path of the background picture, or null when the value has no FileId.
        /// </summary>
        private string backgroundImageLocation { get; set; }
        /// <summary>
        /// Holds the path of the drawn overlay, or null when the value has no DrawFileId.
        /// </summary>
        private string drawImageLocation { get; set; }


        /// <summary>
        /// This must be set before OnInitialized, which subscribes to its events immediately.
        /// </summary>
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override void OnInitialized()
        {
            // Each subscription here has a matching removal in Dispose, and removal works only
            // with the same method group.
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        protected void ApplyValue()
        {
            // Value is expected to be a SketchValue, since its members are read from the cast
            // result directly.
            var sketchValue = FieldView.Value as SketchValue;
            // The null checks look at the file ids rather than the paths, so a missing id hides
            // its layer whatever the path property would return.
            backgroundImageLocation = sketchValue.FileId == null ? null :
                sketchValue.AttachmentFullFilePath;
            drawImageLocation = sketchValue.DrawFileId == null ? null :
                sketchValue.DrawAttachmentFullFilePath;

        }

        protected void StateHasChangedUIThread()
        {
            // Events from the field view may fire on another thread, and the re-render has to run
            // on the UI thread.
            Threads.InvokeToUIThread(new Action(() =>
            {
                StateHasChanged();
            }));
        }
        protected void OnValueChanged()
        {
            // The layer paths are updated before the render in one UI-thread step, so both images
            // reflect the same value.
            Threads.InvokeToUIThread(new Action(() =>
            {
                ApplyValue();
                StateHasChanged();
            }));
        }

        protected void Tapped()
        {
            // A locked field ignores taps, so the sketch modal is never opened for it.
            if (FieldView.IsLocked)
                return;

            SketchModal.Show(FieldView);

        }

        /// <summary>
        /// This removes all five handlers added in OnInitialized, so the field view stops calling
        /// into a disposed component.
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
