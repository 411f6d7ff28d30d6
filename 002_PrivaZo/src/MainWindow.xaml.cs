using System.Windows;
using PrivaZo;
using PrivaZo.Classes;

namespace WpfTest
{
    /// <summary>
    /// The login window, at the start and after a logout (which empties the user list, so the
    /// users are loaded here).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Globals.loadUsers();
            tbLogin.Focus();
        }

        /// <summary>
        /// On success the main screen opens in place of this window. It is Globals.newWindow, the
        /// window wExit leaves open, and XExit true lets its closing end the program.
        /// </summary>
        private void BLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!Globals.logIn(tbLogin.Text, pbPassword.Password))
            {
                tbMessage.Text = tbLogin.Text == "" || pbPassword.Password == "" ? "Bitte Benutzername und Passwort eingeben." : "Benutzername oder Passwort ist falsch.";
                return;
            }
            Globals.newWindow = new MainScreen();
            Globals.newWindow.Show();
            Globals.XExit = true;
            Close();
        }
    }
}
