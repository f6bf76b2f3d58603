/*
 * Hosts a sketch editor for one form field inside a modal. The drawing itself runs in an iframe
 * that loads sketch/sketch.html. Toolbar clicks call SketchV2Helper, which sends commands to the
 * iframe through the JS function iframePostMessage. Messages coming back from the iframe arrive
 * through the static IFrameHelper.ReceivedMessage event and are handed to the helper, which raises
 * change events that re-render the toolbar. OnInitialized subscribes to that event and to the MAUI
 * main page's SizeChanged, and Dispose removes both handlers. Done reads the sketch value from the
 * helper, sends it to the field's calculation, then closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;

using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.DataAccessLayer;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.ViewModels.Helpers;
using Mobile.UI.Components;
using Mobile.UI.Components.Modal;
using Mobile.UI.Common;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using DrabeRia.Common.Contracts.Shared.Types;
using Colors = Client.Core.Helpers.Colors;

namespace Mobile.UI.Pages.FormEditor.Editors.Sketch
{
    /// <summary>
    /// Modal component for editing a sketch field. OnInitialized creates sketchHelper, and every
    /// render path and click handler dereferences it afterwards, so they all depend on
    /// initialization having run first.
    /// </summary>
    public class SketchModal : ComponentBase, IDisposable
    {
        /// <summary>
        /// Caret icon appended to buttons that open a popover. The color and size buttons always
        /// show it. The tool button shows it only while a drawing tool is active, because only then
        /// does that button open a popover.
        /// </summary>
        const string CaretIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16px\" height=\"16px\" viewBox=\"0 0 1792 1792\" class=\"caret\"><path d=\"M1408 704q0 26-19 45l-448 448q-19 19-45 19t-45-19L403 749q-19-19-19-45t19-45 45-19h896q26 0 45 19t19 45z\"></path></svg>";

        MudBlazor.Utilities.MudColor sketchColor;
        /// <summary>
        /// Color currently shown in the color picker. The setter also pushes the new color into the
        /// helper, so each ValueChanged from the picker changes the drawing color at once.
        /// </summary>
        private MudBlazor.Utilities.MudColor SketchColor
        {
            get => sketchColor;
            set
            {
                sketchColor = value;
                // The four channels are copied one by one into the helper's Rgba type, without any
                // rescaling.
                sketchHelper.SetColor(new Client.Core.Helpers.Colors.Rgba()
                {
                    Red = sketchColor.R,
                    Green = sketchColor.G,
                    Blue = sketchColor.B,
                    Alpha = sketchColor.A
                });
            }
        }

        /// <summary>
        /// Owns the drawing state (selected tool, color, size, selection, undo/redo) and the link
        /// to the iframe. It is created once in OnInitialized.
        /// </summary>
        SketchV2Helper sketchHelper;
        /// <summary>
        /// Pixel size of the sketch container, computed by SetSketchSize and written into the
        /// container's inline style on each render.
        /// </summary>
        int sketchWidth;
        int sketchHeight;


        /// <summary>
        /// Passed to the Modal component, and handed back to modalService.Close by the Cancel and
        /// Done handlers.
        /// </summary>
        [Parameter] public ModalInstance Instance { get; set; }
        /// <summary>
        /// Its FieldValueViewModel gives the helper the current sketch and gives SetSketchSize the
        /// crop dimensions. The finished value is sent back through it.
        /// </summary>
        [Parameter] public FieldView FieldView { get; set; }
        [Parameter] public Action OnClose { get; set; }

        [Inject] IDialogService dialogService { get; set; }
        [Inject] IJSRuntime JS { get; set; }
        [Inject] ModalService modalService { get; set; }
        [Inject] DeviceManager deviceManager { get; set; }
        [Inject] FileManager fileManager { get; set; }

        /// <summary>
        /// Builds the render tree by hand: a Modal whose header holds undo, redo, image and clear;
        /// whose body holds the tool toolbar and the iframe container; and whose footer holds
        /// Cancel and Done. Blazor diffs by sequence number, so each numbered call keeps its
        /// literal number from render to render. New calls need unused numbers rather than a
        /// renumbering of the conditional blocks below.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Mobile.UI.Components.Modal.Modal>(0);
            builder.AddAttribute(1, "Instance", Instance);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(modal =>
            {
                modal.OpenComponent<ModalHeaderWithContent>(3);
                modal.AddAttribute(4, "Title", JargonManager.FIELDTYPE_SKETCH);
                modal.AddAttribute(5, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenElement(6, "div");
                    header.AddAttribute(7, "class", "sketch-header-toolbar");

                    header.OpenElement(9, "button");
                    header.AddAttribute(10, "class", "toolbar-button undo");
                    header.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.Undo()));
                    // Disabled state follows UndoAvailable. It refreshes because OnInitialized
                    // re-renders whenever the helper raises OnUndoAvailableChanged.
                    header.AddAttribute(12, "disabled", !sketchHelper.UndoAvailable);
                    header.AddMarkupContent(14, "<img src=\"images/sketch-undo.svg\">");
                    header.CloseElement();

                    header.OpenElement(16, "button");
                    header.AddAttribute(17, "class", "toolbar-button redo");
                    header.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.Redo()));
                    header.AddAttribute(19, "disabled", !sketchHelper.RedoAvailable);
                    header.AddMarkupContent(21, "<img src=\"images/sketch-redo.svg\">");
                    header.CloseElement();

                    header.OpenElement(23, "button");
                    header.AddAttribute(24, "class", "toolbar-button image");
                    header.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImageClicked));
                    header.AddMarkupContent(27, "<img src=\"images/sketch-full_image.svg\">");
                    header.CloseElement();

                    header.OpenComponent<MudButton>(29);
                    // Clearing does not happen directly. ClearSketchClicked first shows a
                    // confirmation alert.
                    header.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSketchClicked));
                    header.AddAttribute(31, "Variant", Variant.Text);
                    header.AddAttribute(32, "Color", Color.Primary);
                    header.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddContent(34, JargonManager.MSG_CLEARSKETCH_TITLE)));
                    header.CloseComponent();

                    header.CloseElement();
                }));
                modal.CloseComponent();

                modal.OpenComponent<ModalContent>(36);
                modal.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(38, "div");
                    content.AddAttribute(39, "class", "sketch-modal");

                    content.OpenElement(41, "div");
                    content.AddAttribute(42, "class", "button-toolbar");

                    // select tool
                    content.OpenElement(44, "div");
                    content.OpenElement(46, "button");
                    // The select button is highlighted when SelectedTool is NONE, which is
                    // selection mode. A click in selection mode switches back to the remembered
                    // PickerTool; otherwise it switches to NONE. For example, with PickerTool LINE
                    // in selection mode, a click makes LINE active again.
                    content.AddAttribute(47, "class", "picker-button select-picker-button " + (sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE ? " selected" : ""));
                    content.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        SetTool(sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE ? sketchHelper.PickerTool : SketchV2Helper.SketchTool.NONE)));
                    content.AddContent(50, GetToolIcon(SketchV2Helper.SketchTool.NONE));
                    content.CloseElement();
                    content.CloseElement();

                    // drawing tool picker
                    content.OpenElement(52, "div");
                    content.OpenElement(54, "button");
                    // The drawing-tool button always shows PickerTool's icon and is highlighted
                    // whenever a drawing tool is active. Its open/closed class follows
                    // selectToolOpen.
                    content.AddAttribute(55, "class", "picker-button tool-picker-button " + (sketchHelper.SelectedTool != SketchV2Helper.SketchTool.NONE ? " selected" : "") + " " + (selectToolOpen ? " open" : " closed"));
                    content.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectTool));
                    content.AddContent(58, GetToolIcon(sketchHelper.PickerTool));
                    if (sketchHelper.SelectedTool != SketchV2Helper.SketchTool.NONE)
                    {
                        content.AddContent(59, new MarkupString(CaretIcon));
                    }
                    content.CloseElement();
                    content.OpenComponent<MudPopover>(61);
                    content.AddAttribute(62, "Open", selectToolOpen);
                    content.AddAttribute(63, "AnchorOrigin", Origin.BottomLeft);
                    // The popover hangs from the top centre in selection mode and from the top
                    // left otherwise. The color and size popovers below use the same rule.
                    content.AddAttribute(64, "TransformOrigin", sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE ? Origin.TopCenter : Origin.TopLeft);
                    content.AddAttribute(65, "ChildContent", (RenderFragment)(popover =>
                    {
                        popover.OpenComponent<ToolPicker>(66);
                        popover.AddAttribute(67, "Tool", sketchHelper.PickerTool);
                        // ToolPicker receives SetTool as a plain Action, so picking a tool also
                        // closes this popover and forces a re-render.
                        popover.AddAttribute(68, "SetTool", new Action<SketchV2Helper.SketchTool>(SetTool));
                        popover.CloseComponent();
                    }));
                    content.CloseComponent();
                    // The overlay is visible only while the popover is open. A click on it calls
                    // ToggleSelectTool, which flips selectToolOpen back to false when a drawing
                    // tool is active.
                    content.OpenComponent<MudOverlay>(70);
                    content.AddAttribute(71, "Visible", selectToolOpen);
                    content.AddAttribute(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectTool));
                    content.CloseComponent();
                    content.CloseElement();

                    // Adds a spacer ahead of the object-specific buttons, but only while an object
                    // is selected.
                    if (sketchHelper?.ObjectSelected ?? false)
                    {
                        content.AddMarkupContent(73, "<div class=\"spacer\"></div>");
                    }

                    if (sketchHelper?.EditVisible ?? false)
                    {
                        content.OpenElement(74, "button");
                        content.AddAttribute(75, "class", "picker-button edit-text");
                        // Opens the helper's text prompt for the selected object. The helper
                        // reaches the dialog through the ShowTextPrompt callback given to its
                        // constructor.
                        content.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.OpenTextPromptForCurrentSelection()));
                        content.AddMarkupContent(78, "<img src=\"images/sketch-edit.svg\">");
                        content.CloseElement();
                    }

                    // Color and size pickers appear when a drawing tool is active or an object is
                    // selected. In selection mode with nothing selected they are hidden.
                    if (sketchHelper.SelectedTool != SketchV2Helper.SketchTool.NONE || (sketchHelper?.ObjectSelected ?? false))
                    {
                        // color picker
                        content.OpenElement(79, "div");
                        content.OpenElement(81, "button");
                        content.AddAttribute(82, "class", "picker-button color-picker-button " + (selectColorOpen ? " open" : " closed"));
                        content.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectColor));
                        content.OpenElement(85, "div");
                        content.AddAttribute(86, "class", "color-icon");
                        // The swatch takes its color from the helper's SelectedColor, not from
                        // SketchColor, so it shows the helper's state even before the picker has
                        // been used. The color is converted to hex and prefixed with '#'.
                        content.AddAttribute(87, "style", "background:#" + Colors.RGBATo6DigitHex(sketchHelper.SelectedColor) + ";");
                        content.CloseElement();
                        content.AddContent(90, new MarkupString(CaretIcon));
                        content.CloseElement();
                        content.OpenComponent<MudPopover>(92);
                        content.AddAttribute(93, "Open", selectColorOpen);
                        content.AddAttribute(94, "AnchorOrigin", Origin.BottomLeft);
                        content.AddAttribute(95, "TransformOrigin", sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE ? Origin.TopCenter : Origin.TopLeft);
                        content.AddAttribute(96, "ChildContent", (RenderFragment)(popover =>
                        {
                            popover.OpenComponent<MudColorPicker>(97);
                            popover.AddAttribute(98, "ShowToolbar", true);
                            // No alpha slider is shown, so the user picks only the color itself.
                            popover.AddAttribute(99, "ShowAlpha", false);
                            popover.AddAttribute(100, "ShowColorField", true);
                            popover.AddAttribute(101, "ShowPreview", true);
                            popover.AddAttribute(102, "ShowSliders", true);
                            popover.AddAttribute(103, "ShowInputs", false);
                            popover.AddAttribute(104, "ColorPickerMode", ColorPickerMode.HEX);
                            popover.AddAttribute(105, "ColorPickerView", ColorPickerView.Grid);
                            popover.AddAttribute(106, "PickerVariant", PickerVariant.Static);
                            popover.AddAttribute(107, "Value", SketchColor);
                            // Assigning SketchColor runs its setter, which forwards the color to
                            // the helper.
                            popover.AddAttribute(108, "ValueChanged", EventCallback.Factory.Create<MudColor>(this, color => SketchColor = color));
                            popover.CloseComponent();
                        }));
                        content.CloseComponent();
                        content.OpenComponent<MudOverlay>(110);
                        content.AddAttribute(111, "Visible", selectColorOpen);
                        content.AddAttribute(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectColor));
                        content.CloseComponent();
                        content.CloseElement();

                        // size picker
                        content.OpenElement(114, "div");
                        content.OpenElement(116, "button");
                        content.AddAttribute(117, "class", "picker-button size-picker-button " + (selectSizeOpen ? " open" : " closed"));
                        content.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectSize));
                        content.AddMarkupContent(120, "<img src=\"images/sketch-size.svg\">");
                        content.AddContent(121, new MarkupString(CaretIcon));
                        content.CloseElement();
                        content.OpenComponent<MudPopover>(123);
                        content.AddAttribute(124, "Open", selectSizeOpen);
                        content.AddAttribute(125, "AnchorOrigin", Origin.BottomLeft);
                        content.AddAttribute(126, "TransformOrigin", sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE ? Origin.TopCenter : Origin.TopLeft);
                        // The size popover's content comes from SizePickerContent, passed as a
                        // method group.
                        content.AddAttribute(127, "ChildContent", (RenderFragment)SizePickerContent);
                        content.CloseComponent();
                        content.OpenComponent<MudOverlay>(132);
                        content.AddAttribute(133, "Visible", selectSizeOpen);
                        content.AddAttribute(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSelectSize));
                        content.CloseComponent();
                        content.CloseElement();
                    }

                    // The buttons for the selected object (delete, bring forward, send backward)
                    // appear only while something is selected.
                    if (sketchHelper?.ObjectSelected ?? false)
                    {
                        content.OpenElement(135, "button");
                        content.AddAttribute(136, "class", "picker-button delete");
                        content.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.DeleteSelectedObject()));
                        content.AddMarkupContent(139, "<img src=\"images/sketch-empty_trash.svg\">");
                        content.CloseElement();

                        content.OpenElement(141, "button");
                        content.AddAttribute(142, "class", "picker-button bring-forward");
                        content.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.BringForward()));
                        content.AddMarkupContent(145, "<img src=\"images/sketch-bring_forward.svg\">");
                        content.CloseElement();

                        content.OpenElement(147, "button");
                        content.AddAttribute(148, "class", "picker-button send-back");
                        content.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sketchHelper.SendBackward()));
                        content.AddMarkupContent(151, "<img src=\"images/sketch-bring_backward.svg\">");
                        content.CloseElement();
                    }

                    content.CloseElement();

                    content.OpenElement(153, "div");
                    content.AddAttribute(154, "class", "sketch");
                    // The container gets the size computed by SetSketchSize. The iframe id
                    // sketchIFrame must match the id passed to iframePostMessage in OnInitialized,
                    // or commands will not reach the editor.
                    content.AddAttribute(155, "style", "width:" + sketchWidth.ToString() + "px;height:" + sketchHeight.ToString() + "px;");
                    content.AddMarkupContent(157, "<iframe src=\"sketch/sketch.html\" id=\"sketchIFrame\"></iframe>");
                    content.CloseElement();

                    content.CloseElement();
                }));
                modal.CloseComponent();

                modal.OpenComponent<ModalFooter>(159);
                modal.AddAttribute(160, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<MudButton>(161);
                    // Cancel closes the modal without reading the sketch value. DoneClicked is the
                    // only path that sends a value to the field.
                    footer.AddAttribute(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                    footer.AddAttribute(163, "Color", Color.Secondary);
                    footer.AddAttribute(164, "Variant", Variant.Filled);
                    footer.AddAttribute(165, "ChildContent", (RenderFragment)(button => button.AddContent(166, JargonManager.BUTTON_CANCEL)));
                    footer.CloseComponent();

                    footer.OpenComponent<MudButton>(168);
                    footer.AddAttribute(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
                    footer.AddAttribute(170, "Color", Color.Primary);
                    footer.AddAttribute(171, "Variant", Variant.Filled);
                    footer.AddAttribute(172, "ChildContent", (RenderFragment)(button => button.AddContent(173, JargonManager.BUTTON_DONE)));
                    footer.CloseComponent();
                }));
                modal.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders SizePicker with the current size and hands it the helper's SetSize directly.
        /// Unlike SetTool, choosing a size here neither closes the popover nor triggers a re-render
        /// from this component.
        /// </summary>
        void SizePickerContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SizePicker>(128);
            builder.AddAttribute(129, "Size", sketchHelper.SelectedSize);
            builder.AddAttribute(130, "SetSize", new Action<int>(sketchHelper.SetSize));
            builder.CloseComponent();
        }

        /// <summary>
        /// Subscribes to two events owned by objects that outlive this modal, which is why Dispose
        /// removes exactly these handlers. The helper is built with three things: a sender that
        /// posts (action, parameters) to the iframe, the field's value view model, and the
        /// text-prompt callback.
        /// </summary>
        protected override void OnInitialized()
        {
            IFrameHelper.ReceivedMessage += ReceivedMessageFromIFrame;
            Microsoft.Maui.Controls.Application.Current.MainPage.SizeChanged += SizeChanged;

            sketchHelper = new SketchV2Helper(
                async (action, parameters) =>
                {
                    await JS.InvokeVoidAsync("iframePostMessage", "sketchIFrame", action, parameters);
                },
                FieldView.FieldValueViewModel,
                ShowTextPrompt);

            // Each helper change event re-renders the toolbar. StateHasChanged is marshalled to
            // the UI thread first, so the undo/redo, edit and selection buttons refresh even when
            // the helper raises these events from another thread.
            sketchHelper.OnEditVisibleChanged += (_, __) => Threads.InvokeToUIThread(() => StateHasChanged());
            sketchHelper.OnUndoAvailableChanged += (_, __) => Threads.InvokeToUIThread(() => StateHasChanged());
            sketchHelper.OnRedoAvailableChanged += (_, __) => Threads.InvokeToUIThread(() => StateHasChanged());
            sketchHelper.OnObjectSelectedChanged += (_, __) => Threads.InvokeToUIThread(() => StateHasChanged());

            // SetSketchSize runs last so that sketchHelper already exists when it calls Resize.
            SetSketchSize();
        }

        /// <summary>
        /// Open state of the tool, color and size popovers. Each flag is flipped by its own button
        /// and overlay. SetTool also clears selectToolOpen.
        /// </summary>
        bool selectToolOpen;
        bool selectColorOpen;
        bool selectSizeOpen;

        /// <summary>
        /// Applies the tool and closes the tool popover. ToolPicker calls this through a plain
        /// Action rather than an EventCallback, so Blazor would not re-render on its own;
        /// StateHasChanged is needed here.
        /// </summary>
        void SetTool(SketchV2Helper.SketchTool tool)
        {
            sketchHelper.SetTool(tool);
            selectToolOpen = false;
            StateHasChanged();
        }

        /// <summary>
        /// Shows the image picker. A chosen or captured file goes through OnSelectImageFieldFile
        /// and into SetSketchImage. HasSketchImage tells the picker whether an image already
        /// exists, and the last callback removes it by passing null.
        /// </summary>
        async Task ImageClicked()
        {
            // show the image picker and wait for them to take a photo or choose one from the device
            await ImagePickerHelper.ShowImagePicker(
                (result, imageFromCamera) => ImagePickerHelper.OnSelectImageFieldFile(FieldView.FieldValueViewModel, result, file => sketchHelper.SetSketchImage(file), imageFromCamera),
                (sketchHelper.HasSketchImage),
                () => sketchHelper.SetSketchImage(null));
        }

        /// <summary>
        /// In selection mode, the first click only activates PickerTool and leaves the popover
        /// closed. Once a drawing tool is active, clicks toggle the popover. For example, in
        /// selection mode with PickerTool CIRCLE, one click activates CIRCLE and a second click
        /// opens the picker.
        /// </summary>
        void ToggleSelectTool()
        {
            if (sketchHelper.SelectedTool == SketchV2Helper.SketchTool.NONE)
            {
                SetTool(sketchHelper.PickerTool);
                return;
            }
            selectToolOpen = !selectToolOpen;
        }

        /// <summary>
        /// Flips the color popover. The button and the overlay both call this, so clicking outside
        /// closes it.
        /// </summary>
        void ToggleSelectColor()
        {
            selectColorOpen = !selectColorOpen;
        }

        /// <summary>
        /// Flips the size popover. The button and the overlay both call this, so clicking outside
        /// closes it.
        /// </summary>
        void ToggleSelectSize()
        {
            selectSizeOpen = !selectSizeOpen;
        }

        /// <summary>
        /// Given to the helper as its text-input callback. It opens a dialog prefilled with
        /// currentText and passes doneAction to TextPrompt unchanged.
        /// </summary>
        void ShowTextPrompt(string currentText, Action<bool, string> doneAction)
        {
            TextPrompt.Show(dialogService, JargonManager.SKETCH_ENTERTEXT, currentText, doneAction);
        }

        /// <summary>
        /// Fits the sketch into the safe area. The width is the safe-area width minus 32, capped at
        /// 800; the height is the safe-area height minus 196. The aspect ratio is taken from the
        /// field's crop W/H. For example, a 1024x768 safe area gives 800 available width and 572
        /// available height, and a 400x300 crop gives a ratio of about 1.333.
        /// </summary>
        private void SetSketchSize()
        {
            var size = WindowHelper.SafeAreaPageSize;
            var availableWidth = Math.Min((float)size.Width - 32f, 800f);
            var availableHeight = (float)size.Height - 196f;
            // W and H are cast to float before dividing, so the result is a fractional ratio
            // rather than an integer quotient.
            var imageRatio = (float)FieldView.FieldValueViewModel.Field.BackgroundCropDimensions.W.Value / (float)FieldView.FieldValueViewModel.Field.BackgroundCropDimensions.H.Value;
            var sketchSize = Drawing.CalculateMaxSizeWithAspectRatio(availableWidth, availableHeight, (float)imageRatio);


            // The casts to int truncate, so a computed width of 799.9 becomes 799.
            sketchWidth = (int)sketchSize.X;
            sketchHeight = (int)sketchSize.Y;

            // Tells the helper the new size. In OnInitialized the helper has just been created, so
            // this also sets its initial size.
            sketchHelper?.Resize(sketchWidth, sketchHeight);

            // Re-renders so the container's inline width and height pick up the new values. This
            // matters most when the call comes from the page's SizeChanged event rather than from
            // a Blazor event.
            StateHasChanged();
        }

        /// <summary>
        /// Recomputes the sketch size whenever the MAUI main page is resized.
        /// </summary>
        private void SizeChanged(object sender, EventArgs e)
        {
            SetSketchSize();
        }

        /// <summary>
        /// Forwards the raw data of each message from the static IFrameHelper event to the helper,
        /// without filtering by sender.
        /// </summary>
        private void ReceivedMessageFromIFrame(object sender, IFrameHelper.IFrameMessageEventArgs e)
        {
            sketchHelper.MessageFromWebView(e.Data);
        }

        /// <summary>
        /// Static entry point. It resolves ModalService from the service locator and opens this
        /// component, supplying only the FieldView parameter.
        /// </summary>
        public static void Show(FieldView fieldView)
        {
            Services.Get<ModalService>().Show(typeof(SketchModal), new Dictionary<string, object>
            {
                { nameof(FieldView), fieldView },

            });
        }

        /// <summary>
        /// Confirmation before erasing. DeleteAllObjects runs only when the Clear button is
        /// pressed; Cancel does nothing.
        /// </summary>
        void ClearSketchClicked()
        {
            // action sheet to confirm clear
            EncapsulatedSingleton<Alert>.SingletonInstance.Show(
                JargonManager.MSG_CLEARSKETCH_TITLE,
                JargonManager.MSG_CLEARSKETCH,
                JargonManager.BUTTON_CLEAR,
                sketchHelper.DeleteAllObjects,
                JargonManager.BUTTON_CANCEL,
                () => { },
                null);
        }

        void CancelClicked()
        {
            modalService.Close(Instance);
        }

        /// <summary>
        /// Waits for the helper's value, then sends it to the calculation on a worker thread
        /// without awaiting it. The modal therefore closes straight away, and the calculation
        /// finishes afterwards.
        /// </summary>
        async Task DoneClicked()
        {
            var value = await sketchHelper.GetValue();
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(value));
            });

            modalService.Close(Instance);
        }

        /// <summary>
        /// Removes the two handlers added in OnInitialized, so the static iframe event and the main
        /// page no longer call into this component once it is gone.
        /// </summary>
        public void Dispose()
        {
            IFrameHelper.ReceivedMessage -= ReceivedMessageFromIFrame;
            Microsoft.Maui.Controls.Application.Current.MainPage.SizeChanged -= SizeChanged;
        }

        /// <summary>
        /// Maps a tool to its inline SVG icon for the toolbar and picker buttons. NONE gets a
        /// pointer icon for selection mode. Any tool not listed in the switch falls through to the
        /// default pencil icon.
        /// </summary>
        public static MarkupString GetToolIcon(SketchV2Helper.SketchTool tool)
        {
            switch (tool)
            {
                case SketchV2Helper.SketchTool.ARROW:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"arrows_long_right\" transform=\"translate(2.000000, 6.000000)\" stroke=\"#000000\" stroke-width=\"2\" class=\"strokeColor\"><path d=\"M17.1320811,5 L0,5\" id=\"Shape\"></path><polyline id=\"Shape\" points=\"12.8373799 0 17.5097656 4.67238576 12.8373799 9.34477151\"></polyline></g></g></svg>");
                case SketchV2Helper.SketchTool.NONE:
                    return new MarkupString("<svg width=\"18\" height=\"22\" viewBox=\"0 0 23 27\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M21.0402 15.5258L1.47795 1.75224L4.5642 25.7062L11.1642 17.4285L21.0402 15.5258Z\" stroke=\"black\" /></svg>");
                case SketchV2Helper.SketchTool.LINE:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"line\" transform=\"translate(3.000000, 3.000000)\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"><path d=\"M0,15 L15,0\" id=\"Shape\"></path></g></g></svg>");
                case SketchV2Helper.SketchTool.HIGHLIGHT:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"chisel_tip_marker\" transform=\"translate(11.313708, 8.435029) rotate(-45.000000) translate(-11.313708, -8.435029) translate(2.813708, 0.935029)\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"><polyline id=\"XMLID_772_\" points=\"10.3908653 0 5.39785208 5.06048633 3.576077 9.31129484 1.88924823 10.9981236 5.19543263 14.304308 6.8822614 12.6174792 11.1330699 10.7957042 16.1935562 5.80269099\"></polyline><path d=\"M7.28710031,3.1712381 L13.0223181,8.97392909\" id=\"Shape\" stroke-linejoin=\"round\"></path><path d=\"M5.39785208,5.06048633 L11.1330699,10.8631773\" id=\"Shape\" stroke-linejoin=\"round\"></path><polyline id=\"Shape\" points=\"4.38575482 13.6970497 3.1712381 14.8440932 0.404838906 13.8994691 2.49650659 11.8078014\"></polyline></g></g></svg>");
                case SketchV2Helper.SketchTool.CIRCLE:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"circled\" transform=\"translate(2.000000, 2.000000)\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"><circle id=\"Oval\" cx=\"9\" cy=\"9\" r=\"9\"></circle></g></g></svg>");
                case SketchV2Helper.SketchTool.TEXT:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"type\" transform=\"translate(3.000000, 3.000000)\" stroke=\"#000000\" stroke-width=\"2\" class=\"strokeColor\"><path d=\"M8,17 L8,0\" id=\"Shape\"></path><path d=\"M0,0 L16,0\" id=\"Shape\"></path></g></g></svg>");
                case SketchV2Helper.SketchTool.RECTANGLE:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"rectangle\" transform=\"translate(2.000000, 4.000000)\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"><rect id=\"Rectangle-path\" x=\"0\" y=\"0\" width=\"18\" height=\"13\"></rect></g></g></svg>");
                case SketchV2Helper.SketchTool.FILL:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"fill_color\" transform=\"translate(1.000000, 1.000000)\" stroke=\"#333333\" stroke-width=\"1.5\" class=\"strokeColor\"><path d=\"M15,9.97142857 L7.02857143,2 L0.514285714,8.51428571 C-0.171428571,9.2 -0.171428571,10.3142857 0.514285714,11 L6,16.4857143 C6.68571429,17.1714286 7.8,17.1714286 8.48571429,16.4857143 L15,9.97142857 Z\" id=\"Shape\"></path><path d=\"M5,0 L7,2\" id=\"Shape\"></path><path d=\"M19,18.3333333 C19,17.4166667 17.5,15 17.5,15 C17.5,15 16,17.4166667 16,18.3333333 C16,19.25 16.675,20 17.5,20 C18.325,20 19,19.25 19,18.3333333 Z\" id=\"Shape\"></path></g></g></svg>");
                case SketchV2Helper.SketchTool.TRIANGLE:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"triangle\" transform=\"translate(2.000000, 4.000000)\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"><polygon id=\"Shape\" points=\"0 14 8.5 0 17 14\"></polygon></g></g></svg>");
                default:
                    return new MarkupString("<svg width=\"22px\" height=\"22px\" viewBox=\"0 0 22 22\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\"><g id=\"Artboard\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"pencil\"><path d=\"M16.6590427,2.46447015 L17.3781645,1.74534835 C18.1871765,0.936336324 19.4456396,0.936336324 20.2546517,1.74534835 C21.0636637,2.55436037 21.0636637,3.81282352 20.2546517,4.62183554 L19.5355299,5.34095734\" id=\"Shape\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"></path><path d=\"M13.602775,4.53194532 L17.4680547,8.39722498\" id=\"Shape\" stroke=\"#000000\" stroke-width=\"1.5\" class=\"strokeColor\"></path><polyline id=\"Shape\" stroke=\"#000000\" stroke-width=\"1.5\" points=\"6.32166681 19.6335031 5.60254501 16.397455 2.36649692 15.6783332\" class=\"strokeColor\"></polyline><polygon id=\"Shape\" stroke=\"#000000\" class=\"strokeColor\" stroke-width=\"1.5\" points=\"6.05199614 19.9031738 1.10803377 20.8919662 2.09682625 15.9480039 16.1197013 1.9251288 20.0748712 5.88029869\"></polygon><polygon id=\"Shape\" fill=\"#000000\" fill-rule=\"nonzero\" points=\"4.25419164 20.2627347 1.10803377 20.8919662 1.73726535 17.7458084\" class=\"fillColor\"></polygon></g></g></svg>");
            }
        }

    }
}
