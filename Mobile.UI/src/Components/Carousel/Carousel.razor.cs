/*
 * Renders a slide carousel as plain markup and hands its movement to a JavaScript module. The
 * render tree builds a track list holding the caller's slides, a pair of arrow controls and one
 * bullet per ItemCount. After the first render the component imports ./carousel/carousel.js and
 * calls its initialize function with a .NET reference to itself, the '.glide' selector and
 * AutoPlay. The markup has to exist before initialize runs, which is why the call waits for
 * OnAfterRenderAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Mobile.UI.Components.Carousel
{
    public class Carousel : ComponentBase
    {
        /// <summary>
        /// SVG path markup passed to MudIconButton as its Icon; the next-arrow constant is used the
        /// same way.
        /// </summary>
        private const string PreviousIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.41 16.59L10.83 12l4.58-4.59L14 6l-6 6 6 6 1.41-1.41z\"/>";
        private const string NextIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M8.59 16.59L13.17 12 8.59 7.41 10 6l6 6-6 6-1.41-1.41z\"/>";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public int ItemCount { get; set; }

        /// <summary>
        /// Passed unchanged to initialize; a null value is sent to the script as a JSON null.
        /// </summary>
        [Parameter]
        public int? AutoPlay { get; set; }

        /// <summary>
        /// Set once on the first render and kept so the module instance stays referenced by the
        /// component.
        /// </summary>
        private IJSObjectReference _module;
        /// <summary>
        /// Created on the first render and handed to the script so it can call JSInvokable methods
        /// such as OnRunAfter on this exact instance.
        /// </summary>
        DotNetObjectReference<Carousel> dotNetCarousel;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "carousel glide");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "glide__track");
            builder.AddAttribute(4, "data-glide-el", "track");
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "glide__slides");
            // The ErrorBoundary wraps the slides so an exception thrown while rendering
            // ChildContent is caught there and shows its error content inside the list instead of
            // failing the whole carousel.
            builder.OpenComponent<ErrorBoundary>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(slides => slides.AddContent(9, ChildContent)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Single-space text nodes separate the track, the arrows and the bullets.
            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "glide__arrows");
            builder.AddAttribute(13, "data-glide-el", "controls");
            // Each arrow sits in its own region because RenderArrow reuses sequence numbers 0 to 5
            // on every call; the regions keep the two calls from being diffed as the same frames.
            builder.OpenRegion(14);
            RenderArrow(builder, "glide__arrow glide__arrow--left", "<", PreviousIcon);
            builder.CloseRegion();
            builder.AddMarkupContent(15, " ");
            builder.OpenRegion(16);
            RenderArrow(builder, "glide__arrow glide__arrow--right", ">", NextIcon);
            builder.CloseRegion();
            builder.CloseElement();

            builder.AddMarkupContent(17, " ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "glide__bullets");
            builder.AddAttribute(20, "data-glide-el", "controls[nav]");
            // The bullet count comes from ItemCount, not from the children, so it has to match the
            // number of slides; zero or a negative value renders no bullets. Each bullet targets
            // its slide with '=' plus the zero-based index, e.g. the third bullet gets '=2'.
            for (int i = 0; i < ItemCount; i++)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "glide__bullet");
                builder.AddAttribute(23, "data-glide-dir", "=" + i);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds one arrow: a div carrying the given classes and a data-glide-dir of '&lt;' or
        /// '&gt;' around a dark MudIconButton that shows the icon path.
        /// </summary>
        private static void RenderArrow(RenderTreeBuilder builder, string cssClass, string direction, string icon)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "data-glide-dir", direction);
            builder.OpenComponent<MudIconButton>(3);
            builder.AddComponentParameter(4, "Icon", icon);
            builder.AddComponentParameter(5, "Color", MudBlazor.Color.Dark);
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render, so later changes to AutoPlay or ItemCount are not
            // sent to the script.
            if (firstRender)
            {
                _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./carousel/carousel.js");

                dotNetCarousel = DotNetObjectReference.Create(this);
              
                await _module.InvokeVoidAsync("initialize", dotNetCarousel, ".glide", AutoPlay);

            }
        }

        [JSInvokable]
        public void OnRunAfter(int index)
        {
          
        }
    }
}
