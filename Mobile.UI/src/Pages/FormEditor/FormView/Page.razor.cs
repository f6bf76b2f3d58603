/*
 * Renders one page of the current form as a div sized to the page's dimensions, holding its
 * background image and its fields. OnInitializedAsync finds the page view by PageViewId and loads
 * the background image URL, sharing loaded URLs between pages through
 * FormView.CachedPageBackgroundUrls. While IsRendered is false only the empty sized div is drawn.
 * Otherwise ShouldRenderAsSvg splits the fields: most go inside one svg layer via RenderSvgField,
 * while TextBox, TextArea and Number fields, and Database or DropDown fields with WrapText, go
 * after it via RenderHtmlField, each through AddField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.FormView.Fields;
using Platform = Client.Core.ServiceAccessLayer.Platform;

namespace Mobile.UI.Pages.FormEditor.FormView
{
    public class Page : ComponentBase
    {
        [Parameter]
        public Guid PageViewId { get; set; }

        [Parameter]
        public bool IsRendered { get; set; }

        PageView pageView { get; set; }

        string backgroundImageUrl;

        #region Injected Properties

        [Inject]
        private DeviceManager deviceManager { get; set; }

        [Inject]
        private Client.Core.BusinessLayer.FormManager formManager { get; set; }

        [Inject]
        private FileManager fileManager { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string width = pageView.Dimensions.X.ToInvariantCultureString();
            string height = pageView.Dimensions.Y.ToInvariantCultureString();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PageViewId.ToString());
            builder.AddAttribute(2, "class", "page");
            builder.AddAttribute(3, "style", $"width:{width}px;height:{height}px;");

            // Until the URL is set the image is skipped; when it is not cached yet, the first
            // render happens while OnInitializedAsync awaits the load and so shows no background.
            if (IsRendered && !string.IsNullOrEmpty(backgroundImageUrl))
            {
                builder.OpenElement(4, "img");
                builder.AddAttribute(5, "src", backgroundImageUrl);
                builder.CloseElement();
            }

            if (IsRendered)
            {
                builder.OpenElement(6, "svg");
                builder.AddAttribute(7, "style", $"position:absolute;width:{width}px;height:{height}px;left:0px;top:0px;");

                // Within each layer fields keep their pageView.Fields order, and the html fields
                // are emitted only after the whole svg element is closed.
                foreach (var field in pageView.Fields.Where(x => ShouldRenderAsSvg(x)))
                {
                    RenderSvgField(builder, field);
                }

                builder.CloseElement();

                foreach (var field in pageView.Fields.Where(x => !ShouldRenderAsSvg(x)))
                {
                    RenderHtmlField(builder, field);
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders a field drawn inside the page's svg layer
        /// </summary>
        private void RenderSvgField(RenderTreeBuilder builder, FieldOnPageView field)
        {
            // Sequence numbers are spaced by two because AddField uses sequence and sequence + 1;
            // each case needs its own pair so the diff never matches one component type against
            // another, e.g. AudioField takes 40 and 41.
            switch (field.FieldType)
            {
                // A checkbox group is placed as one box per item (the position's ItemId).
                case FieldType.CheckBox:
                case FieldType.CheckBoxGroup:
                    AddField<CheckBoxField>(builder, 10, field);
                    break;
                case FieldType.AutoNumber:
                    AddField<AutoNumberField>(builder, 12, field);
                    break;
                case FieldType.Barcode:
                    AddField<BarcodeField>(builder, 14, field);
                    break;
                case FieldType.Database:
                    AddField<DatabaseField>(builder, 16, field);
                    break;
                case FieldType.DropDown:
                    AddField<DropDownField>(builder, 18, field);
                    break;
                case FieldType.Date:
                    AddField<DateField>(builder, 20, field);
                    break;
                case FieldType.Time:
                    AddField<TimeField>(builder, 22, field);
                    break;
                case FieldType.DateTime:
                    AddField<DateTimeField>(builder, 24, field);
                    break;
                case FieldType.Image:
                    AddField<ImageField>(builder, 26, field);
                    break;
                case FieldType.Signature:
                    AddField<SignatureField>(builder, 28, field);
                    break;
                case FieldType.eSignature:
                case FieldType.eSignatureInitials:
                    AddField<ESignField>(builder, 30, field);
                    break;
                case FieldType.Sketch:
                    AddField<SketchField>(builder, 32, field);
                    break;
                case FieldType.GPS:
                    // GPS display type 0 gets the map view; every other value gets the text view.
                    if (field.DisplayType == 0)
                    {
                        AddField<LocationMapField>(builder, 34, field);
                    }
                    else
                    {
                        AddField<LocationTextField>(builder, 36, field);
                    }
                    break;
                case FieldType.FileAttachment:
                    AddField<FileAttachmentField>(builder, 38, field);
                    break;
                case FieldType.Audio:
                    AddField<AudioField>(builder, 40, field);
                    break;
                // Any type not listed here, and not routed to the html layer, is drawn as a
                // LabelField.
                default:
                    AddField<LabelField>(builder, 42, field);
                    break;
            }
        }

        /// <summary>
        /// Renders a field placed as html over the svg layer
        /// </summary>
        private void RenderHtmlField(RenderTreeBuilder builder, FieldOnPageView field)
        {
            // ShouldRenderAsSvg returns false only for the five types listed here, so every field
            // routed to this method matches a case; the html sequences start at 50, past the svg
            // range of 10 to 43.
            switch (field.FieldType)
            {
                case FieldType.TextArea:
                    AddField<TextAreaField>(builder, 50, field);
                    break;
                case FieldType.Database:
                    AddField<DatabaseField>(builder, 52, field);
                    break;
                case FieldType.DropDown:
                    AddField<DropDownField>(builder, 54, field);
                    break;
                case FieldType.TextBox:
                case FieldType.Number:
                    if (deviceManager.Platform == Platform.iOS)
                    {
                        AddField<ContentEditableField>(builder, 56, field);
                    }
                    else
                    {
                        AddField<InputField>(builder, 58, field);
                    }
                    break;
            }
        }

        private static void AddField<TField>(RenderTreeBuilder builder, int sequence, FieldOnPageView field) where TField : IComponent
        {
            builder.OpenComponent<TField>(sequence);
            builder.AddComponentParameter(sequence + 1, "FieldView", field);
            // Keys each component by its position view model Id, so when Fields changes Blazor
            // keeps each instance with its own field position instead of pairing them by order.
            builder.SetKey(field.FieldPositionViewModel.Id);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // pageView is assigned before the first await because Blazor renders as soon as this
            // method yields, and BuildRenderTree reads pageView without a check.
            pageView = formManager.CurrentForm.DocumentView.Pages.FirstOrDefault(x => x.Page.Id == PageViewId);
            // The background is read from the template's files as they are now: the page view
            // keeps the file listed when the form was built, before a download that was still
            // running when the form started.
            var location = pageView.Page.BackgroundImageFile.Location;

            // A page whose background location was already loaded by another page reuses that URL
            // without loading the file again.
            if (FormView.CachedPageBackgroundUrls.ContainsKey(location))
            {
                backgroundImageUrl = FormView.CachedPageBackgroundUrls[location];
            }
            else
            {
                backgroundImageUrl = await Components.StreamedImageHelper.LoadImageIntoMemory(location, JS);
                // TryAdd keeps an entry another page added meanwhile; this page still uses the URL
                // it loaded itself.
                FormView.CachedPageBackgroundUrls.TryAdd(location, backgroundImageUrl);
            }
        }

        private bool ShouldRenderAsSvg(FieldOnPageView fieldView)
        {
            // Database and DropDown fields move to the html layer only when WrapText is true;
            // unwrapped they stay in svg.
            if ((fieldView.FieldType == FieldType.Database || fieldView.FieldType == FieldType.DropDown) && fieldView.WrapText == true)
            {
                return false;
            }

            switch (fieldView.FieldType)
            {
                case FieldType.TextBox:
                case FieldType.TextArea:
                case FieldType.Number:
                    return false;
                default:
                    return true;
            }
        }
    }
}
