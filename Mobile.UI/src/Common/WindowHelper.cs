/*
 * Gives the main page's size, with and without safe-area insets. The inset is always a zero
 * Thickness, so SafeAreaPageSize equals PageSize; a 400×800 page gives 400×800 either way.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Mobile.UI.Common
{
    public static class WindowHelper
    {
        public static Size PageSize => new Size(Application.Current.MainPage.Width, Application.Current.MainPage.Height);

        public static Size SafeAreaPageSize
        {
            get
            {
                var pageSize = PageSize;
                var padding = SafeAreaInset;
                return new Size(pageSize.Width - padding.Left - padding.Right, pageSize.Height - padding.Top - padding.Bottom);
            }
        }

        public static Thickness SafeAreaInset
        {
            get
            {
                return new Thickness(0);
            }
        }
    }
}
