/*
 * Shows an e-signature field as a positioned SVG box with a filled background. It adds an image of
 * the signature file when the field's ESignValue carries both a file id and a file path.
 * OnInitialized subscribes to the field view's value, color, visibility and lock events, and
 * Dispose removes them. Each event re-renders on the UI thread, and a value change recomputes
 * imageLocation first. Pressing an unlocked field calls TapESignField on a worker thread and hands
 * it a callback that opens ESignModal.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.Editors;
using System;
using SvgImage = Mobile.UI.Components.SVG.Image;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class ESignField : ComponentBase, IDisposable
    {
        const string CssScope = "b-yw7zltxiuz";

        /// <summary>
        /// Path of the signature image to draw. Null means only the background rectangle is
        /// rendered.
        /// </summary>
        string? imageLocation { get; set; }

        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!FieldView.IsVisible)
                return;

            var position = FieldView.Position;

            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "x", NumberExtensions.ToInvariantCultureString(position.X));
            builder.AddAttribute(2, "y", NumberExtensions.ToInvariantCultureString(position.Y));
            builder.AddAttribute(3, "width", NumberExtensions.ToInvariantCultureString(position.W));
            builder.AddAttribute(4, "height", NumberExtensions.ToInvariantCultureString(position.H));
            // The pointer cursor appears only when the field is unlocked, since Tapped does
            // nothing for locked fields.
            builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
            builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));
            builder.AddAttribute(7, CssScope);

            builder.OpenElement(8, "g");
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "rect");
            builder.AddAttribute(11, "width", "100%");
            builder.AddAttribute(12, "height", "100%");
            // The fill takes six hex digits of RGB, and the alpha channel is applied through
            // fill-opacity.
            builder.AddAttribute(13, "fill", "#" + Client.Core.Helpers.Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
            builder.AddAttribute(14, "fill-opacity", NumberExtensions.ToInvariantCultureString(Client.Core.Helpers.Colors.GetOpacity(FieldView.BackgroundColor)));
            builder.AddAttribute(15, CssScope);
            builder.CloseElement();

            // The image component is added only when ApplyValue found a usable file.
            if (imageLocation != null)
            {
                builder.OpenComponent<SvgImage>(16);
                builder.AddComponentParameter(17, "ImageLocation", imageLocation);
                builder.AddComponentParameter(18, "Padding", FieldView.Padding);
                builder.AddComponentParameter(19, "Width", position.W);
                // Unlike the text labels, the image gets both width and height, so it can be
                // fitted inside the box.
                builder.AddComponentParameter(20, "Height", position.H);
                builder.AddComponentParameter(21, "Align", FieldView.Alignment);
                builder.CloseComponent();
            }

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
            ApplyValue();
        }

        protected void ApplyValue()
        {
            // Both FileId and FilePath must be non-null. For example, a value with a path but no
            // file id shows no image.
            var value = (FieldView.Value as ESignValue);

            if ((value.FileId != null) && (value.FilePath != null))            
                imageLocation = value.FilePath;           
            else
                imageLocation = null;
        }

        protected void StateHasChangedUIThread()
        {
            // Field view events are not assumed to arrive on the UI thread, so the re-render is
            // run there.
            Threads.InvokeToUIThread(() =>
            {
                StateHasChanged();
            });
        }

        protected void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                // imageLocation is recomputed before rendering so the new signature appears in the
                // same pass.
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            if (FieldView.IsLocked)
                return;

            // The tap handling runs on a worker thread, and the modal opens only through the
            // callback given to TapESignField. Whether and when it opens is therefore left to that
            // view model call.
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.FieldValueViewModel.TapESignField(() =>
                {
                    ESignModal.Show(FieldView);
                });
            });
        }

        #region IDisposable Support
        /// <summary>
        /// Removes exactly the handlers that OnInitialized added.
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
