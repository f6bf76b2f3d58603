/*
 * Displays a form document by rendering one empty div and handing all drawing to a JavaScript
 * module, then keeps the two sides in sync. During initialization each page and field gets a
 * reference object: each field's object holds a new Guid and prebuilt callbacks. After the first
 * render the JS module is created and given serialized pages. Only then are the callbacks attached
 * to the view-model events, the module is told to draw into the div, and page background images
 * are streamed in. Changes are pushed to JS keyed by page id and reference id. JS calls back into
 * `Tapped`, `SendToCalc` and `GetImageUrl` with those reference ids, and `DisposeAsync` undoes the
 * subscriptions and frees images and interop objects.
 */
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer.Drawing;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using Mobile.UI.Components;
using Mobile.UI.Pages.FormEditor.Editors;
using Mobile.UI.Pages.FormEditor.Editors.FileAttachment;
using Mobile.UI.Pages.FormEditor.Editors.Sketch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PointF = DrabeRia.Common.PdfGenerator.Core.Models.PointF;
using RectF = DrabeRia.Common.PdfGenerator.Core.Models.RectF;

namespace Mobile.UI.Pages.FormEditor.FormView
{
    /// <summary>
    /// Blazor component that owns the JS form view and must be disposed so that view-model events
    /// stop reaching a dead JS module.
    /// </summary>
    public class FormView2 : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Must be set before initialization, because `OnInitializedAsync` enumerates its pages and
        /// each page's `Fields` to build the reference tables.
        /// </summary>
        [Parameter]
        public DocumentView DocumentView { get; set; }

        [Inject] FormManager formManager { get; set; }
        [Inject] IJSRuntime JS { get; set; }

        /// <summary>
        /// Filled by the capture in `BuildRenderTree` and passed to the JS `initialRender` call, so
        /// it is valid only after the first render.
        /// </summary>
        private ElementReference formViewElement;

        /// <summary>
        /// Stays null until the first `OnAfterRenderAsync` finishes creating it. Change callbacks
        /// are subscribed only after that, which is why they can use it directly.
        /// </summary>
        private IJSObjectReference formViewJS;
        /// <summary>
        /// Lets the JS module call the `[JSInvokable]` methods on this instance. It is released at
        /// the end of `DisposeAsync`.
        /// </summary>
        private DotNetObjectReference<FormView2> dotNetFormView;

        private PanZoomView panZoomView;

        private List<Guid> visiblePages = new List<Guid>();
        /// <summary>
        /// Collects every URL returned by `LoadImageIntoMemory`, both page backgrounds and those
        /// requested through `GetImageUrl`, so `DisposeAsync` can release each one.
        /// </summary>
        private List<string> imageUrls = new List<string>();

        /// <summary>
        /// One entry per page, in `DocumentView.Pages` order, holding the delegate that is later
        /// added to and removed from the page's visibility event.
        /// </summary>
        private List<PageViewReference> pageViewReferences = new List<PageViewReference>();
        /// <summary>
        /// Maps the Guid shared with JS to its field. JS callbacks look fields up here, and
        /// `GetJSPage` searches it in reverse to find a field's id.
        /// </summary>
        private Dictionary<Guid, FieldViewReference> fieldViewReferences = new Dictionary<Guid, FieldViewReference>();


