/*
 * Renders a WPF Path into a PNG-encoded BitmapImage cropped to the path's drawn bounds. The caller
 * must set cnvs before calling Convert. The path is then moved into a new transparent canvas of
 * cnvs's size, shifted so its bounds start at the origin, laid out, rendered and re-encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Dsafa.WpfColorPicker;


namespace PrivaZo.Classes
{
    internal class ConvertPathToImage
    {
        System.Windows.Shapes.Path lPath;
        PathFigure lFigure;
        public Canvas cnvs;

        public ConvertPathToImage(System.Windows.Shapes.Path path, PathFigure fig)
        {
            lPath = path;
            lFigure = fig;
        }

        public BitmapImage Convert()
        {
            // Bounds are taken before reparenting and before the offset transform is applied, so
            // they describe the path as it is currently drawn.
            var bounds = VisualTreeHelper.GetDescendantBounds(lPath);

            Canvas nPathCanvas = new Canvas()
            {
                Width = cnvs.ActualWidth,
                Height = cnvs.ActualHeight,
                Background = new SolidColorBrush(Colors.Transparent)
            };

            // Adding a Path that already sits in another panel throws, so the fallback detaches it
            // from its parent Canvas and adds it again. The path stays in the new canvas after
            // Convert returns.
            try
            {
                nPathCanvas.Children.Add(lPath);
            }
            catch
            {
                Canvas parentCanvas = lPath.Parent as Canvas;
                parentCanvas.Children.Remove(lPath);
                nPathCanvas.Children.Add(lPath);
            }
            

            // Example: bounds at Left 40, Top 10, size 100×50 give a shift of (-40,-10) and a
            // 100×50 bitmap. Fractional sizes are truncated by the int casts.
            var offsetTransform = new TranslateTransform(-bounds.Left, -bounds.Top);
            lPath.RenderTransform = offsetTransform;

            var size = new Size(bounds.Width, bounds.Height);

            nPathCanvas.Measure(size);
            nPathCanvas.Arrange(new Rect(size));

            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(lPath);

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bitmap));

            using (var stream = new MemoryStream())
            {
                pngEncoder.Save(stream);
                stream.Position = 0;

                var pngImage = new BitmapImage();
                pngImage.BeginInit();
                pngImage.StreamSource = stream;
                // OnLoad decodes the whole PNG during EndInit, so the image stays usable after the
                // using block disposes the stream.
                pngImage.CacheOption = BitmapCacheOption.OnLoad;
                pngImage.EndInit();

                return pngImage;
            }
        }
    }
}
