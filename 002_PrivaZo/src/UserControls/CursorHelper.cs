using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrivaZo.UserControls
{
    public static class CursorHelper
    {
        /// <summary>
        /// A cursor showing the element as drawn at its own size, shrunk to at most 256 pixels a side
        /// (the largest a cursor can be), with the hot spot in its middle. Null when the element has
        /// no size.
        /// </summary>
        public static Cursor CreateCursor(UIElement element)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = element.DesiredSize;
            if (size.Width < 1 || size.Height < 1) return null;
            element.Arrange(new Rect(size));
            RenderTargetBitmap drawn = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            drawn.Render(element);
            double scale = Math.Min(1, 256 / Math.Max(size.Width, size.Height));
            BitmapSource image = new FormatConvertedBitmap(new TransformedBitmap(drawn, new ScaleTransform(scale, scale)), PixelFormats.Bgra32, null, 0);

            int width = image.PixelWidth, height = image.PixelHeight, stride = width * 4;
            int maskStride = (width + 31) / 32 * 4, dataLength = stride * height + maskStride * height;
            byte[] pixels = new byte[stride * height];
            image.CopyPixels(pixels, stride, 0);

            // A .cur file: header (cursor, one image), directory entry (size, where 0 means 256, hot
            // spot, length and offset of the image), then the image as a 32-bit bitmap of twice the
            // height, colour rows bottom up followed by an empty AND mask, as the alpha decides.
            MemoryStream file = new MemoryStream();
            BinaryWriter cur = new BinaryWriter(file);
            cur.Write((short)0); cur.Write((short)2); cur.Write((short)1);
            cur.Write((byte)(width % 256)); cur.Write((byte)(height % 256)); cur.Write((short)0);
            cur.Write((short)(width / 2)); cur.Write((short)(height / 2)); cur.Write(40 + dataLength); cur.Write(22);
            cur.Write(40); cur.Write(width); cur.Write(height * 2); cur.Write((short)1); cur.Write((short)32);
            cur.Write(0); cur.Write(dataLength); cur.Write(0); cur.Write(0); cur.Write(0); cur.Write(0);
            for (int row = height - 1; row >= 0; row--) cur.Write(pixels, row * stride, stride);
            cur.Write(new byte[maskStride * height]);
            file.Position = 0;
            return new Cursor(file);
        }
    }
}
