/*
 * Renders a hidden div holding a fixed SVG marker and hands that element to a JavaScript module,
 * which is then told the page and position of the form's highlighted field. The component
 * subscribes to the form's highlight-change event when it initializes. After the first render it
 * loads the module and creates the JS-side instance once, and from then on forwards each change as
 * a setHighlight call. Changes that arrive before the instance exists only re-render, and the
 * first-render path then sends whatever field is highlighted at that moment. Disposal
 * unsubscribes, then releases the JS instance, the module and the .NET reference.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Mobile.UI.Pages.FormEditor.FormView
{
    public class FieldViewHighlighter : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Scope attribute placed on the wrapper div and repeated on every element of the SVG
        /// markup, so the div and the SVG carry the same attribute; changing it means changing all
        /// places together.
        /// </summary>
        private const string ScopeAttribute = "b-b097vg3pej";

        /// <summary>
        /// Static SVG marker added as raw markup content, so the renderer treats it as one opaque
        /// block rather than individual elements.
        /// </summary>
        private const string HighlighterMarkup =
            "<svg width=\"22\" height=\"64\" viewBox=\"0 0 22 64\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" b-b097vg3pej>" +
            "<mask id=\"path-1-inside-1_1053_113\" fill=\"white\" b-b097vg3pej>" +
            "<path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M22 0H0V55.0886H22V0ZM22 55.0887L11 55.0887L-3.0782e-05 55.0887L11 64L22 55.0887Z\" b-b097vg3pej></path></mask>\r\n        " +
            "<path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M22 0H0V55.0886H22V0ZM22 55.0887L11 55.0887L-3.0782e-05 55.0887L11 64L22 55.0887Z\" fill=\"#D24D57\" b-b097vg3pej></path>\r\n        " +
            "<path d=\"M3.04921e-05 0V-3H-2.99997V0H3.04921e-05ZM22 0H25V-3H22V0ZM3.04921e-05 55.0886H-2.99997V58.0886H3.04921e-05V55.0886ZM22 55.0886V58.0886H25V55.0886H22ZM11 55.0887L11 52.0887H11L11 55.0887ZM22 55.0887L23.8884 57.4197L30.469 52.0887L22 52.0887L22 55.0887ZM0 55.0887L-8.32299e-06 52.0887L-8.46903 52.0888L-1.88843 57.4198L0 55.0887ZM11 64L9.11159 66.3311L11 67.8609L12.8885 66.331L11 64ZM3.04921e-05 3H22V-3H3.04921e-05V3ZM3.00003 55.0886V0H-2.99997V55.0886H3.00003ZM22 52.0886H3.04921e-05V58.0886H22V52.0886ZM19 0V55.0886H25V0H19ZM11 58.0887L22 58.0887L22 52.0887L11 52.0887L11 58.0887ZM8.32299e-06 58.0887L11 58.0887L11 52.0887L-8.32299e-06 52.0887L8.32299e-06 58.0887ZM12.8884 61.6689L1.88843 52.7577L-1.88843 57.4198L9.11159 66.3311L12.8884 61.6689ZM20.1116 52.7576L9.11158 61.6689L12.8885 66.331L23.8884 57.4197L20.1116 52.7576Z\" fill=\"#D24D57\" mask=\"url(#path-1-inside-1_1053_113)\" b-b097vg3pej></path></svg>";

        /// <summary>
        /// Must be set before initialization, because OnInitialized subscribes to its event without
        /// a null check.
        /// </summary>
        [Parameter] public Client.Core.BusinessLayer.FormLayer.ViewModels.FormView Form { get; set; } = null!;
        /// <summary>
        /// Assigned by the render tree's capture callback, so it refers to the rendered div only
        /// once the first render has completed.
        /// </summary>
        private ElementReference highlighterElement;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        private IJSObjectReference? _module;
        private IJSObjectReference? _instance;
        /// <summary>
        /// Passed to the JS initializer so script code can hold a reference back to this component;
        /// it is disposed last in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<FieldViewHighlighter>? dotNetHighlighter;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "field-position-highlighter");
            // The div starts hidden, and no code in this class changes the style afterwards.
            builder.AddAttribute(2, "style", "display: none;");
            builder.AddAttribute(3, ScopeAttribute);
            builder.AddElementReferenceCapture(4, element => highlighterElement = element);
            builder.AddMarkupContent(5, HighlighterMarkup);
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            Form.OnHighlightedFieldChanged += OnHighlightedFieldChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Import and instance creation run only on the first render, so each component gets
            // exactly one JS instance.
            if (!firstRender) return;

            _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./formView/fieldViewHighlighter.js");
            dotNetHighlighter = DotNetObjectReference.Create(this);
            _instance = await _module.InvokeAsync<IJSObjectReference>("initializeHighlighter", dotNetHighlighter, highlighterElement);
            // Changes raised before _instance existed returned early, so the current highlight is
            // pushed here. Example: page Id 7 with Position X=10, Y=40, H=20 sends
            // setHighlight("7", 10, 40, 20).
            if (Form.HighlightedField?.FieldOnPageView != null)
            {
                await _instance.InvokeVoidAsync("setHighlight", Form.HighlightedField.PageView.Page.Id.ToString(),
                                                                                           Form.HighlightedField.FieldOnPageView.Position.X,
                                                                                           Form.HighlightedField.FieldOnPageView.Position.Y,
                                                                                           Form.HighlightedField.FieldOnPageView.Position.H);
            }
        }

        void OnHighlightedFieldChanged()
        {
            // The render request and JS call are marshalled onto the UI thread, so the event may
            // be raised from any thread.
            Threads.InvokeToUIThread(async () =>
            {
                StateHasChanged();
                // Before the first render finishes there is no JS instance yet; OnAfterRenderAsync
                // sends the current highlight once the instance is created.
                if (_instance == null) return;
                if (Form.HighlightedField?.FieldOnPageView != null)
                {
                    await _instance.InvokeVoidAsync("setHighlight",
                                                     Form.HighlightedField.PageView.Page.Id.ToString(),
                                                     Form.HighlightedField.FieldOnPageView.Position.X,
                                                     Form.HighlightedField.FieldOnPageView.Position.Y,
                                                     Form.HighlightedField.FieldOnPageView.Position.H);
                }
                else
                {
                    // With no highlighted field, or one without a FieldOnPageView, all four
                    // arguments are sent as null.
                    await _instance.InvokeVoidAsync("setHighlight", null, null, null, null);
                }
            });
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            // Unsubscribing first stops further change handlers from queuing JS calls while the
            // objects below are released.
            Form.OnHighlightedFieldChanged -= OnHighlightedFieldChanged;
            if (_instance != null)
            {
                // The instance's own dispose function is called before its reference is released,
                // since it cannot be invoked afterwards.
                await _instance.InvokeVoidAsync("dispose");
                await _instance.DisposeAsync();
            }
            if (_module != null)
            {
                await _module.DisposeAsync();
            }
            // The .NET reference is released only after the JS objects it was handed to have been
            // disposed.
            dotNetHighlighter?.Dispose();
        }
    }
}
