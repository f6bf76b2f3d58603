/*
 * Runs a modal camera page that fills a form's barcode fields from a live preview. Each preview
 * result reaches CameraPreview_ResultReady; while scanning is on, the first decoded code goes into
 * the text field, and ANSI-headed PDF417 payloads are turned into a JSON object first. The same
 * results are drawn as blue outlines on a SkiaSharp canvas fitted over the preview. The scanning
 * and barcodeCaptured flags, plus how the text differs from the field's stored value, decide which
 * buttons UpdateView shows. Done and Next send the text to calculation on a worker thread, and
 * Close pops the modal.
 */
using SkiaSharp;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.UI.Common;
using SkiaSharp.Views.Maui;
using Newtonsoft.Json;
using Environment = System.Environment;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Pages.Barcode;

public partial class CameraPage : ContentPage
{
    /// <summary>
    /// Holds the latest preview detections and is replaced on every result; the paint handler
    /// rewrites their points in place into canvas pixels.
    /// </summary>
    BarcodeQrData[]? data = null;
    /// <summary>
    /// Size in camera pixels of the last preview frame; it stays zero until the first result
    /// arrives.
    /// </summary>
    int imageWidth = 0, imageHeight = 0;
    FieldView currentFieldView;
    FieldView? nextFieldView;
    bool scanning = false;
    bool barcodeCaptured = false;
    /// <summary>
    /// Tracks the text field's last seen text, so the text handler can tell when it crosses an
    /// empty or changed boundary.
    /// </summary>
    string inputValue;
    /// <summary>
    /// Gives the current field's stored text, or "" when the value is null or not a StringValue.
    /// </summary>
    string originalValue => (currentFieldView.Value as StringValue)?.DisplayText ?? "";

    public CameraPage(FieldView initialFieldView)
    {
        // Localization
        InitializeComponent();
        textField.Placeholder = JargonManager.BARCODE_TEXTBOX_PLACEHOLDER;
        barcodeCapturedText.Text = JargonManager.BARCODE_CAPTURED;
        cancelButton.Text = JargonManager.BUTTON_CANCEL;
        cancelButton.BackgroundColor = Color.FromRgba(0, 0, 0, 0);
        rescanButton.Text = JargonManager.BARCODE_RESCAN;
        doneButton.Text = JargonManager.BUTTON_DONE;
        nextButton.Text = JargonManager.BUTTON_NEXT;

        // Set Field
        SetField(initialFieldView);

        // Update UI
        scanning = string.IsNullOrEmpty(originalValue);
        UpdateView();

        // Lets hardware back close the modal; Close clears this handler again.
        ModalService.OnBackPressed = async () => await Close();
    }

    void UpdateView()
    {
        fieldName.Text = currentFieldView.Name;

        // Is true when there is text, or when the user cleared a stored value. For example, stored
        // "A" and input "" still shows Done, while stored "" and input "" shows only Cancel.
        if (inputValue != originalValue || !string.IsNullOrEmpty(inputValue))
        {
            // Rescan is pointless while already scanning, so it shows only after a capture or for
            // a prefilled value.
            rescanButton.IsVisible = !scanning;
            doneButtonWrapper.IsVisible = true;
            nextButtonWrapper.IsVisible = nextFieldView is not null;
            cancelButton.IsVisible = false;
        }
        else
        {
            rescanButton.IsVisible = false;
            doneButtonWrapper.IsVisible = false;
            nextButtonWrapper.IsVisible = false;
            cancelButton.IsVisible = true;
        }

        barcodeCapturedWrapper.IsVisible = barcodeCaptured;
        scanGuide.IsVisible = scanning;
    }

    void SetField(FieldView fieldView)
    {
        currentFieldView = fieldView;
        nextFieldView = GetNextBarcodeField(fieldView);
        // Is reset before the text is set, so the TextChanged handler sees no transition; callers
        // then run UpdateView themselves.
        inputValue = originalValue;
        Threads.InvokeToUIThread(() =>
        {
            textField.Text = originalValue;
        });
    }

