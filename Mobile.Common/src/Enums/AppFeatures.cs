/*
 * Names optional app features; Description attributes give their display text, and the implicit
 * values are 0 and 1.
 */
using System.ComponentModel;

namespace Mobile.Common.Enums
{
    public enum AppFeatures
    {
        [Description("Dynamsoft Barcode Reader")]
        DynamsoftBarcode,

        [Description("Dynamsoft Barcode License")]
        DynamsoftBarcodeLicense,
    }
}
