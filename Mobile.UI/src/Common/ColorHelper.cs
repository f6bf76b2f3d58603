namespace Mobile.UI.Common;

public static class ColorHelper
{
    public static string ToRgbaString(this Client.Core.Helpers.Colors.Rgba color)
    {
        // Opacity goes through the invariant culture, so a culture with decimal commas cannot
        // break the CSS value.
        return $"rgba({color.Red}, {color.Green}, {color.Blue}, {NumberExtensions.ToInvariantCultureString(Client.Core.Helpers.Colors.GetOpacity(color))})";
    }

    public static Android.Graphics.Color HexStringToColor(string hexValue, byte defaultAlpha = 255)
    {
        // An alpha in the hex string wins; defaultAlpha applies only when it has none.
        var rgba = Client.Core.Helpers.Colors.HexToRGBA(hexValue, defaultAlpha);
        return new Android.Graphics.Color(rgba.Red, rgba.Green, rgba.Blue, rgba.Alpha);
    }
}
