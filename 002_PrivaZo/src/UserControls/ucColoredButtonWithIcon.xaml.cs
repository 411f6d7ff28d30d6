/*
 * A two-cell button made of an icon cell and a text cell, each with its own background brush,
 * arranged in the grid by the isIconLeft and isIconOnly setters. A left-button release anywhere in
 * the grid raises ButtonClick, and hovering dims the whole control. Both layout setters write the
 * same column widths and cell positions, so whichever is set last decides the layout.
 */
using FontAwesome.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucColoredButtonWithIcon.xaml
    /// </summary>
    public partial class ucColoredButtonWithIcon : UserControl
    {
        private bool lIsIconLeft = false;
        private bool lIsIconOnly = false;

        public bool isIconOnly
        {
            get { return lIsIconOnly; }
            set
            {
                lIsIconOnly = value;

                // Only true is acted on: the control shrinks to 41 pixels wide, the first column
                // gets zero width and the icon cell moves into the second, 41-pixel column.
                if (value)
                {
                    this.Width = 41;
                    ColumnOne.Width = new GridLength(0);
                    ColumnTwo.Width = new GridLength(41);
                    IconGrid.SetValue(Grid.ColumnProperty, 1);
                    TextGrid.SetValue(Grid.ColumnProperty, 0);
                }
            }
        }

        public Brush TextColor
        {
            get { return TextGrid.Background; }
            set { TextGrid.Background = value; }
        }

        public Brush IconColor
        {
            get { return IconGrid.Background; }
            set { IconGrid.Background = value; }
        }

        public string ButtonText
        {
            get { return tbButtonText.Text; }
            set { tbButtonText.Text = value; }
        }

        public FontAwesomeIcon ButtonIcon
        {
            get { return iaButtonIcon.Icon; }
            set { iaButtonIcon.Icon = value; }
        }

        public event RoutedEventHandler ButtonClick;

        public bool isIconLeft
        {
            get
            {
                return lIsIconLeft;
            }
            set
            {
                lIsIconLeft = value;
                // The icon column is always a fixed 41 pixels and the text column takes the
                // remaining width as a star column; true puts the icon cell at column 0, false
                // puts it at column 1.
                if(value)
                {
                    ColumnOne.Width = new GridLength(41);
                    ColumnTwo.Width = new GridLength(1, GridUnitType.Star);
                    IconGrid.SetValue(Grid.ColumnProperty, 0);
                    TextGrid.SetValue(Grid.ColumnProperty, 1);
                }
                else
                {
                    ColumnOne.Width = new GridLength(1, GridUnitType.Star);
                    ColumnTwo.Width = new GridLength(41);
                    IconGrid.SetValue(Grid.ColumnProperty, 1);
                    TextGrid.SetValue(Grid.ColumnProperty, 0);
                }
            }
        }

        public ucColoredButtonWithIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The preview event fires while the event tunnels down, so the click is raised even when a
        /// child element handles the release; a fresh RoutedEventArgs is passed rather than the
        /// mouse arguments.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ButtonClick?.Invoke(this, new RoutedEventArgs());
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Opacity = 0.85;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Opacity = 1.0f;
        }
    }
}
