/*
 * A dialog that changes the admin account's secondary credentials, the secondlogin and secondpass
 * attributes of the user element marked isadmin='1' in Globals.xmlAccess. The login box starts
 * with the current user's secondlogin, or their login when that is empty. BSave_Click checks in
 * stages for a clash with a non-admin login, for letters and digits only, for lengths and for a
 * matching repeat, returning early with tooltips on error. On success it writes the XML, updates
 * the current user, the Globals admin values and the top-menu name, saves through Globals.Zip and
 * closes with DialogResult true.
 */
using PrivaZo.Classes;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Windows.Input;

namespace CalteVik
{
	public partial class EditAdmin : Window
	{

		public EditAdmin()
		{
			this.InitializeComponent();

            this.Title = "Administratorkonto bearbeiten";

            tbLogin.Text = Globals.currentUser.secondlogin == "" ? Globals.currentUser.login : Globals.currentUser.secondlogin;


        }   //   EditAdmin


        /// <summary>
        /// Uses the same quoting rules as in AddEditTeacher: single quotes, else double quotes,
        /// else a concat() splicing in each single quote. For example, ab'c becomes "ab'c".
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";

            if (!value.Contains("\""))
                return "\"" + value + "\"";

            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }


        #region Handlers

        /// <summary>
        /// Casts the sender, so one handler can serve several password boxes, but it always reads
        /// the cue brush from tbPassword's style.
        /// </summary>
        private void TbPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
            if (((PasswordBox)sender).Password.Length == 0)
            {
                ((PasswordBox)sender).Background = this.tbPassword.Style.Resources["CueBannerBrush"] as Brush;
            }
            else {
                ((PasswordBox)sender).Background = new SolidColorBrush(Colors.White);
            }
        }



		private void BSave_Click(object sender, RoutedEventArgs e)
		{

            string login = tbLogin.Text;
            string password = tbPassword.Text;
            string passwordRepeat = tbPasswordRepeat.Text;

            
            bool hasError = false;



            ToolTip tt;



            //------------------     Check if such login is already present


            XmlNodeList list = Globals.xmlAccess.SelectNodes("//user[translate(@login, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=" + ToXPathLiteral(login.ToLower()) + " and @isadmin='0']");
            // The query above matches non-admin users whose login equals the input, ignoring ASCII
            // case. It compares no secondlogin and not the admin's own login, so keeping the
            // current name passes.
            if (list.Count > 0)
            {

                // On a clash the box is reset to the current admin name before the tooltip opens.
                tbLogin.Text = Globals.currentUser.secondlogin == "" ? Globals.currentUser.login : Globals.currentUser.secondlogin;

                if (tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbLogin, "Login dürfen nur Buchstaben und Zahlen enthalte", this);


                    tbLogin.ToolTip = tt;
                }
                else
                    tt = tbLogin.ToolTip as ToolTip;

                tt.IsOpen = true;

                hasError = true;
            }
            else
            {
                if (this.tbLogin.ToolTip is ToolTip)
                    (this.tbLogin.ToolTip as ToolTip).IsOpen = false;

                this.tbLogin.ToolTip = null;
            }



            if (hasError)
                return;



            //-------------------        Checking if contain only a-zA-Z0-9

            string pattern = "^[a-zA-Z0-9]+$";
            Regex regex = new Regex(pattern);


            // Login and password are tested separately, so both tooltips can open in one click.
            // Each must be non-empty and made only of ASCII letters and digits.
            if (!regex.IsMatch(login))
            {
                if (this.tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(this.tbLogin, "Login dürfen nur Buchstaben und Zahlen enthalte", this);


                    this.tbLogin.ToolTip = tt;
                }
                else
                    tt = this.tbLogin.ToolTip as ToolTip;

                tt.IsOpen = true;
                hasError = true;

            }
            else
            {
                if (this.tbLogin.ToolTip is ToolTip)
                    (this.tbLogin.ToolTip as ToolTip).IsOpen = false;

                this.tbLogin.ToolTip = null;
            }



            if (!regex.IsMatch(password))
            {
                if (this.tbPassword.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(this.tbPassword, "Passwort dürfen nur Buchstaben und Zahlen enthalten", this);


                    this.tbPassword.ToolTip = tt;
                }
                else
                    tt = this.tbPassword.ToolTip as ToolTip;

                tt.IsOpen = true;
                hasError = true;
            }
            else
            {
                if (this.tbPassword.ToolTip is ToolTip)
                    (this.tbPassword.ToolTip as ToolTip).IsOpen = false;

                this.tbPassword.ToolTip = null;
            }




            if (hasError)
                return;





            //-------------------        password and login length

            if (password.Trim().Length < 6 || password.Trim().Length > 25)
            {
                if (this.tbPassword.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(this.tbPassword, "Passwort muss zwischen 6 und 25 Zeichen lang sein", this);


                    this.tbPassword.ToolTip = tt;
                }
                else
                    tt = this.tbPassword.ToolTip as ToolTip;

                tt.IsOpen = true;
                hasError = true;
            }
            else
            {
                if (this.tbPassword.ToolTip is ToolTip)
                    (this.tbPassword.ToolTip as ToolTip).IsOpen = false;

                this.tbPassword.ToolTip = null;
            }


            // The login must be 3 to 25 characters and the password 6 to 25. These checks and the
            // repeat check all run before the next return.
            if (login.Length < 3 || login.Length > 25)
            {
                if (this.tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(this.tbLogin, "Benutzername muss zwischen 3 und 25 Zeichen lang sein", this);


                    this.tbLogin.ToolTip = tt;
                }
                else
                    tt = this.tbLogin.ToolTip as ToolTip;

                tt.IsOpen = true;
                hasError = true;
            }
            else
            {
                if (this.tbLogin.ToolTip is ToolTip)
                    (this.tbLogin.ToolTip as ToolTip).IsOpen = false;

                this.tbLogin.ToolTip = null;
            }




            //-------------------------    password and password repeat are not the same


            if (password != passwordRepeat)
            {
                // The repeat is compared exactly, case and spaces included, and this check uses
                // the same tbPassword tooltip as the length check above.
                if (this.tbPassword.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(this.tbPassword, "Die Passwörter stimmen nicht überein. Versuchen Sie es nochmal", this);


                    this.tbPassword.ToolTip = tt;
                }
                else
                    tt = this.tbPassword.ToolTip as ToolTip;

                tt.IsOpen = true;
                hasError = true;
            }
            else
            {
                if (this.tbPassword.ToolTip is ToolTip)
                    (this.tbPassword.ToolTip as ToolTip).IsOpen = false;

                this.tbPassword.ToolTip = null;
            }




            if (hasError)   
                    return;







            // Takes the first element with isadmin='1'. Its secondlogin and secondpass attributes
            // must already exist, since their values are set directly, and only the hash of the
            // password goes into the document.
            XmlNode n = Globals.xmlAccess.SelectSingleNode("//user[@isadmin='1']");

            n.Attributes["secondlogin"].Value = login;
            n.Attributes["secondpass"].Value = Globals.HashPassword(password);

            if (login != Globals.currentUser.secondlogin)
                Globals.currentUser.secondlogin = login;

            // Globals keep the new login and the password as entered, and the top menu shows the
            // new name at once.
            Globals.AdminLogin = login;
            Globals.AdminPassword = password;
            Globals.windowMainScreen.getTopMenu.UserName = login;




            // Passes the whole document to Globals.Zip, as AddEditTeacher does after its changes.
            Globals.Zip(Globals.xmlAccess.OuterXml, "pwn.dat", "pwn.xml");



            this.DialogResult = true;
            this.Close();


        }   //  BSave_Click



        private void BCancel_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
            this.Close();

        }



        /// <summary>
        /// Marks copy, cut and paste as handled, so they never reach the password box.
        /// </summary>
        private void TbPassword_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }



        private void TbPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts on the sender, so it can serve more than one box: the Password font resource
            // while there is text, and Arial when empty.
            TextBox tb = (TextBox)(sender);
            if (tb.Text != "")
            {
                tb.FontFamily = Application.Current.Resources["Password"] as FontFamily;
            }
            else
                tb.FontFamily = new FontFamily("Arial");
        }



        #endregion









    }   //   EditAdmin
}   //  end CalteVik
