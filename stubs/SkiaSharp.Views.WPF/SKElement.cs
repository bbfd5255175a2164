// Stand-in for SkiaSharp.Views.WPF's SKElement: a WPF element that lets its PaintSurface handlers
// draw on a Skia surface (the real SkiaSharp package) and shows the result as a bitmap.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF
{
    public class SKElement : FrameworkElement
    {
        private WriteableBitmap _bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The bitmap is sized from ActualWidth and ActualHeight at 96 DPI with no display
            // scaling, unlike SkiaSharp's SKElement, which uses device pixels unless
            // IgnorePixelScaling is set.
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width <= 0 || height <= 0)
                return;

            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);

            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            _bitmap.Lock();
            using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _bitmap.Unlock();

            drawingContext.DrawImage(_bitmap, new Rect(0, 0, width, height));
        }
    }
}

namespace SkiaSharp.Views.Desktop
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
