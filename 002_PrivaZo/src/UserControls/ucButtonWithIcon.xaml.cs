/*
 * A clickable icon control: write-only setters pass the FontAwesome glyph and its brush to the
 * inner icon, and a left-button release on the grid is raised as MouseClick with the original
 * mouse arguments.
 */
using FontAwesome.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucButtonWithIcon.xaml
    /// </summary>
    public partial class ucButtonWithIcon : UserControl
    {
        public FontAwesomeIcon Icon { set { ButtonIcon.Icon = value; } }
        public Brush IconColor { set { ButtonIcon.Foreground = value; } }

        public event RoutedEventHandler MouseClick;

        public ucButtonWithIcon()
        {
            InitializeComponent();
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MouseClick?.Invoke(this, e);
        }
    }

}
