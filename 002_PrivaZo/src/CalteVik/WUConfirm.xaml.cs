/*
 * A plain yes/no dialog: Yes closes it with DialogResult true and No with false. A caller of
 * ShowDialog therefore gets true, false, or null when the window is closed any other way.
 */
using System.Windows;
using System.Windows.Controls;
using PrivaZo.Classes;
using System.Data.SQLite;

using System.Security.Cryptography;

namespace CalteVik
{
    /// <summary>
    /// Interaction logic for WUConfirm.xaml
    /// </summary>
    public partial class wUConfirm : Window
    {
        //   Constructors


        public wUConfirm()
        {
            InitializeComponent();

        }

        #region Handlers


        private void BYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }




        private void BNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }




        #endregion



    }   //   end of class
}   //   end of namespace
