/*
 * Shows a modal where the user picks a GPS location for a form field, sees it as a map image and
 * saves it back to the field. On init it either rebuilds the location and image from the field's
 * saved value or fetches the device's current position. The refresh, zoom and map-type buttons
 * each update the shared zoom and mapType state and then call GetAndSetGPSCoordinates, which
 * fetches the position again and reloads the image. The footer's Done and Clear buttons write the
 * result to the field view model on a worker thread and close the modal. The image box is resized
 * whenever the main page changes size, from subscription at init until Dispose.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using Mobile.UI.Common;
using Mobile.UI.Components;
using Mobile.UI.Components.Modal;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Client.Core.ServiceAccessLayer.LocationManager;
using Color = MudBlazor.Color;
using Location = Client.Core.ServiceAccessLayer.Location;

namespace Mobile.UI.Pages.FormEditor.Editors;

public class LocationMapModal : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a valueless attribute to each element this component emits, so style rules keyed on
    /// that attribute apply to them.
    /// </summary>
    private const string CssScope = "b-nmavcfa060";
    /// <summary>
    /// SVG path markup passed to MudButton as the StartIcon of the refresh button.
    /// </summary>
    private const string LocationIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C8.13 2 5 5.13 5 9c0 5.25 7 13 7 13s7-7.75 7-13c0-3.87-3.13-7-7-7zm0 9.5c-1.38 0-2.5-1.12-2.5-2.5s1.12-2.5 2.5-2.5 2.5 1.12 2.5 2.5-1.12 2.5-2.5 2.5z\"/>";

    /// <summary>
    /// Drives the overlay spinner over the image; it is true only while GetAndSetGPSCoordinates is
    /// awaiting the location or the image.
    /// </summary>
    private bool inProgress;
    private int imageWidth;
    private int imageHeight;
    /// <summary>
    /// Either the position restored from the field's saved value or the last one returned by the
    /// location manager; Done writes it to the field.
    /// </summary>
    private Location location;
    private Client.Core.DataAccessLayer.File file;
    /// <summary>
    /// Stays null until a default is taken from the location accuracy; while it is null both
    /// zoom-button checks evaluate false, so neither button is disabled and clicking either does
    /// nothing.
    /// </summary>
    private int? zoom = null;
    /// <summary>
    /// Left at none when a saved value is restored, so no map-type button is filled until a fetch
    /// sets it to roadmap.
    /// </summary>
    private GPSMapType mapType = GPSMapType.none;
    /// <summary>
    /// When non-null, the content shows this text in place of the image and the zoom and map-type
    /// controls.
    /// </summary>
    private string error;

    [Inject]
    private FileManager fileManager { get; set; }

    [Inject]
    private LocationManager locationManager { get; set; }

    [Inject]
    private ModalService modalService { get; set; }

    [Parameter]
    public ModalInstance Instance { get; set; }

    [Parameter]
    public FieldView FieldView { get; set; }

    [Parameter]
    public Action OnClose { get; set; }

    /// <summary>
    /// Sequence numbers must stay unique and fixed per position for render diffing; BuildContent
    /// uses 9 to 83, so the header and footer parts jump to 84 and up.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "Instance", Instance);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<ModalHeader>(3);
            modal.AddComponentParameter(4, "Instance", Instance);
            modal.AddComponentParameter(5, "Title", FieldView.Name);
            modal.CloseComponent();
            modal.AddMarkupContent(6, " ");
            modal.OpenComponent<ModalContent>(7);
            modal.AddAttribute(8, "ChildContent", (RenderFragment)BuildContent);
            modal.CloseComponent();
            modal.AddMarkupContent(84, " ");
            modal.OpenComponent<ModalFooter>(85);
            modal.AddAttribute(86, "ChildContent", (RenderFragment)BuildFooter);
            modal.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(9, "div");
        content.AddAttribute(10, "class", "location-modal");
        content.AddAttribute(11, CssScope);

        content.OpenElement(12, "div");
        content.AddAttribute(13, "class", "button-wrapper");
        content.AddAttribute(14, CssScope);
        content.OpenComponent<MudButton>(15);
        content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshClicked));
        content.AddComponentParameter(17, "Variant", Variant.Filled);
        content.AddComponentParameter(18, "Color", Color.Secondary);
        content.AddComponentParameter(19, "StartIcon", LocationIcon);
        content.AddAttribute(20, "ChildContent", (RenderFragment)(refresh => refresh.AddContent(21, JargonManager.BUTTON_REFRESH)));
        content.CloseComponent();
        content.CloseElement();

        if (error != null)
        {
            content.OpenElement(22, "div");
            content.AddAttribute(23, CssScope);
            content.AddContent(24, error);
            content.CloseElement();
        }
        else
        {
            content.OpenElement(25, "div");
            content.AddAttribute(26, "class", "image-wrapper");
            // Sized in pixels from SetSize so the image and the absolute overlay share one box.
            content.AddAttribute(27, "style", $"width:{imageWidth}px;height:{imageHeight}px;");
            content.AddAttribute(28, CssScope);

            if (file != null)
            {
                content.OpenComponent<StreamedImage>(29);
                content.AddComponentParameter(30, "ImageLocation", file.Location);
                content.AddComponentParameter(31, "Style", "width:100%;height:100%;");
                content.CloseComponent();
            }

            content.OpenComponent<MudOverlay>(32);
            content.AddComponentParameter(33, "LightBackground", true);
            content.AddComponentParameter(34, "Absolute", true);
            content.AddComponentParameter(35, "Visible", inProgress);
            // Keeps inProgress in step if MudOverlay itself changes its visibility.
            content.AddComponentParameter(36, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => inProgress = value));
            content.AddAttribute(37, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenComponent<MudProgressCircular>(38);
                overlay.AddComponentParameter(39, "Color", Color.Secondary);
                overlay.AddComponentParameter(40, "Indeterminate", true);
                overlay.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();

            content.AddMarkupContent(41, " ");
            content.OpenElement(42, "div");
            content.AddAttribute(43, "class", "zoom-wrapper");
            content.AddAttribute(44, CssScope);

            content.OpenComponent<MudButtonGroup>(45);
            content.AddComponentParameter(46, "Color", Color.Primary);
            content.AddComponentParameter(47, "Variant", Variant.Outlined);
            content.AddAttribute(48, "ChildContent", (RenderFragment)(zoomGroup =>
            {
                zoomGroup.OpenComponent<MudButton>(49);
                zoomGroup.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomInClicked));
                // Bounds match ZoomInClicked and ZoomOutClicked: zoom 21 disables zoom-in and zoom
                // 2 disables zoom-out.
                zoomGroup.AddComponentParameter(51, "Disabled", zoom >= 21);
                zoomGroup.AddAttribute(52, "ChildContent", (RenderFragment)(zoomIn => zoomIn.AddContent(53, JargonManager.GPS_ZOOMIN)));
                zoomGroup.CloseComponent();
                zoomGroup.AddMarkupContent(54, " ");
                zoomGroup.OpenComponent<MudButton>(55);
                zoomGroup.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomOutClicked));
                zoomGroup.AddComponentParameter(57, "Disabled", zoom <= 2);
                zoomGroup.AddAttribute(58, "ChildContent", (RenderFragment)(zoomOut => zoomOut.AddContent(59, JargonManager.GPS_ZOOMOUT)));
                zoomGroup.CloseComponent();
            }));
            content.CloseComponent();

            content.AddMarkupContent(60, " ");
            content.OpenComponent<MudButtonGroup>(61);
            content.AddComponentParameter(62, "OverrideStyles", false);
            content.AddAttribute(63, "ChildContent", (RenderFragment)(typeGroup =>
            {
                typeGroup.OpenComponent<MudButton>(64);
                typeGroup.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RoadMapTypeClicked));
                typeGroup.AddComponentParameter(66, "Color", Color.Primary);
                typeGroup.AddComponentParameter(67, "Variant", mapType == GPSMapType.roadmap ? Variant.Filled : Variant.Outlined);
                typeGroup.AddAttribute(68, "ChildContent", (RenderFragment)(road => road.AddContent(69, JargonManager.GPS_MAP)));
                typeGroup.CloseComponent();
                typeGroup.AddMarkupContent(70, " ");
                typeGroup.OpenComponent<MudButton>(71);
                typeGroup.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HybridMapTypeClicked));
                typeGroup.AddComponentParameter(73, "Color", Color.Primary);
                typeGroup.AddComponentParameter(74, "Variant", mapType == GPSMapType.hybrid ? Variant.Filled : Variant.Outlined);
                typeGroup.AddAttribute(75, "ChildContent", (RenderFragment)(hybrid => hybrid.AddContent(76, JargonManager.GPS_SAT)));
                typeGroup.CloseComponent();
                typeGroup.AddMarkupContent(77, " ");
                typeGroup.OpenComponent<MudButton>(78);
                typeGroup.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TerrainMapTypeClicked));
                typeGroup.AddComponentParameter(80, "Color", Color.Primary);
                typeGroup.AddComponentParameter(81, "Variant", mapType == GPSMapType.terrain ? Variant.Filled : Variant.Outlined);
                typeGroup.AddAttribute(82, "ChildContent", (RenderFragment)(terrain => terrain.AddContent(83, JargonManager.GPS_TER)));
                typeGroup.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
        }

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<MudButton>(87);
        footer.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
        footer.AddComponentParameter(89, "Color", Color.Secondary);
        footer.AddComponentParameter(90, "Variant", Variant.Filled);
        footer.AddAttribute(91, "ChildContent", (RenderFragment)(clear => clear.AddContent(92, JargonManager.BUTTON_CLEAR)));
        footer.CloseComponent();
        footer.AddMarkupContent(93, " ");
        footer.OpenComponent<MudSpacer>(94);
        footer.CloseComponent();
        footer.AddMarkupContent(95, " ");
        footer.OpenComponent<MudButton>(96);
        footer.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
        footer.AddComponentParameter(98, "Color", Color.Secondary);
        footer.AddComponentParameter(99, "Variant", Variant.Filled);
        footer.AddAttribute(100, "ChildContent", (RenderFragment)(cancel => cancel.AddContent(101, JargonManager.BUTTON_CANCEL)));
        footer.CloseComponent();
        footer.AddMarkupContent(102, " ");
        footer.OpenComponent<MudButton>(103);
        footer.AddComponentParameter(104, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
        footer.AddComponentParameter(105, "Color", Color.Primary);
        footer.AddComponentParameter(106, "Variant", Variant.Filled);
        footer.AddAttribute(107, "ChildContent", (RenderFragment)(done => done.AddContent(108, JargonManager.BUTTON_DONE)));
        footer.CloseComponent();
    }

    /// <summary>
    /// Subscribes to size changes before anything else so the box follows rotation or resizing for
    /// the modal's whole life.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Application.Current.MainPage.SizeChanged += SizeChanged;
        SetSize();

        var value = FieldView.Value as GpsValue;

        // A saved value with both latitude and file id is shown as is, with no location request;
        // without a file id the device position is fetched instead.
        if (value.Latitude != null)
        {
            if (value.FileId != null)
            {
                location = new Location
                {
                    Latitude = value.Latitude,
                    Longitude = value.Longitude,
                    Accuracy = value.Accuracy
                };

                if (zoom == null)
                {
                    // Zoom can be non-null only if set earlier, so this keeps any existing level
                    // and otherwise derives one from the saved accuracy.
                    zoom = FieldView.FieldValueViewModel.GPSGetDefaultZoom(location.Accuracy);
                }

                // Reuses the stored map image by its file id rather than rendering a new one.
                file = await fileManager.GetOrDownloadFile(value.FileId.Value, "", "");
            }
            else
            {
                await GetAndSetGPSCoordinates();
            }
        }
        else
        {
            await GetAndSetGPSCoordinates();
        }
    }

    /// <summary>
    /// The dictionary key uses nameof so it matches the FieldView parameter name the modal service
    /// sets on the new component.
    /// </summary>
    public static void Show(FieldView fieldView)
    {
        var options = new Dictionary<string, object>
        {
            { nameof(FieldView), fieldView }
        };

        Services.Get<ModalService>().Show(typeof(LocationMapModal), options);
    }

    /// <summary>
    /// Bounds each side by the crop size raised to at least 460: width also by the page width less
    /// 32 and by 800, height by the page height less 246. For example a 300 by 200 crop on a 400 by
    /// 800 page gives a 368 by 460 limit and aspect ratio 1.5, which the Drawing helper turns into
    /// the final box.
    /// </summary>
    private void SetSize()
    {
        var size = WindowHelper.SafeAreaPageSize;

        int width = FieldView.FieldValueViewModel.Field.BackgroundCropDimensions.W.Value;
        int height = FieldView.FieldValueViewModel.Field.BackgroundCropDimensions.H.Value;

        float maxWidth = Math.Min(Math.Max(width, 460), Math.Min((float)size.Width - 32, 800));
        float maxHeight = Math.Min(Math.Max(height, 460), (float)size.Height - 246);
        float aspectRatio = (float)width / (float)height;

        var point = Drawing.CalculateMaxSizeWithAspectRatio(maxWidth, maxHeight, aspectRatio);
        imageWidth = (int)point.X;
        imageHeight = (int)point.Y;

        // Called both during init and from the SizeChanged event, so the re-render is requested
        // here.
        StateHasChanged();
    }

    private void SizeChanged(object sender, EventArgs e)
    {
        SetSize();
    }

    /// <summary>
    /// forceNew is passed to the location manager; only the refresh button sets it, while zoom and
    /// map-type changes reuse its default behaviour.
    /// </summary>
    private async Task GetAndSetGPSCoordinates(bool forceNew = false)
    {
        if (mapType == GPSMapType.none)
        {
            mapType = GPSMapType.roadmap;
        }

        error = null;
        inProgress = true;
        // Renders the spinner and clears any old error before the awaits below.
        StateHasChanged();

        location = await locationManager.GetCurrentLocation(forceNew);

        if (location.Latitude != null)
        {
            if (zoom == null)
            {
                // The default is taken once, from the first successful fetch, so zoom set by the
                // user survives later fetches.
                zoom = FieldView.FieldValueViewModel.GPSGetDefaultZoom(location.Accuracy);
            }

            file = await FieldView.FieldValueViewModel.GPSLoadMapImage(location.Latitude.Value, location.Longitude.Value, mapType, zoom.Value);
        }
        else
        {
            error = location.Error;
            // Clearing the file makes Done write nulls rather than pair a stale image with a
            // failed fetch.
            file = null;
        }

        inProgress = false;
        StateHasChanged();
    }

    private async Task RefreshClicked()
    {
        await GetAndSetGPSCoordinates(true);
    }

    /// <summary>
    /// Example: zoom 20 becomes 21 and reloads, after which the button is disabled; with zoom null
    /// the comparison is false and no fetch happens.
    /// </summary>
    private async Task ZoomInClicked()
    {
        if (zoom < 21)
        {
            zoom = zoom + 1;
            await GetAndSetGPSCoordinates();
        }
    }

    private async Task ZoomOutClicked()
    {
        if (zoom > 2)
        {
            zoom = zoom - 1;
            await GetAndSetGPSCoordinates();
        }
    }

    private async Task RoadMapTypeClicked()
    {
        mapType = GPSMapType.roadmap;
        await GetAndSetGPSCoordinates();
    }

    private async Task HybridMapTypeClicked()
    {
        mapType = GPSMapType.hybrid;
        await GetAndSetGPSCoordinates();
    }

    private async Task TerrainMapTypeClicked()
    {
        mapType = GPSMapType.terrain;
        await GetAndSetGPSCoordinates();
    }

    /// <summary>
    /// The null write is queued on a worker thread and the modal closes at once without waiting for
    /// it.
    /// </summary>
    private void ClearClicked()
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.FieldValueViewModel.SetGPSValue(null, null, null, null, null);
        });

        modalService.Close(Instance);
    }

    private void CancelClicked()
    {
        modalService.Close(Instance);
    }

    /// <summary>
    /// Saves only when both a location and an image exist, writing latitude, longitude, accuracy
    /// and the file's attachment id and id; otherwise the field is cleared as Clear does.
    /// </summary>
    private void DoneClicked()
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            if (location != null && file != null)
            {
                await FieldView.FieldValueViewModel.SetGPSValue(location.Latitude, location.Longitude, location.Accuracy, file.AttachmentId, file.Id);
            }
            else
            {
                await FieldView.FieldValueViewModel.SetGPSValue(null, null, null, null, null);
            }
        });

        modalService.Close(Instance);
    }

    /// <summary>
    /// Removes the handler added in OnInitializedAsync so the page event does not keep calling
    /// SetSize on a closed modal.
    /// </summary>
    public void Dispose()
    {
        Application.Current.MainPage.SizeChanged -= SizeChanged;
    }
}
