// Stand-in for more of the Android.Content bindings of Mono.Android: the resources of a context
// (display metrics and configuration; values are looked up in Inflater.cs), shared preferences
// kept in a file under the device's HOME, broadcast receivers, colour state lists.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    [Flags]
    public enum ScreenLayout { SizeMask = 0xF, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation => Android.Views.Display.ScreenWidth > Android.Views.Display.ScreenHeight ? Orientation.Landscape : Orientation.Portrait;

        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;

        public int ScreenWidthDp => (int)(Android.Views.Display.ScreenWidth / Android.Views.Display.ScreenDensity);

        public int ScreenHeightDp => (int)(Android.Views.Display.ScreenHeight / Android.Views.Display.ScreenDensity);
    }

    public partial class Resources : Java.Lang.Object
    {
        /// <summary>The platform's own resources (the app's table holds the android: ids too).</summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new Android.Util.DisplayMetrics();
                new Android.Views.Display().GetMetrics(metrics);
                return metrics;
            }
        }

        public Configuration Configuration { get; } = new Configuration();
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });

        public int DefaultColor => Colors.Length == 0 ? 0 : Colors[Colors.Length - 1];
    }
}