        /// <summary>
        /// Renders only a single empty div; all page and field markup is produced by the JS module
        /// inside it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-view");
            builder.AddAttribute(2, "b-b68uen8cfu");
            // Stores the div's reference so that `OnAfterRenderAsync` can pass it to the JS
            // `initialRender` call.
            builder.AddElementReferenceCapture(3, value => formViewElement = value);
            builder.CloseElement();
        }

        /// <summary>
        /// Contains no awaits, so the reference tables are complete before the first render and
        /// before `GetJSPages` reads them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            foreach (var pageView in DocumentView.Pages)
            {

                //binding necessary events together for mapping.
                var pageViewReference = new PageViewReference
                {
                    PageView = pageView,
                    OnIsVisibleChanged = () => OnPageIsVisibleChanged(pageView),
                  
                };

                // Subscription to the page's event is deferred to the first render, after the JS
                // module exists.
                pageViewReferences.Add(pageViewReference);

                foreach (var fieldView in pageView.Fields)
                {

                    // A new Guid per field, created at each initialization, so ids known to JS are
                    // unique within this component instance and are never reused.
                    var reference = new FieldViewReference()
                    {
                        ReferenceId = Guid.NewGuid(),
                        PageView = pageView,
                        FieldView = fieldView,

                    };

                    // Each lambda captures the loop-local `reference`, so it reports its own
                    // field. The delegate is stored rather than rebuilt, because `-=` in
                    // `DisposeAsync` only removes the exact instance that was added.
                    reference.OnValueChanged = () => OnValueChanged(reference);
                    reference.OnBackgroundColorChanged = () => OnBackgroundColorChanged(reference);
                    reference.OnForegroundColorChanged = () => OnForegroundColorChanged(reference);
                    reference.OnIsVisibleChanged = () => OnIsVisibleChanged(reference);
                    reference.OnIsLockedChanged = () => OnIsLockedChanged(reference);
                    fieldViewReferences.Add(reference.ReferenceId, reference);
                }
            }

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // All JS setup runs once; later renders change nothing here, since the render tree is
            // just the div.
            if (firstRender)
            {
                dotNetFormView = DotNetObjectReference.Create(this);
                // Calls a global JS function that receives the .NET reference and returns the
                // module object used for every later call.
                formViewJS = await JS.InvokeAsync<IJSObjectReference>("initializeFormView", dotNetFormView);

                // Pages are serialized and sent before any event is subscribed, so a change cannot
                // be pushed for a page the module does not yet know.
                await formViewJS.InvokeVoidAsync(
                    "initialize",
                    await GetJSPages()
                );

                // Subscribing here, after `initialize`, means view-model changes are only
                // forwarded once `formViewJS` is set.
                foreach (var pageViewReference in pageViewReferences)
                {
                    pageViewReference.PageView.OnIsVisibleChanged += pageViewReference.OnIsVisibleChanged;
                }

                foreach (var fieldViewReference in fieldViewReferences)
                {
                    fieldViewReference.Value.FieldView.OnValueChanged += fieldViewReference.Value.OnValueChanged;
                    fieldViewReference.Value.FieldView.OnBackgroundColorChanged += fieldViewReference.Value.OnBackgroundColorChanged;
                    fieldViewReference.Value.FieldView.OnForegroundColorChanged += fieldViewReference.Value.OnForegroundColorChanged;
                    fieldViewReference.Value.FieldView.OnIsVisibleChanged += fieldViewReference.Value.OnIsVisibleChanged;
                    fieldViewReference.Value.FieldView.OnIsLockedChanged += fieldViewReference.Value.OnIsLockedChanged;
                }

                // Drawing starts only after the pages are registered and the events are wired.
                await formViewJS.InvokeVoidAsync("initialRender", formViewElement);

                // Background images load one page at a time, each awaited. A page's image is
                // addressed by its `Number`, not its `Id`, and every URL is kept for cleanup.
                foreach (var pageView in DocumentView.Pages)
                {
                    var imageUrl = await StreamedImageHelper.LoadImageIntoMemory(pageView.BackgroundImageFile.Location, JS);
                    imageUrls.Add(imageUrl);
                    await formViewJS.InvokeVoidAsync("setPageBackgroundImage", pageView.Number, imageUrl);
                }
            }


        }

        /// <summary>
        /// Forwards a page's visibility change by handing a JS call to `Threads.InvokeToUIThread`;
        /// this method itself does not await the call.
        /// </summary>
        protected void OnPageIsVisibleChanged(PageView pageView)
        {

            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onPageIsVisibleChanged",
                    pageView.Page.Id,
                    pageView.IsVisible
                );
            });
        }


        /// <summary>
        /// Recomputes the field's whole JS value through `GetJSValue`, which may await file paths,
        /// and sends it with the page id and reference id.
        /// </summary>
        protected void OnValueChanged(FieldViewReference fieldViewReference)
        {
            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onValueChanged",
                    fieldViewReference.PageView.Page.Id,
                    fieldViewReference.ReferenceId,
                    await GetJSValue(fieldViewReference.FieldView)
                );
            });
        }

        /// <summary>
        /// Sends the new background color in the three forms built by `GetJSColor`.
        /// </summary>
        protected void OnBackgroundColorChanged(FieldViewReference fieldViewReference)
        {
            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onBackgroundColorChanged",
                    fieldViewReference.PageView.Page.Id,
                    fieldViewReference.ReferenceId,
                    GetJSColor(fieldViewReference.FieldView.BackgroundColor)
                );
            });
        }

        /// <summary>
        /// Same pattern as the background color, but for the foreground color.
        /// </summary>
        protected void OnForegroundColorChanged(FieldViewReference fieldViewReference)
        {
            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onForegroundColorChanged",
                    fieldViewReference.PageView.Page.Id,
                    fieldViewReference.ReferenceId,
                    GetJSColor(fieldViewReference.FieldView.ForegroundColor)
                );
            });
        }

        /// <summary>
        /// Sends the field's current visibility flag, read when the queued call runs.
        /// </summary>
        protected void OnIsVisibleChanged(FieldViewReference fieldViewReference)
        {
            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onIsVisibleChanged",
                    fieldViewReference.PageView.Page.Id,
                    fieldViewReference.ReferenceId,
                    fieldViewReference.FieldView.IsVisible
                );
            });
        }

        /// <summary>
        /// Sends the lock state that JS receives. `Tapped` also checks the lock on the .NET side.
        /// </summary>
        protected void OnIsLockedChanged(FieldViewReference fieldViewReference)
        {
            Threads.InvokeToUIThread(async () =>
            {
                await formViewJS.InvokeVoidAsync(
                    "onIsLockedChanged",
                    fieldViewReference.PageView.Page.Id,
                    fieldViewReference.ReferenceId,
                    fieldViewReference.FieldView.IsLocked
                );
            });
        }

        // Dispose
        public async ValueTask DisposeAsync()
        {
            // Teardown order: events are detached first so no further JS calls are queued, then
            // image memory is released, then the JS module, and last the .NET reference JS used to
            // call back.
            foreach (var pageViewReference in pageViewReferences)
            {
                pageViewReference.PageView.OnIsVisibleChanged -= pageViewReference.OnIsVisibleChanged;
            }

            foreach (var fieldViewReference in fieldViewReferences)
            {
                fieldViewReference.Value.FieldView.OnValueChanged -= fieldViewReference.Value.OnValueChanged;
                fieldViewReference.Value.FieldView.OnBackgroundColorChanged -= fieldViewReference.Value.OnBackgroundColorChanged;
                fieldViewReference.Value.FieldView.OnForegroundColorChanged -= fieldViewReference.Value.OnForegroundColorChanged;
                fieldViewReference.Value.FieldView.OnIsVisibleChanged -= fieldViewReference.Value.OnIsVisibleChanged;
                fieldViewReference.Value.FieldView.OnIsLockedChanged -= fieldViewReference.Value.OnIsLockedChanged;
            }

            // Iterates a copied list, so an URL added to `imageUrls` during an awaited cleanup
            // cannot break the enumeration.
            foreach (var url in imageUrls.Select(x => x).ToList())
            {
                await StreamedImageHelper.CleanupImageFromMemory(url, JS);
            }

            // `formViewJS` is still null if the component is disposed before its first render
            // finished setup.
            if (formViewJS != null)
            {
                await formViewJS.DisposeAsync();
            }

            dotNetFormView?.Dispose();
        }




        /// <summary>
        /// Called from JS for images it needs, such as field images. Each URL is recorded so
        /// `DisposeAsync` frees it too.
        /// </summary>
        [JSInvokable]
        public async Task<string> GetImageUrl(string location)
        {
            var imageUrl = await StreamedImageHelper.LoadImageIntoMemory(location, JS);
            imageUrls.Add(imageUrl);
            return imageUrl;
        }

        /// <summary>
        /// Called from JS with edited text. An id missing from `fieldViewReferences` throws
        /// `KeyNotFoundException`. The calculation is handed to `Threads.InvokeToWorkerThread`, so
        /// the method returns before it runs.
        /// </summary>
        [JSInvokable]
        public void SendToCalc(Guid referenceId, string value)
        {
            var fieldView = fieldViewReferences[referenceId].FieldView;

            Threads.InvokeToWorkerThread(async () =>
            {
                await fieldView.FieldValueViewModel.SendToCalc(
                    new CalculationFieldValue(value)
                );
            });
        }

        /// <summary>
        /// Called from JS when a field is tapped, and chooses the editor by field type. Locked
        /// fields are ignored, except file attachments, which still open their modal.
        /// </summary>
        [JSInvokable]
        public async Task Tapped(Guid referenceId)
        {
            var fieldView = fieldViewReferences[referenceId].FieldView;

            if(fieldView.IsLocked && fieldView.FieldType != FieldType.FileAttachment)
                return;

            switch (fieldView.FieldType)
            {
                case FieldType.Signature:
                    SignatureModal.Show(fieldView);
                    break;

                case FieldType.Sketch:
                    SketchModal.Show(fieldView);
                    break;

                case FieldType.Location:
                    // A null `RequireMapImage` counts as false and opens the text modal.
                    if (fieldView.FieldValueViewModel.Field.RequireMapImage == true)
                        LocationMapModal.Show(fieldView);
                    else
                        LocationTextModal.Show(fieldView);
                    break;

                case FieldType.Time:
                    TimeModal.Show(fieldView);
                    break;

                // Check fields have no modal: a tap calls `SetValue` on a worker thread, and the
                // resulting change comes back through `OnValueChanged`.
                case FieldType.SingleCheck:
                case FieldType.MultipleCheck:
                case FieldType.ApprovalCheck:
                    Threads.InvokeToWorkerThread(async () =>
                    {
                        await fieldView.SetValue();
                    });
                    break;

                // `value` is null when the field holds no `ImageValue`. The picker is told an
                // image exists only when there is a `FileId`. Its last callback passes null to
                // `SendToCalc` on a worker thread.
                case FieldType.Image:
                    var value = fieldView.Value as ImageValue;
                    await ImagePickerHelper.ShowImagePicker(
                        (result, imageFromCamera) => ImagePickerHelper.OnSelectImageFieldFile(fieldView.FieldValueViewModel, result, async x =>
                        {
                            await fieldView.FieldValueViewModel.SetImageValue(x);
                        }, imageFromCamera),
                        value?.FileId.HasValue == true,
                        () => Threads.InvokeToWorkerThread(async () =>
                        {
                            await fieldView.FieldValueViewModel.SendToCalc(null);
                        })
                    );
                    break;

                case FieldType.Barcode:
                    BarcodeModal.Show(fieldView);
                    break;

                case FieldType.Database:
                    DatabaseModal.Show(fieldView);
                    break;

                case FieldType.Date:
                    DateModal.Show(fieldView);
                    break;

                case FieldType.DateTime:
                    DateTimeModal.Show(fieldView);
                    break;

                case FieldType.DropDown:
                    DropDownModal.Show(fieldView);
                    break;

                case FieldType.FileAttachment:
                    FileAttachmentModal.Show(fieldView);
                    break;

                // `TapESignField` receives the modal opener as a callback instead of the modal
                // being shown directly.
                case FieldType.ESign:
                case FieldType.Initials:
                    Threads.InvokeToWorkerThread(async () =>
                    {
                        await fieldView.FieldValueViewModel.TapESignField(() => ESignModal.Show(fieldView));
                    });
                    break;

                // Any other field type, text fields included, gets no .NET action on tap.
                default:
                    break;
            }




        }









        // GET THINGS
        public async Task<List<JSPage>> GetJSPages()
        {

            // Builds pages sequentially in `DocumentView.Pages` order, awaiting each field value.
            var pages = new List<JSPage>();
            foreach (var pageView in DocumentView.Pages)
            {
                pages.Add(await GetJSPage(pageView));
            }

            return pages;
        }


        public async Task<JSPage> GetJSPage(PageView pageView)
        {
           
            // `BackgroundImage` is left null because images are sent afterwards through
            // `setPageBackgroundImage`.
            var jsPage = new JSPage()
            {
                Id = pageView.Page.Id,
                Number = pageView.Number,
                Dimensions = pageView.Dimensions,
                IsVisible = pageView.IsVisible,
                BackgroundImage = null,
                Fields = new List<JSFieldPosition>()
            };

            if (pageView.Fields != null)
            {
                foreach (var fieldView in pageView.Fields)
                {
                     // The reference id is found by a linear scan comparing field objects. `First`
                     // throws if none matches. Alignment is lowercased, for example "Center"
                     // becomes "center". An empty alignment defaults to "top left" for sketches
                     // and "left" otherwise.
                     var jsFieldPosition = new JSFieldPosition()
                    {
                        ReferenceId = fieldViewReferences.First(x => x.Value.FieldView == fieldView).Key,

                        Padding = fieldView.Padding,
                        Position = fieldView.Position,
                        FieldType = (int)fieldView.FieldType,
                        IsLocked = fieldView.IsLocked,
                        IsVisible = fieldView.IsVisible,

                        Name = fieldView.Name,
                        Description = fieldView.Description,
                        CharacterLimit = fieldView.CharacterLimit,
                        FocusColor = GetJSColor(fieldView.FocusColor),
                        BackgroundColor = GetJSColor(fieldView.BackgroundColor),
                        ForegroundColor = GetJSColor(fieldView.ForegroundColor),
                        FontName = fieldView.FontName,
                        FontSize = fieldView.FontSize,
                        LineHeight = fieldView.LineHeight,
                        Alignment = !string.IsNullOrEmpty(fieldView.Alignment) ? fieldView.Alignment.ToLower() : fieldView.FieldType == FieldType.Sketch ? "top left" : "left",
                        DisplayType = (int)fieldView.DisplayType,

                        MaxSize = fieldView.FieldPositionViewModel.MaxSize,

                        Value = await GetJSValue(fieldView),

                    };

                    jsPage.Fields.Add(jsFieldPosition);
                }
            }

            return jsPage;
        }
        

        /// <summary>
        /// Gives JS the same color as an rgba string, a 6-digit hex string with "#" and a separate
        /// opacity.
        /// </summary>
        public JSColor GetJSColor(Colors.Rgba color)
        {
            return new JSColor() 
            {
                RgbaString = ColorHelper.ToRgbaString(color), 
                HexString = "#" + Colors.RGBATo6DigitHex(color), 
                Opacity = Colors.GetOpacity(color),
            };
        }

        /// <summary>
        /// Builds the value JS draws for a field. Single and multiple checks are handled by field
        /// type first. Other fields are tested by value type, in order, and the first match wins.
        /// An unmatched value yields a `JSValue` with every property null.
        /// </summary>
        public async Task<JSValue> GetJSValue(FieldOnPageView fieldView)
        {

            if (fieldView.FieldType == FieldType.SingleCheck || fieldView.FieldType == FieldType.MultipleCheck)
            {
                return new JSValue
                {
                    IsChecked = fieldView.IsChecked,
                };
            }

            if (fieldView.Value is DateValue dateValue)
            {
                return new JSValue
                {
                    DisplayText = dateValue.DisplayText
                };
               
            }

            if (fieldView.Value is ESignValue eSignValue)
            {
                return new JSValue
                {
                    ImageLocation = eSignValue.FileId == null ? null : eSignValue.FilePath
                };
               
            }

            if (fieldView.Value is FileAttachmentValue fileAttachmentValue)
            {
                // Builds a counted label: 1 gives "1 Attachment", while 0 or a null list gives "0
                // Attachments".
                var count = fileAttachmentValue?.FileAttachments?.Count ?? 0;

                return new JSValue
                {
                    DisplayText = $"{count} Attachment{(count == 1 ? "" : "s")}"
                };
            }

            if (fieldView.Value is ImageValue imageValue)
            {
                return new JSValue
                {
                    ImageLocation = imageValue != null ? await imageValue.GetFilePath() : null
                };
               
            }

            if (fieldView.Value is GpsValue gpsValue)
            {
                // An inline GPS field without text is drawn from an image file; every other
                // display type shows the text.
                if (fieldView.DisplayType == FieldDisplayType.InlineWithoutText)
                {
                    return new JSValue
                    {
                        ImageLocation = gpsValue != null ? await gpsValue.GetFilePath() : null
                    }; 
                }
                else
                {
                    return new JSValue
                    {
                        DisplayText = gpsValue.DisplayText
                    }; 
                }
                
            }

            if (fieldView.Value is SignatureValue signatureValue)
            {
                // A signature with a stored file is shown as that image. Otherwise its lines are
                // computed at the field's `ScaleRatio` and sent as polylines.
                if (signatureValue.FileId.HasValue)
                {
                    return new JSValue
                    {
                        ImageLocation = signatureValue.FilePath
                    };
                }
                else
                {
                    var shapes = SignatureDrawing.GetDrawingLines(fieldView, fieldView.ScaleRatio);

                    return new JSValue
                    {
                        Shapes = shapes.Select(x => (Polyline)x)
                    };
                }

            }

            // A sketch has two layers, a background and a drawing, each sent only when its file id
            // is set.
            if (fieldView.Value is SketchValue sketchValue)
            {
                
                return new JSValue
                {
                    BackgroundImageLocation = sketchValue.FileId.HasValue ? sketchValue.AttachmentFullFilePath : null,
                    DrawImageLocation = sketchValue.DrawFileId.HasValue ? sketchValue.DrawAttachmentFullFilePath : null,
                };
               
            }

            // Text fields carry the raw value, the display text and the placeholder, so JS can
            // edit as well as show them.
            if (fieldView.Value is StringValue stringValue)
            {
                return new JSValue
                {
                    Value = stringValue.Value,
                    DisplayText = stringValue.DisplayText,
                    PlaceholderText = stringValue.PlaceholderText
                };
            }

            return new JSValue();

        }




        /// <summary>
        /// Page data serialized to JS for `initialize`; field order matches `pageView.Fields`.
        /// </summary>
        public class JSPage
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public PointF Dimensions { get; set; }
            public bool IsVisible { get; set; }

            public string BackgroundImage { get; set; }
            public List<JSFieldPosition> Fields { get; set; }

        }

        /// <summary>
        /// Everything JS needs to place, style and fill one field. Enums are sent as ints, and
        /// `ReferenceId` is the key JS uses when calling back.
        /// </summary>
        public class JSFieldPosition
        {
            public Guid ReferenceId { get; set; }
            
            public ThicknessF Padding { get; set; }
            public RectF Position { get; set; }
            public int FieldType { get; set; }
            public bool IsLocked { get; set; }
            public bool IsVisible { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public int? CharacterLimit { get; set; }

            public JSColor FocusColor { get; set; }
            public JSColor BackgroundColor { get; set; }
            public JSColor ForegroundColor { get; set; }
            public string FontName { get; set; }
            public float FontSize { get; set; }
            public float? LineHeight { get; set; }
            public string Alignment { get; set; }
            public int DisplayType { get; set; }
            public int? MaxSize { get; set; }

            public JSValue Value { get; set; }
        }

        /// <summary>
        /// One color in three formats, so JS can use whichever its target needs.
        /// </summary>
        public class JSColor
        {
            public string RgbaString { get; set; }
            public string HexString { get; set; }
            public float Opacity { get; set; }
        }

        /// <summary>
        /// Sparse value object: `GetJSValue` sets only the members that suit the field, and the
        /// rest stay null.
        /// </summary>
        public class JSValue
        {
            public string Value { get; set; }
            public string DisplayText { get; set; }
            public bool? IsChecked { get; set; }
            public string PlaceholderText { get; set; }
            public string ImageLocation { get; set; }
            
            //Only with the sketch field...
            public string BackgroundImageLocation { get; set; }
            public string DrawImageLocation { get; set; }


            /// <summary>
            /// Filled only for signatures without a stored file.
            /// </summary>
            public IEnumerable<Polyline> Shapes { get; set; }
        }


        /// <summary>
        /// Pairs a page with the delegate subscribed to its visibility event, kept so the same
        /// instance can be unsubscribed.
        /// </summary>
        public class PageViewReference
        {
            public PageView PageView { get; set; }
            public Action OnIsVisibleChanged { get; set; }
        }

        /// <summary>
        /// Links a JS-facing Guid to its page and field, and holds the five stored delegates that
        /// are added to and removed from the field's events.
        /// </summary>
        public class FieldViewReference
        {
            public Guid ReferenceId { get; set; }
            public PageView PageView { get; set; }
            public FieldOnPageView FieldView { get; set; }

            
            public Action OnValueChanged { get; set; }
            public Action OnBackgroundColorChanged { get; set; }
            public Action OnForegroundColorChanged { get; set; }
            public Action OnIsVisibleChanged { get; set; }
            public Action OnIsLockedChanged { get; set; }

        }

    }

}
