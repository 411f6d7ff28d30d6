using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrivaZo.Classes
{
    public static class RenderVisualService
    {
        /// <summary>
        /// Writes what the element shows, at its rendered size and 96 dpi, to path as PNG. Parts of
        /// its content outside that area are cut off.
        /// </summary>
        public static void RenderToPNGFile(Visual visual, string path)
        {
            Size size = ((UIElement)visual).RenderSize;
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                VisualBrush content = new VisualBrush(visual) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(size) };
                context.DrawRectangle(content, null, new Rect(size));
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            Globals.SaveImageToFile(bitmap, path);
        }
    }
}
