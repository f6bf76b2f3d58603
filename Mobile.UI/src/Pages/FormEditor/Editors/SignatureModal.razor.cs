/*
 * Shows a modal for entering a form field's signature, either as typed text or as a drawing on a
 * page hosted in an iframe. OnInitialized creates a SignatureV2Helper whose outgoing messages go
 * to that iframe through the JS function "iframePostMessage", and messages from the iframe come
 * back through IFrameHelper.ReceivedMessage to the same helper. The tab header switches the
 * helper's signing method, and page size changes recompute the signature box. Done reads the value
 * from the helper, sends it to calculation on a worker thread and closes the modal. Dispose
 * detaches both event handlers that OnInitialized attached.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.Editors;

public class SignatureModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element this component renders, including inside the raw
    /// markup strings, so styles keyed on it match these elements.
    /// </summary>
    const string CssScope = "b-7rxuqe82hz";

    /// <summary>
    /// Pixel size of the signature box, set only by SetSignatureSize and written into the box's
    /// inline style.
    /// </summary>
    int signatureWidth;
    int signatureHeight;
    /// <summary>
    /// Stays empty unless the field's SigningMethod is 2, in which case it holds the Type and Draw
    /// tab labels.
    /// </summary>
    List<string> tabs = [];
    int selectedTabIndex = 0;

    [Inject] IJSRuntime JS { get; set; }
    [Inject] ModalService modalService { get; set; }

    /// <summary>
    /// Reads and writes go through the helper, so the input's binding always reflects the helper's
    /// text.
    /// </summary>
    private string SignatureText { get => signatureHelper.Text; set => signatureHelper.SetText(value); }
    [Parameter] public ModalInstance Instance { get; set; }
    [Parameter] public FieldView FieldView { get; set; }
    [Parameter] public Action OnClose { get; set; }

    private SignatureV2Helper signatureHelper;   

    /// <summary>
    /// Sequence numbers stay fixed per call site so the renderer can match elements between
    /// renders; the content and footer fragments continue the numbering used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Instance", Instance);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<ModalHeaderWithTabs>(3);
            modalBuilder.AddComponentParameter(4, "Title", FieldView.Name);
            modalBuilder.AddComponentParameter(5, "Tabs", tabs);
            modalBuilder.AddComponentParameter(6, "SelectedTabIndex", selectedTabIndex);
            modalBuilder.AddComponentParameter(7, "OnSelectedTab", new Action<int>(OnSelectedTab));
            modalBuilder.CloseComponent();
            modalBuilder.AddMarkupContent(8, "\r\n    ");
            modalBuilder.OpenComponent<ModalContent>(9);
            modalBuilder.AddAttribute(10, "ChildContent", (RenderFragment)BuildSignatureContent);
            modalBuilder.CloseComponent();
            modalBuilder.AddMarkupContent(46, "\r\n    ");
            modalBuilder.OpenComponent<ModalFooter>(47);
            modalBuilder.AddAttribute(48, "ChildContent", (RenderFragment)BuildFooterContent);
            modalBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildSignatureContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "signature-modal");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "signature-area");
        builder.AddAttribute(16, CssScope);
        // The text input appears only while the helper is in Type mode; in Draw mode only the
        // iframe box and clear button render.
        if (signatureHelper.SigningMethod == SigningMethod.Type)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "text-wrapper");
            builder.AddAttribute(19, CssScope);
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "signature-text");
            builder.AddAttribute(22, "maxlength", "100");
            builder.AddAttribute(23, "value", BindConverter.FormatValue(SignatureText));
            builder.AddAttribute(24, "oninput", EventCallback.Factory.CreateBinder(this, value => SignatureText = value, SignatureText));
            // Tells the renderer that the oninput binder updates "value", so typed text isn't
            // overwritten by a stale value on re-render.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(25, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "signature-box");
        builder.AddAttribute(28, CssScope);
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "signature");
        builder.AddAttribute(31, "style", $"width:{signatureWidth}px;height:{signatureHeight}px;");
        builder.AddAttribute(32, CssScope);
        // The iframe id must match the "signatureIFrame" id passed to iframePostMessage in
        // OnInitialized, or the helper's messages will not reach this frame.
        builder.AddMarkupContent(33, "<iframe src=\"signature/signature.html\" id=\"signatureIFrame\" b-7rxuqe82hz></iframe>");
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n                    ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "button-wrapper");
        builder.AddAttribute(37, CssScope);
        // Type mode gets the font-selection button; any other mode gets the clear button, so
        // exactly one button renders.
        if (signatureHelper.SigningMethod == SigningMethod.Type)
        {
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectFontClicked));
            builder.AddAttribute(40, CssScope);
            builder.AddMarkupContent(41, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 448 512\" b-7rxuqe82hz><path d=\"M432 416h-23.41L277.88 53.69A32 32 0 0 0 247.58 32h-47.16a32 32 0 0 0-30.3 21.69L39.41 416H16a16 16 0 0 0-16 16v32a16 16 0 0 0 16 16h128a16 16 0 0 0 16-16v-32a16 16 0 0 0-16-16h-19.58l23.3-64h152.56l23.3 64H304a16 16 0 0 0-16 16v32a16 16 0 0 0 16 16h128a16 16 0 0 0 16-16v-32a16 16 0 0 0-16-16zM176.85 272L224 142.51 271.15 272z\" b-7rxuqe82hz></path></svg>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
            builder.AddAttribute(44, CssScope);
            builder.AddMarkupContent(45, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 448 512\" b-7rxuqe82hz><path d=\"M432 32H312l-9.4-18.7A24 24 0 0 0 281.1 0H166.8a23.72 23.72 0 0 0-21.4 13.3L136 32H16A16 16 0 0 0 0 48v32a16 16 0 0 0 16 16h416a16 16 0 0 0 16-16V48a16 16 0 0 0-16-16zM53.2 467a48 48 0 0 0 47.9 45h245.8a48 48 0 0 0 47.9-45L416 128H32z\" b-7rxuqe82hz></path></svg>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    void BuildFooterContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(49);
        builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
        builder.AddComponentParameter(51, "Color", MudBlazor.Color.Secondary);
        builder.AddComponentParameter(52, "Variant", MudBlazor.Variant.Filled);
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(54, JargonManager.BUTTON_CANCEL)));
        builder.CloseComponent();
        builder.AddMarkupContent(55, "\r\n        ");
        builder.OpenComponent<MudButton>(56);
        builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
        builder.AddComponentParameter(58, "Color", MudBlazor.Color.Primary);
        builder.AddComponentParameter(59, "Variant", MudBlazor.Variant.Filled);
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(61, JargonManager.BUTTON_DONE)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The helper must exist before anything that reads signatureHelper, since the tab selection
    /// and SetSignatureSize both use it.
    /// </summary>
    protected override void OnInitialized()
    {
        // Each action and its parameters from the helper is posted to the iframe by id; the helper
        // also gets the field's value view model.
        signatureHelper = new SignatureV2Helper(async (string action, List<string> parameters) => await JS.InvokeVoidAsync("iframePostMessage", "signatureIFrame", action, parameters), FieldView.FieldValueViewModel);
        if (FieldView.FieldValueViewModel.Field.SigningMethod == 2)
        {
            tabs = [ JargonManager.SIGNATURE_TYPE, JargonManager.SIGNATURE_DRAW ];
            // Maps the helper's current method to a tab: Type is tab 0 and Draw is tab 1. Any
            // other method keeps index 0.
            switch (signatureHelper.SigningMethod)
            {
                case SigningMethod.Type: selectedTabIndex = 0; break;
                case SigningMethod.Draw: selectedTabIndex = 1; break;
            }
        }
        // Both handlers are attached to objects that outlive this component and are removed in
        // Dispose.
        IFrameHelper.ReceivedMessage += ReceivedMessageFromIFrame;
        Application.Current.MainPage.SizeChanged += SizeChanged;
        SetSignatureSize();
    }

    /// <summary>
    /// Fits the box into the safe-area page with the helper's aspect ratio. Example: a 400x700 page
    /// gives bounds of min(368, 800) = 368 wide and 700 - 117 = 583 high. A 1200-wide page is
    /// capped at 800.
    /// </summary>
    void SetSignatureSize()
    {
        var screenSize = WindowHelper.SafeAreaPageSize;
        float width = Math.Min((float)screenSize.Width - 32, 800f);
        float height = (float)screenSize.Height - 117f;
        var maxSize = Drawing.CalculateMaxSizeWithAspectRatio(width, height, signatureHelper.AspectRatio);
        // Truncates toward zero, so a fitted width of 367.8 becomes 367.
        signatureWidth = (int)maxSize.X;
        signatureHeight = (int)maxSize.Y;
        StateHasChanged();
    }

    private void SizeChanged(object sender, EventArgs e)
    {
        SetSignatureSize();
    }

    /// <summary>
    /// Tab index 0 selects Type and 1 selects Draw; any other index updates the highlighted tab
    /// without changing the method.
    /// </summary>
    void OnSelectedTab(int selectedTab)
    {
        selectedTabIndex = selectedTab;
        switch (selectedTab)
        {
            case 0: signatureHelper.SetSigningMethod(SigningMethod.Type); break;
            case 1: signatureHelper.SetSigningMethod(SigningMethod.Draw); break;
        }
        StateHasChanged();
    }

    async void ReceivedMessageFromIFrame(object sender, IFrameHelper.IFrameMessageEventArgs e)
    {
        // Every message from the iframe is handed to the helper unchanged; the helper decides what
        // to do with it.
        signatureHelper.ShouldStartLoad(e.Data);
    }

    /// <summary>
    /// Opens the modal through the service; only FieldView is passed, and Instance is expected to
    /// come from the modal service.
    /// </summary>
    public static void Show(FieldView fieldView)
    {
        Services.Get<ModalService>().Show(typeof(SignatureModal), new Dictionary<string, object>
        {
            { nameof(FieldView), fieldView },
        });
    }

    void SelectFontClicked()
    {
        signatureHelper.SetSelectFontMode(true);
    }

    void ClearClicked()
    {
        signatureHelper.ClearDrawing();
    }

    void CancelClicked()
    {
        modalService.Close(Instance);
    }

    /// <summary>
    /// The value is awaited before closing. The calculation update is queued on a worker thread and
    /// isn't awaited, so the modal closes without waiting for calculation.
    /// </summary>
    async Task DoneClicked()
    {
        string value = await signatureHelper.GetValue();
        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(value));
        });
        modalService.Close(Instance);
    }

    /// <summary>
    /// Must run when the component is removed, otherwise the page and IFrameHelper keep references
    /// to this instance and keep calling its handlers.
    /// </summary>
    public void Dispose()
    {
        IFrameHelper.ReceivedMessage -= ReceivedMessageFromIFrame;
        Application.Current.MainPage.SizeChanged -= SizeChanged;
    }
}
