/*
 * Draws a signature field as a positioned SVG box with its background colour, plus either a stored
 * signature image or vector strokes. ApplyValue picks one source: if the value has a FileId, the
 * image path is used and the shapes are cleared; otherwise the shapes are built from the field
 * view at its scale ratio. OnInitialized subscribes to the field view's events and runs
 * ApplyValue; a value change reruns it on the UI thread, and other changes only re-render. Tapping
 * an unlocked field opens the signature modal, and Dispose removes the five handlers.
 */
using Client.Core.BusinessLayer.FormLayer.Drawing;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;
using System;
using System.Collections.Generic;


namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class SignatureField : ComponentBase, IDisposable
    {
        /// <summary>
        /// The sequence numbers are fixed per node, so the image (16 to 21) and the shape renderer
        /// (22 to 23) never share numbers even though only one of them is drawn at a time.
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
                // Locked fields lose the pointer cursor, which matches the early return in Tapped.
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Tapped));

                {
                    builder.OpenElement(8, "g");
                    {
                        builder.OpenElement(10, "rect");
                        builder.AddAttribute(11, "width", "100%");
                        builder.AddAttribute(12, "height", "100%");
                        // The colour is split into a 6-digit hex fill and a separate fill-opacity
                        // taken from its alpha channel.
                        builder.AddAttribute(13, "fill", $"#{Colors.RGBATo6DigitHex(FieldView.BackgroundColor)}");
                        builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                        builder.CloseElement();

                        // The stored image takes precedence, and ApplyValue always nulls one of
                        // the two sources, so at most one branch draws; when neither is set, only
                        // the background rect shows.
                        if (imageLocation != null)
                        {
                            builder.OpenComponent<Mobile.UI.Components.SVG.Image>(16);
                            builder.AddComponentParameter(17, nameof(Image.ImageLocation), imageLocation);
                            builder.AddComponentParameter(18, nameof(Image.Padding), FieldView.Padding);
                            builder.AddComponentParameter(19, nameof(Image.Width), FieldView.Position.W);
                            builder.AddComponentParameter(20, nameof(Image.Height), FieldView.Position.H);
                            builder.AddComponentParameter(21, nameof(Image.Align), FieldView.Alignment);
                            builder.CloseComponent();
                        }
                        else if (shapes != null)
                        {
                            // The strokes draw inside the group, on top of the background rect.
                            builder.OpenComponent<ShapeRenderer>(22);
                            builder.AddComponentParameter(23, nameof(ShapeRenderer.Shapes), shapes);
                            builder.CloseComponent();
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Holds the path of the stored signature file, which is set only when the value has a
        /// FileId.
        /// </summary>
        private string imageLocation { get; set; }

        /// <summary>
        /// Holds the strokes to draw when no stored file exists, and is null whenever imageLocation
        /// is set.
        /// </summary>
        private IEnumerable<Shape> shapes { get; set;}

        /// <summary>
        /// This must be assigned before OnInitialized dereferences it to subscribe.
        /// </summary>
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override void OnInitialized()
        {
            // The same method groups are removed in Dispose, and the pairs must match for removal
            // to succeed.
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        /// <summary>
        /// Value is expected to be a SignatureValue here, since FileId is read from the cast result
        /// directly.
        /// </summary>
        protected void ApplyValue()
        {
            var signatureValue = FieldView.Value as SignatureValue;

            if(signatureValue.FileId != null)
            {
                imageLocation = signatureValue.FilePath;
                // Clearing the shapes keeps the two sources exclusive if the value switches from
                // strokes to a saved file.
                shapes = null;
            }
            else
            {
                imageLocation = null;
                // The strokes are rebuilt from the whole field view at its current ScaleRatio, so
                // they follow both the value and the field's scale.
                shapes = SignatureDrawing.GetDrawingLines(FieldView, FieldView.ScaleRatio);
            }
        }

        protected void StateHasChangedUIThread()
        {
            // Change events may come from a non-UI thread, and rendering must happen on the UI
            // thread.
            Threads.InvokeToUIThread(new Action(() =>
            {
                StateHasChanged();
            }));
        }

        protected void OnValueChanged()
        {
            // Recomputing and rendering happen together on the UI thread, so a render never sees
            // one source updated and the other stale.
            Threads.InvokeToUIThread(new Action(() =>
            {
                ApplyValue();
                StateHasChanged();
            }));
        }

        protected void Tapped()
        {
            // A locked field ignores taps, so the signature cannot be edited from here.
            if (FieldView.IsLocked)
                return;

            SignatureModal.Show(FieldView);

        }

        /// <summary>
        /// This removes every handler that OnInitialized added, so the field view no longer
        /// references this component.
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
