/*
 * Captures an e-signature for a form field in a modal, either typed or drawn, and leaves the
 * signature state to a SignatureV2Helper built from the field's value view model. The helper sends
 * actions to the "signatureIFrame" iframe through the JavaScript "iframePostMessage" call.
 * Messages coming back arrive through the static IFrameHelper.ReceivedMessage event and are passed
 * to the helper. The signature area is resized whenever the main page changes size. Dispose
 * removes both event subscriptions made in OnInitialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Pages.FormEditor.Editors
{
    public partial class ESignModal : IDisposable
    {

        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ModalService modalService { get; set; }

        /// <summary>
        /// Pixel size of the signature area, recomputed by SetSignatureSize to fit the safe page
        /// area while keeping the helper's aspect ratio.
        /// </summary>
        private int signatureWidth;
        private int signatureHeight;
        private List<string> tabs;
        /// <summary>
        /// Index into tabs: 0 is Type and 1 is Draw, matching the order the tabs list is built in.
        /// </summary>
        private int selectedTabIndex;

        private string SignatureText
        {
            get => signatureHelper.Text;
            set => signatureHelper.SetText(value);
        }

        private SignatureV2Helper signatureHelper;

        [Parameter] public ModalInstance Instance { get; set; }
        
        [Parameter] public FieldView FieldView { get; set; }
        [Parameter] public Action OnClose { get; set; }
        
        protected override void OnInitialized()
        {
            // The callback forwards each helper action and its parameters to the iframe through JS
            // interop, so the helper itself needs no JS access.
            signatureHelper = new SignatureV2Helper(async (action, parameters) => 
            {
                await JS.InvokeVoidAsync("iframePostMessage", "signatureIFrame", action, parameters);
            }, FieldView.FieldValueViewModel);

            // A read-only signature gets no tabs, so neither Type nor Draw can be chosen.
            if (signatureHelper.ReadOnly)
            {
                tabs = new List<string>();
            }
            else
            {
                tabs = new List<string>() { JargonManager.SIGNATURE_TYPE, JargonManager.SIGNATURE_DRAW };
            }
            
            // Any other signing method leaves selectedTabIndex at its default of 0.
            switch (signatureHelper.SigningMethod)
            {
                case SigningMethod.Draw:
                    selectedTabIndex = 1;
                    break;

                case SigningMethod.Type:
                    selectedTabIndex = 0;
                    break;
            }
            
            
            IFrameHelper.ReceivedMessage += ReceivedMessageFromIFrame;

            
            Application.Current.MainPage.SizeChanged += SizeChanged;
            SetSignatureSize();
        }

        void SetSignatureSize()
        {
            var pageSize = WindowHelper.SafeAreaPageSize;
            // For example, a 400-wide page gives min(368, 800) = 368 for a full signature, while
            // initials are capped at 300.
            var maxWidth = Math.Min((float)pageSize.Width - 32, FieldView.FieldType == FieldType.eSignatureInitials ? 300 : 800);
            // For example, an 800-high page leaves 800 - 117 - 120 = 563.
            var maxHeight = (float)pageSize.Height - 117 - 120;
            var pt = Drawing.CalculateMaxSizeWithAspectRatio(maxWidth, maxHeight, signatureHelper.AspectRatio);
            signatureWidth = (int)pt.X;
            signatureHeight = (int)pt.Y;
                
            // This method also runs from the SizeChanged handler, so it requests the re-render
            // itself.
            StateHasChanged();
        }

        void SizeChanged(object sender, EventArgs e)
        {
            SetSignatureSize();
        }
        
        private void OnSelectedTab(int selectedTab)
        {
            selectedTabIndex = selectedTab;
            // Draw maps to SigningMethod.Draw, the same value that selects the Draw tab on open.
            switch (selectedTab)
            {
                case 0:
                    signatureHelper.SetSigningMethod(SigningMethod.Type);
                    break;
                
                case 1:
                    signatureHelper.SetSigningMethod(SigningMethod.Draw);
                    break;
            }
            
            StateHasChanged();
        }

        private async void ReceivedMessageFromIFrame(object sender, IFrameHelper.IFrameMessageEventArgs e)
        {
            signatureHelper.ShouldStartLoad(e.Data);
        }

        /// <summary>
        /// Opens the modal through the shared ModalService and passes the field as the FieldView
        /// parameter, leaving OnClose unset.
        /// </summary>
        public static void Show(FieldView fieldView)
        {
            var parameters = new Dictionary<string, object>() { {"FieldView", fieldView} };
            Services.Get<ModalService>().Show(typeof(ESignModal), parameters);
        }

        private void SelectFontClicked()
        {
            signatureHelper.SetSelectFontMode(true);
        }

        private void ClearClicked()
        {
            signatureHelper.ClearDrawing();
        }

        private void CancelClicked()
        {
            modalService.Close(this.Instance);
        }

        private async Task DoneClicked()
        {
            await signatureHelper.FinishESign();
            // The modal closes only after FinishESign completes.
            modalService.Close(this.Instance);
        }

        public void Dispose()
        {
            // The event is static, so until this handler is removed it keeps a reference to this
            // component.
            IFrameHelper.ReceivedMessage -= ReceivedMessageFromIFrame;
            Application.Current.MainPage.SizeChanged -= SizeChanged;
        }
    }
}
