/*
 * A window for adding a teacher (Fahrlehrer) account or editing an existing one. Each account is
 * kept twice: as a user element in the shared XML document Globals.xmlAccess and as a cUsers entry
 * in Globals.DbUserList. The constructor picks the mode, and setID must be called to load an
 * existing user and remember its original login. bAddTeacher_Click validates the input in stages,
 * and each stage returns early with a tooltip on the offending box. It then appends a new user
 * element or updates the matched one, passes the whole document to Globals.Zip and closes with
 * DialogResult true. The other handlers style the password box and block clipboard commands on it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PrivaZo.Classes;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace CalteVik
{

	public partial class AddEditTeacher : Window
	{

        /// <summary>
        /// Id of the user being edited, as text. While it is empty, bAddTeacher_Click takes the add
        /// path whatever flag the constructor got.
        /// </summary>
        private string userID = "";
        /// <summary>
        /// When true, the save handler runs the duplicate-login check. It is set in the constructor
        /// for add mode, and by TbLogin_TextChanged after the window has loaded.
        /// </summary>
        private bool isLoginChanged = false;
        private bool bIsAdding = false;
        /// <summary>
        /// Login loaded by setID. A login still equal to it skips the duplicate check, so an edited
        /// user does not clash with their own entry.
        /// </summary>
        private string initLogin = "";


        /// <summary>
        /// isAdding sets the title and whether the duplicate check is armed from the start. In edit
        /// mode the check is armed only once the login text changes after loading.
        /// </summary>
        public AddEditTeacher(bool isAdding)
		{
			
			InitializeComponent();
            
            bIsAdding = isAdding;
            if (isAdding)
            {
                this.Title = "Fahrlehrer hinzufügen";
                isLoginChanged = true;
            }
            else
            {
                this.Title = "Fahrlehrer bearbeiten";
                isLoginChanged = false;
            }



		}   //   AddEditTeacher



        #region Methods

        /// <summary>
        /// Matches users by comparing each id's string form with ID and fills the boxes from the
        /// first match. With no match the boxes stay as they were, but userID is still set, so
        /// saving takes the edit path.
        /// </summary>
        public void setID(string ID)
        {
            userID = ID;

            foreach (cUsers cu in Globals.DbUserList)
            {
                if (cu.id.ToString() == userID)
                {

                    tbLogin.Text = cu.login;
                    tbFirstName.Text = cu.firstname;
                    tbLastName.Text = cu.lastname;
                    initLogin = cu.login;

                    break;
                }
            }   //   foreach


        }   //   setid


        /// <summary>
        /// Returns the largest id in the list, or 0 for an empty list, so the first user added gets
        /// id 1. For ids 3, 7 and 5 it returns 7, and the new user gets 8.
        /// </summary>
        private int FindMaxid(List<cUsers> users)
        {
            if (users.Count == 0)
            {
                return 0;
            }

            int max = Int32.MinValue;

            foreach (var item in users)
            {
                if (item.id > max)
                {
                    max = item.id;
                }
            }


            return max;

        }   //  findmaxid


        /// <summary>
        /// Quotes a value for an XPath expression. It uses single quotes when the value has none,
        /// double quotes when it has no double quote, and otherwise a concat() that splices each
        /// single quote in as a double-quoted piece. For example, a'b"c becomes concat('a', "'",
        /// 'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";

            if (!value.Contains("\""))
                return "\"" + value + "\"";

            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }



        #endregion


        #region Handlers


        private void bAddTeacher_Click(object sender, RoutedEventArgs e)
        {


            string login = tbLogin.Text;
            string fName = tbFirstName.Text;
            string lName = tbLastName.Text;
            string password = tbPassword.Text;



            ToolTip tt;
            bool hasError = false;




            // The duplicate check runs first, and only when the login may differ from the stored
            // one. It compares case-insensitively against both the login and the secondlogin of
            // every user. The input is lowered with ToLower, and the attributes with XPath
            // translate over A-Z.
            if (this.isLoginChanged)
            {
                if (login != this.initLogin)
                {
                    XmlNodeList list = Globals.xmlAccess.SelectNodes("//user[translate(@login, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=" + ToXPathLiteral(login.ToLower()) + " or translate(@secondlogin, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=" + ToXPathLiteral(login.ToLower()) + "]");
                    if (list.Count > 0)
                    {

                        // Each box's tooltip is created once and cached in its ToolTip property.
                        // Later errors reopen the cached one, and a passing check closes and
                        // clears it; every check below repeats this pattern.
                        if (tbLogin.ToolTip == null)
                        {
                            tt = TooltipHelper.createToolTip(tbLogin, "Benutzername erforderlich", this);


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
                }   //   if login != login
            }   //   if isloginchanged


            #region Check if filled

            // A clash stops here, before the later checks can close or replace the login tooltip.
            if (hasError)
                return;




            // Empty or whitespace-only login and password are both checked before returning, so
            // both boxes can show an error at once.
            if (login.Trim() == "")
            {

                if (tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbLogin, "Benutzername erforderlich", this);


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




            if (password.Trim() == "")
            {

                if (tbPassword.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbPassword, "Passwort erforderlich", this);


                    tbPassword.ToolTip = tt;
                }
                else
                    tt = tbPassword.ToolTip as ToolTip;

                tt.IsOpen = true;

                hasError = true;
            }
            else
            {
                if (this.tbPassword.ToolTip is ToolTip)
                    (this.tbPassword.ToolTip as ToolTip).IsOpen = false;

                this.tbPassword.ToolTip = null;
            }



            #endregion


            if (hasError)
                return;


            #region Check if only alphanum


            // Both values must be non-empty and made only of ASCII letters and digits, so spaces,
            // umlauts and punctuation fail. The message is also written into Content, so that a
            // tooltip cached from an earlier check shows this text.
            string pattern = "^[a-zA-Z0-9]+$";
            Regex regex = new Regex(pattern);


            if (!regex.IsMatch(login) ||
                !regex.IsMatch(password))
            {
                if (tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbLogin, "Login und Passwort dürfen nur Buchstaben und Zahlen enthalten", this);


                    tbLogin.ToolTip = tt;
                }
                else
                    tt = tbLogin.ToolTip as ToolTip;

                tt.Content = "Login und Passwort dürfen nur Buchstaben und Zahlen enthalten";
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

            #endregion



            #region Check Length

            // The password must be 6 to 25 characters and the login 3 to 25; both are checked
            // before the next return.
            if (password.Trim().Length < 6 || password.Trim().Length > 25)
            {
                if (tbPassword.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbPassword, "Passwort muss zwischen 6 und 25 Zeichen lang sein", this);


                    tbPassword.ToolTip = tt;
                }
                else
                    tt = tbPassword.ToolTip as ToolTip;

                tt.IsOpen = true;

                hasError = true;
            }
            else
            {
                if (this.tbPassword.ToolTip is ToolTip)
                    (this.tbPassword.ToolTip as ToolTip).IsOpen = false;

                this.tbPassword.ToolTip = null;
            }




            if (login.Length < 3 || login.Length > 25)
            {
                if (tbLogin.ToolTip == null)
                {
                    tt = TooltipHelper.createToolTip(tbLogin, "Login und Passwort dürfen nur Buchstaben und Zahlen enthalten", this);


                    tbLogin.ToolTip = tt;
                }
                else
                    tt = tbLogin.ToolTip as ToolTip;

                // Content is set to the length message whether the tooltip was just created or
                // reused.
                tt.Content = "Benutzername muss zwischen 3 und 25 Zeichen lang sein";
                tt.IsOpen = true;

                hasError = true;
            }
            else
            {
                if (this.tbLogin.ToolTip is ToolTip)
                    (this.tbLogin.ToolTip as ToolTip).IsOpen = false;

                this.tbLogin.ToolTip = null;
            }


            #endregion



            if (hasError)
                return;




            // An empty userID means adding. The new id is one above the maximum found in
            // DbUserList rather than in the XML document, so the two must stay in step.
            if (userID == "")
            {

                int maxID = FindMaxid(Globals.DbUserList);
                maxID++;


                // Attributes given no value, such as secondlogin and photo, are written with empty
                // values. The password is stored only as the result of Globals.HashPassword.
                XmlNode n = Globals.xmlAccess.CreateElement("user");

                XmlAttribute aLogin = Globals.xmlAccess.CreateAttribute("login");
                XmlAttribute aFirstName = Globals.xmlAccess.CreateAttribute("firstname");
                XmlAttribute aLastName = Globals.xmlAccess.CreateAttribute("lastname");
                XmlAttribute aPass = Globals.xmlAccess.CreateAttribute("pass");
                XmlAttribute aID = Globals.xmlAccess.CreateAttribute("id");
                XmlAttribute aIsAdmin = Globals.xmlAccess.CreateAttribute("isadmin");
                XmlAttribute aSecondLogin = Globals.xmlAccess.CreateAttribute("secondlogin");
                XmlAttribute aSecondPass = Globals.xmlAccess.CreateAttribute("secondpass");
                XmlAttribute aPhoto = Globals.xmlAccess.CreateAttribute("photo");
                XmlAttribute aScanUser = Globals.xmlAccess.CreateAttribute("username");
                XmlAttribute aScanUserSurname = Globals.xmlAccess.CreateAttribute("usersurname");


                aLogin.Value = login;
                aFirstName.Value = fName;
                aLastName.Value = lName;
                aPass.Value = Globals.HashPassword(password);
                aID.Value = maxID.ToString();
                aIsAdmin.Value = "0";


                n.Attributes.Append(aLogin);
                n.Attributes.Append(aFirstName);
                n.Attributes.Append(aLastName);
                n.Attributes.Append(aPass);
                n.Attributes.Append(aID);
                n.Attributes.Append(aIsAdmin);
                n.Attributes.Append(aSecondLogin);
                n.Attributes.Append(aSecondPass);
                n.Attributes.Append(aPhoto);
                n.Attributes.Append(aScanUser);
                n.Attributes.Append(aScanUserSurname);


                Globals.xmlAccess.DocumentElement.AppendChild(n);



                // The full document goes to Globals.Zip after the change. The in-memory list then
                // gets a matching cUsers entry with admin false, mirroring isadmin="0".
                Globals.Zip(Globals.xmlAccess.OuterXml, "pwn.dat", "pwn.xml");
                Globals.DbUserList.Add(new cUsers(login, fName, lName,
                                        aPass.Value, maxID, false, aSecondLogin.Value,
                                        aSecondPass.Value, aPhoto.Value, "", ""));

            }
            else
            {
                // Edit path: finds the element by id. Its login and pass attributes must already
                // exist, since their values are set directly, while firstname and lastname are
                // created when missing.
                XmlNode n = Globals.xmlAccess.SelectSingleNode("//user[@id='" + userID + "']");

                n.Attributes["login"].Value = login;
                if (n.Attributes["firstname"] == null)
                {
                    XmlAttribute attF = Globals.xmlAccess.CreateAttribute("firstname");
                    n.Attributes.Append(attF);
                    XmlAttribute attL = Globals.xmlAccess.CreateAttribute("lastname");
                }

                n.Attributes["firstname"].Value = fName;

                if (n.Attributes["lastname"] == null)
                {
                    XmlAttribute attL = Globals.xmlAccess.CreateAttribute("lastname");
                    n.Attributes.Append(attL);
                }
                n.Attributes["lastname"].Value = lName;



                // The password is rehashed and overwritten on every edit, so saving an existing
                // user always needs a password, which the earlier checks demand.
                n.Attributes["pass"].Value = Globals.HashPassword(password);


                // The matching list entry takes the same values, including the hash just written,
                // so list and document agree without a reload.
                foreach (cUsers cu in Globals.DbUserList)
                {
                    if (cu.id.ToString() == userID)
                    {

                        cu.login = login;
                        cu.firstname = fName;
                        cu.lastname = lName;
                        cu.pass = n.Attributes["pass"].Value;
                        break;
                    }
                }


                Globals.Zip(Globals.xmlAccess.OuterXml, "pwn.dat", "pwn.xml");




            }   //   else


            // Reaching here means the data was saved; the caller sees DialogResult true, while
            // Cancel gives false.
            DialogResult = true;
            this.Close();


        }   //  bAddTeacher_Click




        private void BCancel_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = false;
            this.Close();

        }




		/// <summary>
		/// Uses the style's CueBannerBrush resource as the background while the box is empty, and
		/// white otherwise.
		/// </summary>
		private void TbPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
            if (tbPassword.Text.Length == 0)
            {
                tbPassword.Background = tbPassword.Style.Resources["CueBannerBrush"] as Brush;
            }
            else {
                tbPassword.Background = new SolidColorBrush(Colors.White);
            }

        }



		private void TbLogin_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Any edit to the login arms the duplicate check, even one typed back to the original;
            // that case is then skipped by the comparison with initLogin.
            isLoginChanged = true;


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked on Loaded, so text assigned to the login box before the window loads does not
            // set isLoginChanged.
            this.tbLogin.TextChanged += new TextChangedEventHandler(TbLogin_TextChanged);
        }



        /// <summary>
        /// Blocks copy, cut and paste on the password box by marking those commands handled before
        /// they run.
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

            // Uses the Password font from the application resources while the box has text, and
            // Arial when it is empty.
            if (tbPassword.Text != "")
            {
                tbPassword.FontFamily = Application.Current.Resources["Password"] as FontFamily;
            }
            else
                tbPassword.FontFamily = new FontFamily("Arial");



        }




        #endregion






	}   //   AddEditTeacher
}   //  end CalteVik
