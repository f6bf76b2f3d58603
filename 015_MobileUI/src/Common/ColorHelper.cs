namespace Mobile.UI.Common;

public static class ColorHelper
{
    public static string ToRgbaString(this Client.Core.Helpers.Colors.Rgba color)
    {
        // Opacity goes through the invariant culture, so a culture with decimal commas cannot
        // break the CSS value.
        return $"rgba({color.Red}, {color.Green}, {color.Blue}, {NumberExtensions.ToInvariantCultureString(Client.Core.Helpers.Colors.GetOpacity(color))})";
    }
}
