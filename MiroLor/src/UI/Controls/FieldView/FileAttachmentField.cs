/*
 * A field whose button opens the file attachment screen for its value, through the
 * NavigationManager service on a worker thread. Nothing happens if detaching the view has cleared
 * the layout list, or if the field is not enabled and has an empty attachment list. The button
 * text has four variants, chosen by whether the field has a value and whether it is enabled, so a
 * non-enabled field is offered viewing only. HandleActivityResult is empty, so activity results
 * are ignored.
 */
using System;
using System.Collections.Generic;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using MiroLor.UI.Adapters;
using MiroLor.UI.Helpers;

namespace MiroLor.UI.Controls.FieldView
{
    public class FileAttachmentField : BaseTextFieldWithButton
    {
        IList<DataLayoutPositionOrSection> _dataLayoutPositionOrSections;

        public FileAttachmentField(DataLayoutPosition position, IList<DataLayoutPositionOrSection> dataLayoutPositionOrSections) : base(position)
        {
            _dataLayoutPositionOrSections = dataLayoutPositionOrSections;
        }

        protected override void button_Click(object sender, EventArgs e)
        {
            // Both conditions must hold to return early, so a disabled field that has attachments
            // still opens for viewing. If GetFileAttachmentValue returns null, ?. yields null, and
            // null == 0 is false, so navigation goes ahead.
            if (value.FieldState != Client.Core.ViewModels.FieldStates.Enabled &&
                value.GetFileAttachmentValue()?.Count == 0)
                return;

            if (_dataLayoutPositionOrSections == null)
                return;

            try
            {
                Threads.InvokeToWorkerThread(() =>
                {
                    Services.Get<NavigationManager>().NavigateToFileAttachments(value);
                });

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Left empty, so any activity result delivered to this field has no effect.
        /// </summary>
        public override void HandleActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
        }

        protected override string GetButtonTextWithValue()
        {
            // For example, a non-enabled field with files gets the view-only text, while an
            // enabled one gets the add-or-view text.
            if (value.FieldState != Client.Core.ViewModels.FieldStates.Enabled)
                return JargonManager.FILE_ATTACHMENTS_VIEW_FILES;
            else
                return JargonManager.FILE_ATTACHMENTS_ADD_VIEW_FILES;
        }

        protected override string GetButtonTextWithNoValue()
        {
            if (value.FieldState != Client.Core.ViewModels.FieldStates.Enabled)
                return JargonManager.FILE_ATTACHMENTS_NO_FILES;
            else
                return JargonManager.FILE_ATTACHMENTS_ADD_FILES;
        }

        protected override void _view_ViewDetachedFromWindow(object sender, Android.Views.View.ViewDetachedFromWindowEventArgs e)
        {
            _dataLayoutPositionOrSections = null;

            base._view_ViewDetachedFromWindow(sender, e);
        }
    }
}
