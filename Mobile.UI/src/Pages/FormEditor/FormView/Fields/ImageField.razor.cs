/*
 * Renders an image form field as a nested SVG block positioned from FieldView. The block holds a
 * background rectangle and, once a file path is known, an SVG Image component drawn inside it.
 * ApplyValue resolves the path from an ImageValue, once at start-up and again whenever FieldView
 * raises OnValueChanged. The other FieldView change events only queue a re-render on the UI
 * thread. Tapping an unlocked field opens the image picker, whose callbacks hand the result to the
 * field's value view model, and Dispose detaches the handlers that OnInitializedAsync attached.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.UI.Common;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;

#nullable disable

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class ImageField : ComponentBase, IDisposable
    {
        [Inject] FileManager fileManager { get; set; }

        [Parameter] public FieldOnPageView FieldView { get; set; }

        private string imageLocation { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A hidden field renders no markup at all, so it takes no space and cannot be tapped.
            if (FieldView.IsVisible)
            {
                builder.OpenElement(0, "svg");
                // Values go through ToInvariantCultureString so a fractional coordinate such as
                // 12.5 is written with a dot whatever the device culture is.
                builder.AddAttribute(1, "x", FieldView.Position.X.ToInvariantCultureString());
                builder.AddAttribute(2, "y", FieldView.Position.Y.ToInvariantCultureString());
                builder.AddAttribute(3, "width", FieldView.Position.W.ToInvariantCultureString());
                builder.AddAttribute(4, "height", FieldView.Position.H.ToInvariantCultureString());
                // Locked fields lose the pointer cursor, and Tapped checks IsLocked again, so a
                // locked field also ignores taps.
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));

                builder.OpenElement(8, "g");

                builder.OpenElement(10, "rect");
                builder.AddAttribute(11, "width", "100%");
                builder.AddAttribute(12, "height", "100%");
                // The RGBA background is split into a hex fill with a '#' prefix and a separate
                // fill-opacity value.
                builder.AddAttribute(13, "fill", "#" + Colors.RGBATo6DigitHex(FieldView.BackgroundColor));
                builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                builder.CloseElement();

                // This stays null until ApplyValue has resolved a path, or whenever the value is
                // not an ImageValue; in those cases only the background rectangle is drawn.
                if (imageLocation != null)
                {
                    builder.OpenComponent<Mobile.UI.Components.SVG.Image>(16);
                    builder.AddComponentParameter(17, "ImageLocation", imageLocation);
                    builder.AddComponentParameter(18, "Padding", FieldView.Padding);
                    builder.AddComponentParameter(19, "Width", FieldView.Position.W);
                    builder.AddComponentParameter(20, "Height", FieldView.Position.H);
                    builder.AddComponentParameter(21, "Align", FieldView.Alignment);
                    builder.CloseComponent();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Blazor renders once while ApplyValue is still pending, so the field first appears with
        /// its background only and shows the image after the path resolves.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;
            await ApplyValue();
        }

        protected async Task ApplyValue()
        {
            if (FieldView.Value is ImageValue imageValue)
            {
                imageLocation = await imageValue.GetFilePath();
            }
            else
            {
                imageLocation = null;
            }
        }

        protected void StateHasChangedUIThread()
        {
            // FieldView handlers go through the UI thread so StateHasChanged runs on the
            // renderer's thread, whichever thread raised the event.
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        protected void OnValueChanged()
        {
            // The path is resolved and the re-render queued in the same UI-thread callback, so the
            // render sees the new imageLocation.
            Threads.InvokeToUIThread(async () =>
            {
                await ApplyValue();
                StateHasChanged();
            });
        }

        protected async Task Tapped()
        {
            if (!FieldView.IsLocked)
            {
                var file = (FieldView.Value as ImageValue);
                // The second argument is true only when the current value is an ImageValue with a
                // FileId; FromPicker and FromCamera are the two callbacks the picker may invoke.
                await ImagePickerHelper.ShowImagePicker(FromPicker, file != null && file.FileId != null, FromCamera);
            }
        }

        private void FromPicker(FileFromPicker result, bool imageFromCamera)
        {
            ImagePickerHelper.OnSelectImageFieldFile(
                FieldView.FieldValueViewModel,
                result,
                async (file) => { await FieldView.FieldValueViewModel.SetImageValue(file); },
                 imageFromCamera
                );
        }

        private void FromCamera()
        {
            // SendToCalc is awaited on a worker thread with a null argument, off the UI thread.
            Threads.InvokeToWorkerThread(async () => await FieldView.FieldValueViewModel.SendToCalc(null));
        }

        public void Dispose()
        {
            // Removes exactly the handlers added in OnInitializedAsync; without this, FieldView
            // would keep the component reachable and keep requesting renders after disposal.
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
