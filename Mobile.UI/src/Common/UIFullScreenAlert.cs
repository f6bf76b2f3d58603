/*
 * Presents the full-screen alert as a ModalService modal that hosts the FullScreenAlert component
 * and receives this alert's parameters as FSAParameters. The held modal instance acts as the
 * showing flag. It is set when the modal opens and cleared by the service's OnClose for that
 * instance, whoever closed it. Updates go to the component's static ComponentInstance.
 */
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.Maui.Controls;
using Mobile.UI.Pages;
using Client.Core;

namespace Mobile.UI.Common
{
    internal class UIFullScreenAlert : Client.Core.ServiceAccessLayer.FullScreenAlert
    {
        private readonly ModalService _modalService;
        private ModalInstance modalInstance;
        public UIFullScreenAlert() : base()
        {
            _modalService = Services.Get<ModalService>();
            _modalService.OnClose += _modalService_OnClose;
        }
        public override bool IsShowing => modalInstance != null;

        /// <summary>
        /// Posted to the UI thread without waiting, so IsShowing stays false until that work runs.
        /// </summary>
        protected override void ShowOnDevice()
        {
            Threads.InvokeToUIThread(() =>
            {
                
                modalInstance = _modalService.Show(typeof(Mobile.UI.Components.FullScreenAlert), new System.Collections.Generic.Dictionary<string, object>() {
                    { "FSAParameters", this.parameters }
                });
            });
        }
        protected override void HideOnDevice()
        {
            // Blocks for up to MAX_UI_WAIT_TIME. The field is then cleared through the OnClose
            // handler, not here.
            Threads.WaitOnUIThread(() =>
            {
                if(modalInstance!=null)
                    _modalService.Close(modalInstance);
            }, Constants.MAX_UI_WAIT_TIME);
        }

        protected override void UpdateValuesOnDevice()
        {
            Mobile.UI.Components.FullScreenAlert.ComponentInstance?.ApplyUpdates();
        }

        private void _modalService_OnClose(ModalInstance obj)
        {
            // Only the close of this alert's own modal clears the field; other modals closing
            // leave it alone.
            if(modalInstance == obj)
                modalInstance = null;
        }
    }
}