    void textField_TextChanged(object sender, TextChangedEventArgs e)
    {
        var origIsEmpty = string.IsNullOrEmpty(inputValue);
        var origTextDiff = inputValue != originalValue;
        var newIsEmpty = string.IsNullOrEmpty(textField.Text);
        var newTextDiff = textField.Text != originalValue;
        // Refreshes the buttons only when emptiness or difference-from-stored flips, not on every
        // keystroke, since those are the only inputs UpdateView's branch reads.
        if (origIsEmpty != newIsEmpty || origTextDiff != newTextDiff)
        {
            inputValue = textField.Text;
            UpdateView();
        }
        else
        {
            inputValue = textField.Text;
        }
    }

    void rescanButton_Clicked(object sender, EventArgs e)
    {
        barcodeCaptured = false;
        scanning = true;
        UpdateView();
    }

    async void doneButton_Clicked(object sender, EventArgs e)
    {
        // Text and view model are read before the page closes; SendToCalc is not awaited, so
        // closing does not wait for the calculation.
        var newValue = textField.Text;
        var fieldValueVM = currentFieldView.FieldValueViewModel;
        Threads.InvokeToWorkerThread(async () =>
        {
            await fieldValueVM.SendToCalc(new CalculationFieldValue(newValue));
        });
        await Close();
    }

    void nextButton_Clicked(object sender, EventArgs e)
    {
        var newValue = textField.Text;
        var fieldValueVM = currentFieldView.FieldValueViewModel;
        Threads.InvokeToWorkerThread(async () =>
        {
            await fieldValueVM.SendToCalc(new CalculationFieldValue(newValue));
        });
        
        // Next is only visible when a next barcode field exists (see UpdateView), but the value is
        // sent even if this branch is skipped.
        if (nextFieldView is not null) {
            SetField(nextFieldView);
            barcodeCaptured = false;
            scanning = string.IsNullOrEmpty(originalValue);
            UpdateView();
        }
    }

    async void cancelButton_Clicked(object sender, EventArgs e)
    {
        await Close();
    }

    async Task Close()
    {
        // Is cleared first so a later back press is not routed to this closed page.
        ModalService.OnBackPressed = null;
        await Application.Current.MainPage.Navigation.PopModalAsync();
    }

    FieldView? GetNextBarcodeField(FieldView fieldView)
    {
        // next field in form
        var nextField = fieldView.GetNextFieldView(NextFieldType.Tab);
        // Prefers tab order and falls back to return-key order; only a Barcode-type field
        // qualifies.
        if (nextField is not null && nextField.FieldType is FieldType.Barcode) {
            return nextField;
        }
        // next field to focus
        nextField = fieldView.GetNextFieldView(NextFieldType.Return);
        if (nextField is not null && nextField.FieldType is FieldType.Barcode) {
            return nextField;
        }
        return null;
    }

    void CameraPreview_ResultReady(object sender, ResultReadyEventArgs e)
    {
        if(e.Result != null)
        {
            // The result is taken to be a BarcodeQrData array; only its first entry fills the
            // field.
            data = (BarcodeQrData[])e.Result;
        }
        else
        {
            data = null;
        }

        if (scanning)
        {
            if(data != null && data.Length > 0)
            {
                var barcodeText = data[0].text;

                if (data[0].format == "PDF417")
                {
                    if (barcodeText.StartsWith("@\n\u001e\rANSI"))
                    {
                        Dictionary<string,string> dmvResult = new Dictionary<string, string>();
                        // Skips the 9-character header and normalizes line endings. The first
                        // remaining line holds the header rest (IIN, version, an optional
                        // jurisdiction version from version 2, entry count, 10-character subfile
                        // designators and the 2-character subfile type); only what follows is kept
                        // as an element. Each line is a 3-character element ID followed by its
                        // value, e.g. "DCSSMITH" becomes "DCS": "SMITH".
                        var lines = barcodeText.Substring(9).ReplaceLineEndings().Split(Environment.NewLine);
                        var header = lines[0];
                        // The version sits at header positions 6–7, after the 6-digit IIN; from
                        // version 2 a 2-digit jurisdiction version pushes the entry count from
                        // position 8 to 10.
                        var countAt = (header.Length >= 8 && int.TryParse(header.Substring(6, 2), out var version) && version >= 2) ? 10 : 8;
                        // Skips the count, one 10-character designator per entry and the
                        // 2-character subfile type. For example, version 08 with count 01 gives 10
                        // + 2 + 10 + 2 = 24; an unreadable count gives the header length, so
                        // nothing is kept.
                        var elementAt = (header.Length >= countAt + 2 && int.TryParse(header.Substring(countAt, 2), out var entries)) ? countAt + 2 + entries * 10 + 2 : header.Length;
                        lines[0] = (elementAt >= 0 && elementAt < header.Length) ? header.Substring(elementAt) : "";
                        foreach (var line in lines) {
                            if (line.Length >= 3) {
                                // A repeated element ID makes Dictionary.Add throw.
                                dmvResult.Add(line.Substring(0, 3), (line.Length > 3) ? line.Substring(3) : "");
                            }
                        }
                        barcodeText = JsonConvert.SerializeObject(dmvResult);
                    }
                }

                // Field and flag updates are marshalled to the UI thread, because this handler can
                // run off it.
                Threads.InvokeToUIThread(() =>
                {
                    inputValue = barcodeText;
                    textField.Text = barcodeText;
                    barcodeCaptured = true;
                    scanning = false;
                    UpdateView();
                });
            }
        }

        imageWidth = e.PreviewWidth;
        imageHeight = e.PreviewHeight;

        // Forces a repaint every frame, so outlines follow the latest detections.
        canvasView.InvalidateSurface();
    }

