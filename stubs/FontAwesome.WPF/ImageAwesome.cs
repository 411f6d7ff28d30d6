// Stand-in for the FontAwesome.WPF library (icon font for WPF, not served here): ImageAwesome
// draws its icon as a symbol of the Segoe UI Symbol font in the Foreground brush, turned by
// Rotation and turning continuously while Spin is true.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Image
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome), new PropertyMetadata(default(FontAwesomeIcon), OnLookChanged));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            nameof(Foreground), typeof(Brush), typeof(ImageAwesome), new PropertyMetadata(Brushes.Black, OnLookChanged));
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register(
            nameof(Rotation), typeof(double), typeof(ImageAwesome), new PropertyMetadata(0.0, OnRotationChanged));
        public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
            nameof(Spin), typeof(bool), typeof(ImageAwesome), new PropertyMetadata(false, OnSpinChanged));

        /// <summary>
        /// Unlike FontAwesome.WPF, which draws its glyphs from the FontAwesome icon font it ships
        /// with, this stub draws Unicode symbols from the system fonts named here. Icons therefore
        /// look different from the library's and depend on those fonts being installed.
        /// </summary>
        private static readonly Typeface symbolFont = new Typeface("Segoe UI Symbol, Segoe UI Emoji");
        private readonly RotateTransform turn = new RotateTransform();

        public ImageAwesome()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = turn;
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        private static void OnLookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageAwesome image = (ImageAwesome)d;
            string symbol = Symbol(image.Icon);
            if (symbol == "")
            {
                image.Source = null;
                return;
            }
            Geometry shape = new FormattedText(symbol, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                symbolFont, 100, Brushes.Black, 1.0).BuildGeometry(new Point());
            // The library has a glyph of its own for EyeSlash. Here the slash runs from the
            // top-left to the bottom-right corner of the symbol's bounds and is as thick as an
            // eighth of their height; the Nonzero fill also fills where it crosses the eye, and a
            // symbol with empty bounds stays unslashed.
            if (image.Icon == FontAwesomeIcon.EyeSlash && !shape.Bounds.IsEmpty)
            {
                // No font has a struck-through eye: the eye gets a slash across it.
                Rect r = shape.Bounds;
                GeometryGroup slashed = new GeometryGroup { FillRule = FillRule.Nonzero };
                slashed.Children.Add(shape);
                slashed.Children.Add(new LineGeometry(r.TopLeft, r.BottomRight).GetWidenedPathGeometry(new Pen(null, r.Height / 8)));
                shape = slashed;
            }
            image.Source = new DrawingImage(new GeometryDrawing(image.Foreground, null, shape));
        }

        private static void OnRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageAwesome)d).turn.Angle = (double)e.NewValue;
        }

        private static void OnSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageAwesome image = (ImageAwesome)d;
            DoubleAnimation spin = null;
            if ((bool)e.NewValue)
                spin = new DoubleAnimation(image.Rotation, image.Rotation + 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
            // Stopping removes the animation, which leaves the icon at its Rotation again.
            image.turn.BeginAnimation(RotateTransform.AngleProperty, spin);
        }

        private static string Symbol(FontAwesomeIcon icon)
        {
            switch (icon)
            {
                case FontAwesomeIcon.ArrowLeft: return "\u2190";
                case FontAwesomeIcon.ArrowsH: return "\u2194";
                case FontAwesomeIcon.CheckSquareOutline: return "\u2611";
                case FontAwesomeIcon.ChevronLeft: return "\u276E";
                case FontAwesomeIcon.ChevronRight: return "\u276F";
                case FontAwesomeIcon.Close: return "\u2715";
                case FontAwesomeIcon.Coffee: return "\u2615";
                case FontAwesomeIcon.Columns: return "\u25EB";
                case FontAwesomeIcon.Comment: return "\U0001F4AC";
                case FontAwesomeIcon.Desktop: return "\U0001F5A5";
                case FontAwesomeIcon.Download: return "\u21E9";
                case FontAwesomeIcon.Exchange: return "\u21C4";
                case FontAwesomeIcon.Expand: return "\u26F6";
                case FontAwesomeIcon.Eye: return "\U0001F441";
                case FontAwesomeIcon.EyeSlash: return "\U0001F441";
                case FontAwesomeIcon.Folder: return "\U0001F4C1";
                case FontAwesomeIcon.FolderOpen: return "\U0001F4C2";
                case FontAwesomeIcon.FolderOutline: return "\U0001F5C0";
                case FontAwesomeIcon.Home: return "\U0001F3E0";
                case FontAwesomeIcon.Image: return "\U0001F5BC";
                case FontAwesomeIcon.LevelUp: return "\u21B1";
                case FontAwesomeIcon.List: return "\u2630";
                case FontAwesomeIcon.Magnet: return "\U0001F9F2";
                case FontAwesomeIcon.PaintBrush: return "\U0001F58C";
                case FontAwesomeIcon.PauseCircle: return "\u23F8";
                case FontAwesomeIcon.Pencil: return "\u270E";
                case FontAwesomeIcon.PlayCircle: return "\u25B6";
                case FontAwesomeIcon.QuestionCircle: return "\u2753";
                case FontAwesomeIcon.Share: return "\u27A6";
                case FontAwesomeIcon.Spinner: return "\u21BB";
                case FontAwesomeIcon.Star: return "\u2605";
                case FontAwesomeIcon.StarOutline: return "\u2606";
                case FontAwesomeIcon.StickyNote: return "\U0001F5D2";
                case FontAwesomeIcon.Stop: return "\u25A0";
                case FontAwesomeIcon.Th: return "\u25A6";
                case FontAwesomeIcon.Trash: return "\U0001F5D1";
                case FontAwesomeIcon.Upload: return "\u21EA";
                case FontAwesomeIcon.Users: return "\U0001F465";
                case FontAwesomeIcon.VideoCamera: return "\U0001F4F9";
                case FontAwesomeIcon.VolumeUp: return "\U0001F50A";
                default: return "";
            }
        }
    }
}
