/*
 * Places an image inside an SVG through a foreignObject sized to the area left after Padding.
 * OnParametersSet computes the offset and the inner size on each parameter change, and
 * BuildRenderTree writes them onto the foreignObject. The foreignObject holds a full-size div with
 * a StreamedImage inside. Upscale decides whether the image is stretched to fit that area or only
 * limited by it.
 */
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;

namespace Mobile.UI.Components.SVG
{
    public class Image : ComponentBase
    {
        private float paddedH;
        private float paddedW;

        private float offsetX;
        private float offsetY;

        [Parameter]
        public string ImageLocation { get; set; }

        [Parameter]
        public string Align { get; set; }

        [Parameter]
        public ThicknessF Padding { get; set; }

        [Parameter]
        public float Width { get; set; }

        [Parameter]
        public float Height { get; set; }

        [Parameter]
        public bool Upscale { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only 'center', in any letter case, counts; null or any other value gives top-left
            // placement.
            bool centered = Align?.ToLower() == "center";

            builder.OpenElement(0, "svg");
            builder.OpenElement(1, "foreignObject");
            builder.AddAttribute(2, "x", offsetX.ToInvariantCultureString());
            builder.AddAttribute(3, "y", offsetY.ToInvariantCultureString());
            builder.AddAttribute(4, "width", paddedW.ToInvariantCultureString());
            builder.AddAttribute(5, "height", paddedH.ToInvariantCultureString());

            builder.OpenElement(6, "div");
            // With Upscale, the Style sent to StreamedImage sizes it to 100% with object-fit
            // contain, so the image grows or shrinks to fit while keeping its proportions.
            if (Upscale)
            {
                builder.AddAttribute(7, "style", "width:100%;height:100%;");
                // The two branches use different sequence numbers, so toggling Upscale replaces
                // the StreamedImage instead of reusing it.
                builder.OpenComponent<StreamedImage>(8);
                builder.AddComponentParameter(9, "ImageLocation", ImageLocation);
                builder.AddComponentParameter(10, "Style", centered
                    ? "width:100%;height:100%;object-fit:contain;object-position:center;"
                    : "width:100%;height:100%;object-fit:contain;object-position:top left;");
                builder.CloseComponent();
            }
            else
            {
                // Without Upscale the image is only capped at 100% of the area, so a smaller image
                // keeps its natural size; centring then comes from flex on the wrapper div.
                builder.AddAttribute(11, "style", "width:100%;height:100%;" + (centered ? "display:flex;justify-content:center;align-items:center;" : ""));
                builder.OpenComponent<StreamedImage>(12);
                builder.AddComponentParameter(13, "ImageLocation", ImageLocation);
                builder.AddComponentParameter(14, "Style", "max-width:100%;max-height:100%;");
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            paddedH = Height;
            paddedW = Width;

            offsetX = 0;
            offsetY = 0;

            // With Padding null the image fills Width by Height from 0,0. Otherwise, e.g. Width
            // 100, Height 60, padding 10 left and right and 5 top and bottom, the result is x 10,
            // y 5, width 80 and height 50.
            if (Padding != null)
            {
                offsetX += Padding.Left;
                offsetY += Padding.Top;

                paddedW = Width - Padding.Left - Padding.Right;
                paddedH = Height - Padding.Top - Padding.Bottom;
            }
        }
    }
}
