/*
 * Shows a simple alert window whose title, message and single button caption can be set through
 * the constructor or through write-only properties. Clicking the button closes the window and then
 * raises OkClick.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for Alert.xaml
    /// </summary>
    public partial class Alert : Window
    {
        /// <summary>
        /// These properties are write-only and push the value straight into the window title or the
        /// named XAML elements, so nothing is stored on the class itself.
        /// </summary>
        public string aTitle { set { this.Title = value; } }
        public string aText { set { this.AlertText.Text = value; } }
        public string aButtonText { set { this.bOk.Content = value; } }

        public void setButtonEnabledState(bool bEnabled)
        {
            this.bOk.IsEnabled = bEnabled;
        }

        public event RoutedEventHandler OkClick;

        public Alert()
        {
            InitializeComponent();
        }

        public Alert(string title, string text, string btext)
        {
            InitializeComponent();
            this.Title = title;
            this.AlertText.Text = text;
            this.bOk.Content = btext;
        }

        /// <summary>
        /// The window is closed before OkClick is raised, so subscribers run after the window has
        /// closed.
        /// </summary>
        private void BOk_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
            OkClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
