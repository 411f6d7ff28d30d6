using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Colour swatch of the drawing panel: shows the colour in its Tag and raises MouseClick.
    /// </summary>
    public partial class ucColorButton : UserControl
    {
        public event RoutedEventHandler MouseClick;

        public ucColorButton()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