    /// <summary>
    /// Rotates a point clockwise within a frame of the given width. For example, with width 1080,
    /// (0,0) becomes (1080,0), so the frame's top-left corner lands at its top-right.
    /// </summary>
    public static SKPoint rotateCW90(SKPoint point, int width)
    {
        return new SKPoint
        {
            X = width - point.Y,
            Y = point.X
        };
    }

    void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        double vwidth = canvasView.Width;
        double vheight = canvasView.Height;
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        var displayOrientation = mainDisplayInfo.Orientation;
        var rotation = mainDisplayInfo.Rotation;
        double density = mainDisplayInfo.Density;

        // Converts the view size from device-independent units to pixels, to match the camera
        // pixels and the canvas surface.
        vwidth *= density;
        vheight *= density;

        double scale, widthScale, heightScale;
        double iwidth, iheight;

        if (displayOrientation == DisplayOrientation.Portrait)
        {
            widthScale = imageHeight / vwidth;
            heightScale = imageWidth / vheight;

            // Taking the smaller ratio fills the view, so the image covers it and one axis
            // overflows. For example, in portrait a 1920×1080 frame on a 1080×2340 px view gives
            // scales 1 and 0.82; with scale 0.82 the width becomes 1316.
            scale = Math.Min(widthScale, heightScale);

            iwidth = imageHeight / scale;
            iheight = imageWidth / scale;
        }
        else
        {
            widthScale = imageWidth / vwidth;
            heightScale = imageHeight / vheight;

            scale = Math.Min(widthScale, heightScale);

            iwidth = imageWidth / scale;
            iheight = imageHeight / scale;
        }

        var imageInfo = args.Info;
        SKCanvas canvas = args.Surface.Canvas;

        // Clearing every frame removes stale outlines, so nothing is drawn once scanning stops.
        canvas.Clear();

        SKPaint paint = new SKPaint {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Blue,
            StrokeWidth = 10
        };


        if (scanning)
        {

            if(data != null)
            {
                foreach (var d in data)  {
                    // Each detection is taken to have four corner points.
                    for (var i = 0; i < 4; i++) {
                        if (displayOrientation == DisplayOrientation.Portrait)
                        {
                            d.points[i] = rotateCW90(d.points[i], imageHeight);
                        }

                        // When the width ratio is the smaller one, the width fits exactly and the
                        // overflowing height is cropped equally top and bottom. Otherwise X is
                        // shifted instead; in the example above that is (1316 − 1080) / 2 ≈ 118
                        // px.
                        if (widthScale < heightScale)
                        {
                            d.points[i].X = (float)(d.points[i].X / scale);
                            d.points[i].Y = (float)((d.points[i].Y / scale) - ((iheight - vheight) / 2));
                        }
                        else
                        {
                            d.points[i].X = (float)((d.points[i].X / scale) - ((iwidth - vwidth) / 2));
                            d.points[i].Y = (float)(d.points[i].Y / scale);
                        }
                    }
                    // Joins the four corners into a closed outline.
                    canvas.DrawLine(d.points[0], d.points[1], paint);
                    canvas.DrawLine(d.points[1], d.points[2], paint);
                    canvas.DrawLine(d.points[2], d.points[3], paint);
                    canvas.DrawLine(d.points[3], d.points[0], paint);
                }
            }
        }
    }
}
