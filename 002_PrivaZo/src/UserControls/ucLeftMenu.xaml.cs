using PrivaZo.Classes;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Left menu of the admin pages. The hosting page marks its own entry active; a click raises the
    /// entry's navigation token for the main window.
    /// </summary>
    public partial class ucLeftMenu : UserControl
    {
        public ucLeftMenu()
        {
            InitializeComponent();
        }

        private void MenuButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new NavigateEventArgs((string)((ucMenuButton)sender).Tag));
        }
    }
}
