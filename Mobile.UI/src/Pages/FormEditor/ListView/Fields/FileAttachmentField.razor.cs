/*
 * Shows a form field's file attachments and, when allowed, a button to add another. On
 * initialization it loads the list from the field's view model and subscribes to the field's value
 * and lock events. Value changes reload the list and re-render, while lock changes only re-render.
 * Dispose removes both subscriptions.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Pages.FormEditor.Editors.FileAttachment;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FileAttachment = DrabeRia.Common.PdfGenerator.Core.Utilities.FileAttachment;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields
{
    public class FileAttachmentField : ComponentBase, IDisposable
    {
        [Parameter] public FieldOnSectionView FieldView { get; set; }

        /// <summary>
        /// Assigned only by ApplyValue; while null, the add button is hidden.
        /// </summary>
        List<FileAttachment> fileAttachments;

        /// <summary>
        /// Unset MaxFileCount means a limit of 10.
        /// </summary>
        private int maxFileCount => FieldView.FieldValueViewModel.Field.MaxFileCount.GetValueOrDefault(10);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FileAttachmentList>(0);
            builder.AddComponentParameter(1, "FieldView", FieldView);
            builder.AddComponentParameter(2, "FileAttachments", fileAttachments);
            builder.CloseComponent();

            // The button needs an enabled field, a loaded list and room below the limit: with
            // MaxFileCount unset the limit is 10, so 9 attachments show the button and 10 hide it.
            if (FieldView.FieldValueViewModel.FieldState == FieldStates.Enabled
                && fileAttachments != null
                && fileAttachments.Count < maxFileCount)
            {
                builder.OpenComponent<MudButton>(3);
                builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add_Clicked));
                builder.AddComponentParameter(5, "Color", Color.Secondary);
                builder.AddComponentParameter(6, "Variant", Variant.Filled);
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(8, JargonManager.FILE_ATTACHMENTS_ADD_FILE);
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnIsLockedChanged += ApplyStateChange;

            // Loads the list before the first render.
            ApplyValue();
        }

        private void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                // Re-reads the value before StateHasChanged so the render sees the new list.
                ApplyValue();

                StateHasChanged();
            });
        }

        private void ApplyValue()
        {
            fileAttachments = FieldView.FieldValueViewModel.GetFileAttachmentValue();
        }

        /// <summary>
        /// A lock change leaves the list as it is, so only the render and its FieldState check are
        /// repeated.
        /// </summary>
        private void ApplyStateChange()
        {
            Threads.InvokeToUIThread(() =>
            {
                StateHasChanged();
            });
        }

        private async Task Add_Clicked()
        {
            // The chosen file is not added here; this list changes only when OnValueChanged
            // reloads it.
            FileAttachmentUtility.SelectFile(FieldView);
        }

        public void Dispose()
        {
            // Removes the same handlers so the field's events stop reaching this disposed
            // component.
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnIsLockedChanged -= ApplyStateChange;
        }
    }
}
