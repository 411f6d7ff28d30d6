/*
 * A confirmation panel whose header, body, icon glyph, icon colour and positive-button text are
 * set through write-only properties. Clicks on its two buttons are re-raised as PositiveClick and
 * NegativeClick, with this control as the sender. The control never hides itself, so whoever
 * handles these events decides what happens next.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucConfirm.xaml
    /// </summary>
    public partial class ucConfirm : UserControl
    {
        public event RoutedEventHandler PositiveClick;
        public event RoutedEventHandler NegativeClick;

        public string bPositiveButtonText { set { this.bPositive.Content = value; } }

        public string CHeader { set { this.ConfirmHeader.Content = value; } }

        public string CBody { set { this.ConfirmBody.Text = value; } }
        public string CIcon { set { this.ConfirmIcon.Text = value; } }

        /// <summary>
        /// One brush colours both the icon glyph and the border around it, so the two always match.
        /// </summary>
        public Brush CIconColor { set { this.ConfirmIcon.Foreground = value; this.IconBorder.BorderBrush = value; } }

        public ucConfirm()
        {
            InitializeComponent();
        }

        private void BPositive_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the whole confirm control rather than the button, and the new
            // RoutedEventArgs carries no RoutedEvent.
            PositiveClick?.Invoke(this, new RoutedEventArgs());
        }

        private void BNegative_Click(object sender, RoutedEventArgs e)
        {
            NegativeClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
