using System;

namespace PrivaZo.Classes
{
    /// <summary>
    /// Local user record; the second constructor also sets the saved flag and the cached password.
    /// </summary>
    public class cUsers
    {
        public int id;
        public string login;
        public string firstname;
        public string lastname;
        public string pass;
        public string secondlogin;
        public string secondpass;
        public Boolean isadmin;
        public string userphoto;
        public string username;
        public string usersurname;

        // Added 2021-01-27
        // Needed for the auto complete drop down
        // Needed to logout automatically from the cloud
        // Option to save user credentials (passwords)
        public bool issaved;

        // Added 20210616
        // To cache the used password, student accounts from cloud do not always share the pwd between bought modules
        public string clearpass;

        /// <summary>
        /// Without the saved and password arguments the user is not saved and clearpass is empty.
        /// </summary>
        public cUsers(string l, string fn, string ln, string p, int iid, Boolean isadm, string sl, string sp, string up, string un, string usn)
        {
            login = l;
            firstname = fn;
            lastname = ln;
            pass = p;
            id = iid;
            isadmin = isadm;
            secondlogin = sl;
            secondpass = sp;
            userphoto = up;
            username = un;
            usersurname = usn;
            issaved = false;
            clearpass = "";
        }

        public cUsers(string l, string fn, string ln, string p, int iid, Boolean isadm, string sl, string sp, string up, string un, string usn,bool issav, string cps)
        {
            login = l;
            firstname = fn;
            lastname = ln;
            pass = p;
            id = iid;
            isadmin = isadm;
            secondlogin = sl;
            secondpass = sp;
            userphoto = up;
            username = un;
            usersurname = usn;
            issaved = issav;
            clearpass = cps;
        }
    }
}
