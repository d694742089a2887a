// Stand-in for SkiaSharp.Views.Forms (not served by NuGet here): the canvas view that
// GesturePasswordPage and TestView draw on. InvalidateSurface paints over a real SKSurface of
// CanvasSize, as the platform renderer would.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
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

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// The drawing surface in device pixels: the view's laid-out size times the display scale.
        /// </summary>
        public SKSize CanvasSize
        {
            get
            {
                double scale = Device.Info == null ? 1 : Device.Info.ScalingFactor;
                return new SKSize((float)(Math.Max(Width, 0) * scale), (float)(Math.Max(Height, 0) * scale));
            }
        }

        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo(Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }
}
