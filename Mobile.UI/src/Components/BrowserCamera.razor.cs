/*
 * Shows a live camera feed in a modal through a JavaScript camera object and returns a photo as a
 * JPEG file. CapturePhotoAsync opens the modal with two callbacks bound to a TaskCompletionSource,
 * so the caller awaits a file from the shutter or null from cancel. On the first render the
 * component initializes the script camera with the video element, reads the selected device and
 * the device list, then re-renders. After that re-render the switch button appears when more than
 * one camera is listed. Disposal stops the script camera.
 */
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using System.Collections.Generic;

namespace Mobile.UI.Components
{
    public class BrowserCamera : ComponentBase, IAsyncDisposable
    {
        [Parameter]
        public ModalInstance Instance { get; set; }

        [Parameter]
        public Action<FileFromPicker> OnCapture { get; set; }

        [Parameter]
        public Action OnCancel { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private ModalService modalService { get; set; }

        /// <summary>
        /// Starts empty, so the first render shows the spacer instead of the switch button until
        /// the script reports its cameras.
        /// </summary>
        private List<Camera> cameras = new();
        private bool loading;
        private ElementReference videoElement;
        private IJSObjectReference jsCamera;
        private string selectedCameraId;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "browser-camera");

            builder.OpenElement(2, "video");
            // The element reference is only valid after rendering, which is why the camera is
            // initialized in OnAfterRenderAsync.
            builder.AddElementReferenceCapture(3, reference => videoElement = reference);
            builder.AddContent(4, "Video stream not available.");
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "button-wrapper");
            if (cameras.Count > 1)
            {
                builder.OpenComponent<MudBlazor.MudIconButton>(7);
                builder.AddComponentParameter(8, "Color", MudBlazor.Color.Inherit);
                builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchCamera));
                builder.AddComponentParameter(10, "Icon", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M16,7h-1l-1-1h-4L9,7H8C6.9,7,6,7.9,6,9v6c0,1.1,0.9,2,2,2h8c1.1,0,2-0.9,2-2V9C18,7.9,17.1,7,16,7z M12,14 c-1.1,0-2-0.9-2-2c0-1.1,0.9-2,2-2s2,0.9,2,2C14,13.1,13.1,14,12,14z\"/><path d=\"M8.57,0.51l4.48,4.48V2.04c4.72,0.47,8.48,4.23,8.95,8.95c0,0,2,0,2,0C23.34,3.02,15.49-1.59,8.57,0.51z\"/><path d=\"M10.95,21.96C6.23,21.49,2.47,17.73,2,13.01c0,0-2,0-2,0c0.66,7.97,8.51,12.58,15.43,10.48l-4.48-4.48V21.96z\"/></g></g>");
                builder.CloseComponent();
            }
            else
            {
                // The spacer keeps the shutter and cancel buttons in the same place when switching
                // is not offered.
                builder.AddMarkupContent(11, "<div style=\"width:48px;\"></div>");
            }

            builder.OpenComponent<MudBlazor.MudIconButton>(12);
            builder.AddComponentParameter(13, "Color", MudBlazor.Color.Inherit);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShutterClicked));
            builder.AddComponentParameter(15, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><circle cx=\"12\" cy=\"12\" r=\"3.2\"/><path d=\"M9 2L7.17 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2h-3.17L15 2H9zm3 15c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5z\"/>");
            builder.CloseComponent();

            builder.OpenComponent<MudBlazor.MudIconButton>(16);
            builder.AddComponentParameter(17, "Color", MudBlazor.Color.Inherit);
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
            builder.AddComponentParameter(19, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                jsCamera = await JS.InvokeAsync<IJSObjectReference>("initalizeCamera", videoElement);
                selectedCameraId = await jsCamera.InvokeAsync<string>("getSelectedDeviceId");
                cameras = await jsCamera.InvokeAsync<List<Camera>>("getCameras");
                // OnAfterRenderAsync does not re-render by itself, so this call is needed to show
                // the loaded camera list.
                StateHasChanged();
            }
        }

        public async Task SwitchCamera()
        {
            // Cycles through the list. For example, with 3 cameras and the selected one at index
            // 2, 2+1=3 ≥ 3 wraps to cameras[0]. If the selected id is not listed, FindIndex gives
            // -1, so index 0 is chosen.
            var index = cameras.FindIndex(x => x.DeviceId == selectedCameraId);
            selectedCameraId = (index + 1) >= cameras.Count ? cameras[0].DeviceId : cameras[index + 1].DeviceId;
            await jsCamera.InvokeVoidAsync("setDevice", selectedCameraId);
        }

        public static Task<FileFromPicker> CapturePhotoAsync()
        {
            // Only one of the two callbacks completes the task: shutter with the file, cancel with
            // null.
            var tcs = new TaskCompletionSource<FileFromPicker>();
            Action<FileFromPicker> OnCaptureTaskComplete = (FileFromPicker fileFromPicker) =>
            {
                tcs.SetResult(fileFromPicker);
            };

            Action OnCancelTaskComplete = () =>
            {
                tcs.SetResult(null);
            };

            // The keys use nameof so they match the OnCapture and OnCancel parameter names.
            Services.Get<ModalService>().Show(
                typeof(BrowserCamera),
                new Dictionary<string, object>() { { nameof(OnCapture), OnCaptureTaskComplete }, { nameof(OnCancel), OnCancelTaskComplete } });

            return tcs.Task;
        }

        private void CancelClicked()
        {
            modalService.Close(Instance);
            // The modal is closed before null is signalled, so an awaiting caller resumes with the
            // modal already gone.
            OnCancel?.Invoke();
        }

        private async Task ShutterClicked()
        {
            var base64 = await jsCamera.InvokeAsync<string>("capture");
            // Keeps only the text after the first comma and decodes it as base64; the file is
            // given a random GUID name ending in .jpg.
            var filebase64 = base64.Split(',')[1];
            var file = new FileFromPicker($"{Guid.NewGuid()}.jpg", Convert.FromBase64String(filebase64));
            // Closing comes before the callback, so the awaiting caller gets the file after the
            // modal is gone.
            modalService.Close(Instance);
            OnCapture?.Invoke(file);
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            // Stops the camera only if initialization got as far as creating the script object.
            if (jsCamera is not null)
            {
                await jsCamera.InvokeVoidAsync("stop");
            }
        }

        /// <summary>
        /// Shape of each entry returned by getCameras; DeviceId is compared with the id from
        /// getSelectedDeviceId and passed to setDevice.
        /// </summary>
        private class Camera
        {
            public string DeviceId { get; set; }
            public string FriendlyName { get; set; }
        }
    }
}
