// Stand-in for SkiaSharp.Views.Maui.Controls/Core (not served for plain net10.0): UseSkiaSharp,
// and an SKCanvasView that paints on a raster surface of its own size whenever it is invalidated.
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The last painted picture, or null before the view has a size.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            if (Width <= 0 || Height <= 0)
                return;

            double density = 1;
            try
            {
                density = DeviceDisplay.MainDisplayInfo.Density;
            }
            catch (NotImplementedException)
            {
            }
            if (density <= 0)
                density = 1;

            var info = new SKImageInfo((int)(Width * density), (int)(Height * density));
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            Snapshot?.Dispose();
            Snapshot = surface.Snapshot();
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
