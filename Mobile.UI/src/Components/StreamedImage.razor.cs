/*
 * Renders an img with a per-instance id that first shows LoadingSrc. Whenever ImageLocation
 * changes to a non-empty value, the id, location and JS runtime are queued with
 * StreamedImageHelper. On disposal, the work for that id is cancelled.
 */
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Mobile.UI.Components
{
    public class StreamedImage : ComponentBase, IDisposable
    {
        [Inject]
        IJSRuntime JS { get; set; }

        [Inject]
        FileManager fileManager { get; set; }

        [Parameter]
        public string ImageLocation { get; set; }

        [Parameter]
        public string Style { get; set; }

        [Parameter]
        public string LoadingSrc { get; set; }

        private string _elementId;
        private string _imageLocation;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "img");
            __builder.AddAttribute(1, "id", _elementId);
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, "src", LoadingSrc);
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // A new Guid gives each instance a distinct element id, which also keys the queue and
            // Cancel.
            _elementId = Guid.NewGuid().ToString();
        }

        protected override void OnParametersSet()
        {
            // Re-renders with an unchanged location queue nothing. A change to null or empty is
            // stored but queues nothing.
            if (_imageLocation != ImageLocation)
            {
                _imageLocation = ImageLocation;
                SetImageStream();
            }
        }

        private void SetImageStream()
        {
            if (!string.IsNullOrEmpty(_imageLocation))
            {
                StreamedImageHelper.QueueImage(_elementId,_imageLocation,JS);
            }
        }

        public void Dispose()
        {
            // Cancels by element id, using the same key that QueueImage received.
            StreamedImageHelper.Cancel(_elementId);
        }
    }
}
