/*
 * Shows a file attachment field as a positioned SVG box whose label gives the number of attached
 * files, such as "1 Attachment" or "3 Attachments". OnInitialized subscribes to the field view's
 * value, color, visibility and lock events and builds the label text. Dispose removes the same
 * handlers. Each event re-renders on the UI thread, and a value change rebuilds the label first.
 * Pressing the field opens FileAttachmentModal, except when the field is locked and has no
 * attachments.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.Editors;
using Mobile.UI.Pages.FormEditor.Editors.FileAttachment;
using SvgLabel = Mobile.UI.Components.SVG.Label;


namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class FileAttachmentField : ComponentBase, IDisposable
    {
        const string CssScope = "b-8momwh1h4c";

        /// <summary>
        /// Count text produced by ApplyValue and passed to the SVG label as its Text.
        /// </summary>
        string LabelValue
        {
            get;
            set;
        }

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
            // The pointer cursor appears only when the field is unlocked. Tapped still opens the
            // modal for a locked field that has attachments.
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

            builder.OpenComponent<SvgLabel>(17);
            builder.AddComponentParameter(18, "Text", LabelValue);
            builder.AddComponentParameter(19, "Align", FieldView.Alignment);
            builder.AddComponentParameter(20, "Padding", FieldView.Padding);
            builder.AddComponentParameter(21, "Width", position.W);
            builder.AddComponentParameter(22, "FontSize", FieldView.FontSize);
            builder.AddComponentParameter(23, "FontName", FieldView.FontName);
            builder.AddComponentParameter(24, "ForegroundColor", FieldView.ForegroundColor);
            builder.CloseComponent();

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
            // A null value, a value that is not a FileAttachmentValue, or a null attachment list
            // all count as 0.
            int count = (FieldView.Value as FileAttachmentValue)?.FileAttachments?.Count ?? 0;
            // The "s" is added for every count except 1: 0 gives "0 Attachments", 1 gives "1
            // Attachment" and 2 gives "2 Attachments".
            this.LabelValue = $"{count} Attachment{(count != 1 ? "s" : "")}";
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
                // The count is recomputed before rendering so the label shows the new number.
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {  
            // Only the locked-and-empty case is ignored. A locked field that has attachments still
            // opens the modal, and an unlocked field always does.
            if((((FieldView.Value as FileAttachmentValue)?.FileAttachments?.Count ?? 0) == 0) && FieldView.IsLocked)
            {
                return;
            }

             FileAttachmentModal.Show(this.FieldView);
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
