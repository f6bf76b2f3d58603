/*
 * Shows a modal dialog listing one form field's file attachments, with an add button in the header
 * and a done button in the footer. The static Show opens the dialog through the modal service and
 * records a tracking event. On initialization the component reads the attachment list from the
 * field's value view model and subscribes to that model's property changes. Whenever Value
 * changes, the list is read again on the UI thread and the dialog re-renders. Dispose removes the
 * subscription. The render tree is built by hand as nested fragments: the modal, then the header,
 * the content holding the list, and the footer.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using static Client.Core.BusinessLayer.JargonManager;

namespace Mobile.UI.Pages.FormEditor.Editors.FileAttachment
{
    public class FileAttachmentModal : ComponentBase, IDisposable
    {
        [Parameter] public ModalInstance Instance { get; set; }
        [Parameter] public FieldView FieldView { get; set; }
        [Parameter] public Action OnClose { get; set; }
        /// <summary>
        /// Stays null until UpdateList first runs, and the add button is hidden while it is null.
        /// </summary>
        private List<DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment> fileAttachments = null;

        [Inject] FileManager fileManager { get; set; }
        [Inject] FormManager formManager { get; set; }
        [Inject] UserTrackingManager userTrackingManager { get; set; }
        [Inject] ModalService modalService { get; set; }

        /// <summary>
        /// Falls back to 10 when the field sets no maximum; with no MaxFileCount and 9 attachments
        /// the add button shows, but with 10 it does not.
        /// </summary>
        private int maxFileCount => FieldView.FieldValueViewModel.Field.MaxFileCount ?? 10;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals, distinct across every fragment of this component, and
            // Blazor's diffing matches frames by them, so a new frame needs a new number.
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "Instance", Instance);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildModalBody);
            builder.CloseComponent();
        }

        private void BuildModalBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalHeaderWithContent>(3);
            builder.AddComponentParameter(4, "Title", FieldView.Name);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildHeaderContent);
            builder.CloseComponent();

            builder.AddMarkupContent(12, "\r\n    ");

            builder.OpenComponent<ModalContent>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)BuildAttachmentList);
            builder.CloseComponent();

            builder.AddMarkupContent(21, "\r\n    ");

            builder.OpenComponent<ModalFooter>(22);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)BuildFooterContent);
            builder.CloseComponent();
        }

        private void BuildHeaderContent(RenderTreeBuilder builder)
        {
            // Adding needs all three: the field is enabled, the list has been loaded, and the
            // count is below the maximum.
            bool canAdd = FieldView.FieldValueViewModel.FieldState == FieldStates.Enabled
                && fileAttachments != null
                && fileAttachments.Count < maxFileCount;
            if (!canAdd)
            {
                return;
            }

            builder.OpenComponent<MudBlazor.MudButton>(6);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add_Clicked));
            builder.AddComponentParameter(8, "Color", MudBlazor.Color.Secondary);
            builder.AddComponentParameter(9, "Variant", MudBlazor.Variant.Filled);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, FILE_ATTACHMENTS_ADD_FILE)));
            builder.CloseComponent();
        }

        private void BuildAttachmentList(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "fileattachment-modal");
            builder.AddAttribute(17, "b-hhytnkpot1");
            // The list component receives the current list instance, so a re-render after
            // UpdateList hands it the newly read list.
            builder.OpenComponent<FileAttachmentList>(18);
            builder.AddComponentParameter(19, "FieldView", FieldView);
            builder.AddComponentParameter(20, "FileAttachments", fileAttachments);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudButton>(24);
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
            builder.AddComponentParameter(26, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(27, "Variant", MudBlazor.Variant.Filled);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, BUTTON_DONE)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            UpdateList();
            // Subscribing keeps this component referenced by the view model until Dispose
            // unsubscribes.
            FieldView.FieldValueViewModel.PropertyChanged += FieldValueViewModel_PropertyChanged;
        }

        private void FieldValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value reload the list, and every other property name is ignored.
            if (e.PropertyName == nameof(FieldView.FieldValueViewModel.Value))
            {
                // The event can be raised from any thread, while StateHasChanged must run on the
                // UI thread, so the reload is marshalled there.
                Threads.InvokeToUIThread(() =>
                {
                    UpdateList();
                });
            }
        }

        private void UpdateList()
        {
            // Replaces the list with a freshly read one rather than editing the old one, then
            // requests a re-render.
            fileAttachments = FieldView.FieldValueViewModel.GetFileAttachmentValue();
            StateHasChanged();
        }

        public static void Show(FieldView fieldView)
        {
            // The dictionary key must match the component's parameter name, which nameof
            // guarantees.
            Services.Get<ModalService>().Show(typeof(FileAttachmentModal), new Dictionary<string, object>
            {
                { nameof(FieldView), fieldView }
            });

            // The View entry is "List View" only when the current form's view is ListView, and
            // "Form View" otherwise, including when the form manager or current form is null; the
            // other entries become null when their chain breaks.
            Services.Get<UserTrackingManager>().TrackEvent(UserTrackingEvent.FileAttachmentFieldOpened,
                new Dictionary<string, object>
                {
                    { "View", Services.Get<FormManager>()?.CurrentForm?.CurrentView == FormManager.FormViewType.ListView ? "List View" : "Form View" },
                    { "templateId", fieldView.FieldValueViewModel?.ParentForm?.TemplateId },
                    { "templateName", fieldView.FieldValueViewModel?.ParentForm?.Template?.Name },
                    { "formId", fieldView.FieldValueViewModel?.ParentForm?.Id },
                    { "formName", fieldView.FieldValueViewModel?.ParentForm?.Name },
                    { "fieldId", fieldView.FieldValueViewModel?.FieldId },
                    { "fieldName", fieldView.FieldValueViewModel?.Name },
                });
        }

        private async Task Add_Clicked()
        {
            // File selection is delegated, and this method does not refresh the list itself; new
            // attachments appear only once UpdateList runs, for example after a Value change.
            FileAttachmentUtility.SelectFile(FieldView);
        }

        private void DoneClicked()
        {
            // Closes only this dialog's own instance through the injected modal service.
            modalService.Close(Instance);
        }

        public void Dispose()
        {
            // Mirrors the subscription made in OnInitialized, so the view model no longer calls
            // into this component after the dialog is gone.
            FieldView.FieldValueViewModel.PropertyChanged -= FieldValueViewModel_PropertyChanged;
        }
    }
}
