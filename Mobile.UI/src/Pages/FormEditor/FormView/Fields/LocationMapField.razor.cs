/*
 * Draws a form field as a positioned SVG box filled with the field's background colour, and adds
 * an image loaded from the GPS value's file path when there is one. OnInitializedAsync subscribes
 * to the field view's change events and then loads the path. A value change reloads the path on
 * the UI thread and then re-renders, while colour, visibility and lock changes only re-render. A
 * mouse-down opens the location map modal unless the field is locked, and Dispose removes the same
 * five handlers.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;
using System;
using System.Threading.Tasks;


namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class LocationMapField : ComponentBase, IDisposable
    {
        /// <summary>
        /// The tree is built by hand with fixed sequence numbers, and Blazor diffs by those
        /// numbers, so each node must keep its own number between renders; gaps such as 7, 9 and 15
        /// are allowed. A hidden field emits nothing at all.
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
                // A locked field keeps the default cursor, which matches Tapped ignoring clicks on
                // locked fields.
                builder.AddAttribute(5, "style", FieldView.IsLocked ? "" : "cursor: pointer;");
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Tapped));
                {
                    builder.OpenElement(8, "g");
                    {
                        builder.OpenElement(10, "rect");
                        builder.AddAttribute(11, "width", "100%");
                        builder.AddAttribute(12, "height", "100%");
                        // The RGBA colour is split in two: the 6-digit hex sets the fill and the
                        // alpha goes to fill-opacity, because SVG takes them as separate
                        // attributes.
                        builder.AddAttribute(13, "fill", $"#{Colors.RGBATo6DigitHex(FieldView.BackgroundColor)}");
                        builder.AddAttribute(14, "fill-opacity", Colors.GetOpacity(FieldView.BackgroundColor).ToInvariantCultureString());
                        builder.CloseElement();

                        // While imageLocation is still null, for example before the first
                        // GetFilePath call has finished or when the value is not GPS, only the
                        // background rect is drawn.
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
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Holds the image path for the current GpsValue, or null when there is no such value.
        /// </summary>
        private string imageLocation { get; set; }

        /// <summary>
        /// This must be set before initialisation, because OnInitializedAsync dereferences it
        /// straight away.
        /// </summary>
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Each handler is removed in Dispose by the same method group, and removal matches by
            // delegate equality, so the two lists must stay in step.
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            // The first path is loaded after subscribing, so a value change during the load still
            // triggers a later reload.
            await ApplyValue();
        }

        protected async Task ApplyValue()
        {
            // A null value or one of another type clears the image instead of throwing.
            var gpsValue = FieldView.Value as GpsValue;
            imageLocation = gpsValue == null ? null : 
                await gpsValue.GetFilePath();
        }

        /// <summary>
        /// The events may be raised off the UI thread, so the re-render is marshalled onto it
        /// first.
        /// </summary>
        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(new Action(() =>
            {
                StateHasChanged();
            }));
        }
        protected void OnValueChanged()
        {
            // The async lambda runs as an Action, so InvokeToUIThread does not wait for it;
            // StateHasChanged still runs only after ApplyValue has stored the new path.
            Threads.InvokeToUIThread(new Action(async() =>
            {
                await ApplyValue();
                StateHasChanged();
            }));
        }

        protected void Tapped()
        {
            // A locked field does nothing on tap, so a locked field never opens the modal.
            if (FieldView.IsLocked)
                return;

            LocationMapModal.Show(FieldView);
        }

        /// <summary>
        /// This detaches every handler that OnInitializedAsync attached, so the field view stops
        /// calling into a disposed component.
        /// </summary>
        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }

        [Inject]
        private FileManager fileManager { get; set; }
    }
}
