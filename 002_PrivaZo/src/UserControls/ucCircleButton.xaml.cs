using FontAwesome.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Round icon button. It shows VectorIcon when one is set, else ButtonIcon. The circle takes the
    /// mouse-over brushes while the pointer is on it or isActive is true, else the normal ones. The
    /// click is the control's own PreviewMouseLeftButtonUp.
    /// </summary>
    public partial class ucCircleButton : UserControl
    {
        public static readonly DependencyProperty ButtonIconProperty = Look("ButtonIcon", typeof(FontAwesomeIcon), default(FontAwesomeIcon));
        public static readonly DependencyProperty VectorIconProperty = Look("VectorIcon", typeof(Geometry), null);
        public static readonly DependencyProperty NormalBackgroundProperty = Look("NormalBackground", typeof(Brush), Brushes.DimGray);
        public static readonly DependencyProperty NormalBorderProperty = Look("NormalBorder", typeof(Brush), Brushes.DimGray);
        public static readonly DependencyProperty MouseOverBackgroundProperty = Look("MouseOverBackground", typeof(Brush), new SolidColorBrush(Color.FromRgb(197, 21, 59)));
        public static readonly DependencyProperty MouseOverBorderProperty = Look("MouseOverBorder", typeof(Brush), new SolidColorBrush(Color.FromRgb(197, 21, 59)));
        public static readonly DependencyProperty isActiveProperty = Look("isActive", typeof(bool), false);

        /// <summary>
        /// Every look property is registered through here so that any change redraws the button. A
        /// new look property has to go through Look too, or it will not show until something else
        /// changes.
        /// </summary>
        private static DependencyProperty Look(string name, Type type, object value)
        {
            return DependencyProperty.Register(name, type, typeof(ucCircleButton),
                new PropertyMetadata(value, (d, e) => ((ucCircleButton)d).ShowState()));
        }

        public FontAwesomeIcon ButtonIcon { get { return (FontAwesomeIcon)GetValue(ButtonIconProperty); } set { SetValue(ButtonIconProperty, value); } }
        public Geometry VectorIcon { get { return (Geometry)GetValue(VectorIconProperty); } set { SetValue(VectorIconProperty, value); } }
        public Brush NormalBackground { get { return (Brush)GetValue(NormalBackgroundProperty); } set { SetValue(NormalBackgroundProperty, value); } }
        public Brush NormalBorder { get { return (Brush)GetValue(NormalBorderProperty); } set { SetValue(NormalBorderProperty, value); } }
        public Brush MouseOverBackground { get { return (Brush)GetValue(MouseOverBackgroundProperty); } set { SetValue(MouseOverBackgroundProperty, value); } }
        public Brush MouseOverBorder { get { return (Brush)GetValue(MouseOverBorderProperty); } set { SetValue(MouseOverBorderProperty, value); } }
        public bool isActive { get { return (bool)GetValue(isActiveProperty); } set { SetValue(isActiveProperty, value); } }

        public ucCircleButton()
        {
            InitializeComponent();
            // The change callbacks fire only when a value changes, so the defaults are painted by
            // this first call. It has to come after InitializeComponent, because it touches
            // Circle, MainIcon and VectorPath.
            ShowState();
        }

        private void ShowState()
        {
            // The pointer state is read only here. MainGrid_MouseEnterLeave is what refreshes the
            // look when the pointer moves on or off.
            bool lit = isActive || IsMouseOver;
            Circle.Fill = lit ? MouseOverBackground : NormalBackground;
            Circle.Stroke = lit ? MouseOverBorder : NormalBorder;
            MainIcon.Icon = ButtonIcon;
            VectorPath.Data = VectorIcon;
            // VectorPath always receives the geometry. MainIcon is hidden whenever a geometry is
            // set, so VectorIcon wins over ButtonIcon.
            MainIcon.Visibility = VectorIcon == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One handler serves both MouseEnter and MouseLeave; it simply redraws from the current
        /// state.
        /// </summary>
        private void MainGrid_MouseEnterLeave(object sender, MouseEventArgs e)
        {
            ShowState();
        }
    }
}
