using FontAwesome.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Menu entry: Icon and Text, in the control's Foreground. The active entry is white on red, the
    /// entry under the pointer is shaded. The click is the control's own PreviewMouseLeftButtonUp.
    /// </summary>
    public partial class ucMenuButton : UserControl
    {
        public static readonly DependencyProperty TextProperty = Look("Text", typeof(string), "");
        public static readonly DependencyProperty IconProperty = Look("Icon", typeof(FontAwesomeIcon), default(FontAwesomeIcon));
        public static readonly DependencyProperty isActiveProperty = Look("isActive", typeof(bool), false);

        private static readonly Brush activeBackground = new SolidColorBrush(Color.FromRgb(197, 21, 59));
        private static readonly Brush mouseOverBackground = new SolidColorBrush(Color.FromArgb(26, 0, 0, 0));

        private static DependencyProperty Look(string name, Type type, object value)
        {
            return DependencyProperty.Register(name, type, typeof(ucMenuButton),
                new PropertyMetadata(value, (d, e) => ((ucMenuButton)d).ShowState()));
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public FontAwesomeIcon Icon { get { return (FontAwesomeIcon)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public bool isActive { get { return (bool)GetValue(isActiveProperty); } set { SetValue(isActiveProperty, value); } }

        public ucMenuButton()
        {
            InitializeComponent();
            ShowState();
        }

        private void ShowState()
        {
            tbText.Text = Text;
            MainIcon.Icon = Icon;
            MainBorder.Background = isActive ? activeBackground : IsMouseOver ? mouseOverBackground : Brushes.Transparent;
            // The text, and the icon bound to it, inherit the control's Foreground unless active.
            if (isActive) tbText.Foreground = Brushes.White;
            else tbText.ClearValue(TextBlock.ForegroundProperty);
        }

        private void MainBorder_MouseEnterLeave(object sender, MouseEventArgs e)
        {
            ShowState();
        }
    }
}
