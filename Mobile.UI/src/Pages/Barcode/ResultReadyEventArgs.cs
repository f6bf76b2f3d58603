/*
 * Carries an untyped scan result plus preview width and height, all set only through the
 * constructor.
 */
using System;

namespace Mobile.UI.Pages.Barcode;

public class ResultReadyEventArgs : EventArgs
{
    public ResultReadyEventArgs(object result, int previewWidth, int previewHeight)
    {
        Result = result;
        PreviewWidth = previewWidth;
        PreviewHeight = previewHeight;
    }

    public object Result { get; private set; }

    public int PreviewWidth { get; private set; }

    public int PreviewHeight { get; private set; }
}
