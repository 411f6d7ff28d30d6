using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using WibuCmNET;

namespace PrivaZo.Classes
{
    /// <summary>
    /// Program-wide state of PrivaZo: paths and database, the logged-in user and his settings,
    /// the licensed modules, the open windows and the shared helpers. Its initializers create no
    /// WPF object.
    /// </summary>
    public static class Globals
    {
        /* PATHS AND DATA */
        public static string cachePath;
        public static MyDatabase db;
        public static DBContext dbcontext;
        public static string langID = "de";

        /* USERS (pwn.dat holding pwn.xml) */
        public static XmlDocument xmlAccess = new XmlDocument();
        public static List<cUsers> DbUserList = new List<cUsers>();
        public static string MainPass = "PrivaZo";
        public static cUsers currentUser;
        public static string teacherID;
        public static string teacherName;
        public static string AdminLogin;
        public static string AdminPassword;
        public static string CompanyName = "";
        public static string CompanyAddress = "";
        public static string CompanyLogo = "";
        /// <summary>
        /// The users file where pwn.dat is missing: the administrator alone, who logs in as admin
        /// with the password privazo and changes both in EditAdmin.
        /// </summary>
        private const string defaultUsers = "<users><user login=\"\" firstname=\"\" lastname=\"\" pass=\"\" id=\"1\" isadmin=\"1\" secondlogin=\"admin\" secondpass=\"{0}\" photo=\"\" username=\"\" usersurname=\"\"/></users>";

        /* LICENCE: filled at login from the dongle */
        public static Dictionary<string, List<string>> accessedIDS = new Dictionary<string, List<string>>();
        public static string sAccessedIDS = "";
        public static bool showFragenInMenu;

        /* WINDOWS AND NAVIGATION: the main screen, and the slide show's student-screen window while it is open */
        public static MainScreen windowMainScreen;
        public static wShowPresentation2 windowShowPresentation2;
        public static Window newWindow;
        public static Window oldWindow;
        public static bool XExit;
        public static string PreviousPart;
        public static string CurrentPart;
        public static List<string> lCards = new List<string>();
        public static int lCardsSelectedID = -1;
        public static string loadedPresentationID;
        public static string selectedChapterID;
        public static List<teacher_checked> checkedMedia = new List<teacher_checked>();

        /* TEACHER SETTINGS (teacher_settings, 1 = on) */
        public static int isShowClock;
        public static int isAutoPlayVideos;
        public static int isAutoPlaySound;
        public static int isVideoPlayOnlyInSecondScreen;
        public static int isSecondScreenOpen;
        public static string NoteFontSizeLong = "14";

        /* DRAWING: counters that name the drawn objects */
        public static int rectID;
        public static int elipID;
        public static int arrowID;
        public static int brushID;
        public static int textboxID;

        /* EXTERNAL PROGRAMS */
        public static System.Threading.Timer exportTimer;
        public static Process p1, p2, p3, p4, p5, p6, p7;

        private static readonly List<string> filesToDelete = new List<string>();

        /// <summary>
        /// Opens cachePath\db\privazo.db as db and dbcontext; a missing database is first created
        /// from the schema shipped beside the program (db\privazo.sql).
        /// </summary>
        public static void openDatabase()
        {
            string dbFile = cachePath + @"db\privazo.db";
            if (!File.Exists(dbFile))
            {
                Directory.CreateDirectory(cachePath + "db");
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbFile))
                {
                    connection.Open();
                    string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "privazo.sql"));
                    using (SQLiteCommand command = new SQLiteCommand(schema, connection))
                        command.ExecuteNonQuery();
                }
            }
            db = new MyDatabase();
            dbcontext = new DBContext(new SQLiteConnection("Data Source=" + dbFile));
        }

        /// <summary>
        /// Reads the users from pwn.dat (pwn.xml zipped, in the working directory) into xmlAccess
        /// and DbUserList; without pwn.dat the default users file is taken.
        /// </summary>
        public static void loadUsers()
        {
            xmlAccess.LoadXml(File.Exists("pwn.dat") ? UnZip("pwn.dat", "pwn.xml") : string.Format(defaultUsers, CreateMD5(MainPass + "-privazo")));
            DbUserList.Clear();
            foreach (XmlElement u in xmlAccess.SelectNodes("//user"))
                DbUserList.Add(new cUsers(u.GetAttribute("login"), u.GetAttribute("firstname"), u.GetAttribute("lastname"), u.GetAttribute("pass"),
                    Convert.ToInt32(u.GetAttribute("id")), u.GetAttribute("isadmin") == "1", u.GetAttribute("secondlogin"), u.GetAttribute("secondpass"),
                    u.GetAttribute("photo"), u.GetAttribute("username"), u.GetAttribute("usersurname")));
        }

        /// <summary>
        /// A teacher logs in with login and pass, the administrator with secondlogin and
        /// secondpass (logins in any case, as they are unique regardless of case). On success the
        /// user, his settings (a teacher_settings row with the defaults is made where he has none),
        /// his ticked media and the modules the licence dongle grants are set; empty input fails.
        /// </summary>
        public static bool logIn(string login, string password)
        {
            if (login == "" || password == "") return false;
            cUsers user = DbUserList.FirstOrDefault(u => login.Equals(u.login, StringComparison.OrdinalIgnoreCase) && CheckPassword(u.pass, password)
                || u.isadmin && login.Equals(u.secondlogin, StringComparison.OrdinalIgnoreCase) && CheckPassword(u.secondpass, password));
            if (user == null) return false;
            currentUser = user;
            teacherID = user.id.ToString();
            teacherName = user.isadmin && user.secondlogin != "" ? user.secondlogin : user.login;
            AdminLogin = user.isadmin ? teacherName : "";
            AdminPassword = user.isadmin ? password : "";

            int id = user.id;
            teacher_settings settings = dbcontext.teacher_settings.FirstOrDefault(t => t.teacher_id == id);
            if (settings == null)
            {
                settings = dbcontext.teacher_settings.Add(new teacher_settings { teacher_id = id });
                dbcontext.SaveChanges();
            }
            isShowClock = settings.display_presentation_time;
            isAutoPlayVideos = settings.autoplay_videos;
            isAutoPlaySound = settings.autoplay_audios;
            isVideoPlayOnlyInSecondScreen = settings.videos_on_sec_screen_only;
            isSecondScreenOpen = settings.is_second_screen_open;
            NoteFontSizeLong = settings.font_size_long;
            checkedMedia = dbcontext.teacher_checked.Where(t => t.teacher_id == id).ToList();

            string[] modules = LicenceDongle.IsPresent() ? LicenceDongle.GetGrantedModuleIds() : new string[0];
            accessedIDS = new Dictionary<string, List<string>> { { "dongle", modules.ToList() } };
            sAccessedIDS = string.Join(",", modules.Select(m => "'" + m + "'"));
            // The question catalogue is no licensed module: its updates are listed for every school
            // (ucwUpdates) and its tables are not among the modules. Its entry shows once
            // UpdateFragenCatalog has filled the catalogue with topics.
            showFragenInMenu = db.Execute("SELECT t.id FROM sylevex_topics AS t INNER JOIN fragen_modules AS m ON m.id=t.fragen_module_id LIMIT 1").Count > 0;
            return true;
        }

        /// <summary>
        /// Salted PBKDF2 (SHA-256) of the password as "pbkdf2$salt$hash" (Base64), as the teacher
        /// and administrator dialogs store it.
        /// </summary>
        public static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            return "pbkdf2$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32));
        }

        /// <summary>
        /// Whether the password matches a stored HashPassword value or one stored before as
        /// CreateMD5(MainPass + "-" + password) (older users files, the default administrator).
        /// </summary>
        public static bool CheckPassword(string stored, string password)
        {
            string[] parts = stored.Split('$');
            if (parts.Length != 3 || parts[0] != "pbkdf2") return stored == CreateMD5(MainPass + "-" + password);
            return CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(parts[2]),
                Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[1]), 100000, HashAlgorithmName.SHA256, 32));
        }

        /// <summary>
        /// Hex MD5 of the UTF-8 text; older users files hold passwords as CreateMD5(MainPass + "-" + password).
        /// </summary>
        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Writes zipFile anew, holding one entry with the content.
        /// </summary>
        public static void Zip(string content, string zipFile, string entryName)
        {
            using (FileStream fs = new FileStream(zipFile, FileMode.Create))
            using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open(), new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }

        /// <summary>
        /// Reads back the entry that Zip wrote.
        /// </summary>
        public static string UnZip(string zipFile, string entryName)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            using (StreamReader reader = new StreamReader(zip.GetEntry(entryName).Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sets every s:N:"text"; length of a PHP-serialized string to the UTF-8 byte length of
        /// its text, so that a string whose texts were edited deserializes again.
        /// </summary>
        public static string repairSerializedString(string serialized)
        {
            return Regex.Replace(serialized, @"s:\d+:""(.*?)"";(?=\}|[sidbaO]:|N;|$)",
                m => "s:" + Encoding.UTF8.GetByteCount(m.Groups[1].Value) + ":\"" + m.Groups[1].Value + "\";",
                RegexOptions.Singleline);
        }

        /// <summary>
        /// Appends the exception with the time to error.log in the cache folder.
        /// </summary>
        public static void SaveErrorToFile(Exception ex)
        {
            try
            {
                File.AppendAllText((cachePath ?? "") + "error.log", DateTime.Now + " " + ex + Environment.NewLine);
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Queues a file that is still in use to be deleted when the program ends.
        /// </summary>
        public static void addFileToDeleteList(string path)
        {
            lock (filesToDelete) filesToDelete.Add(path);
        }

        /// <summary>
        /// Deletes the queued files; one that can't be deleted stays where it is.
        /// </summary>
        public static void deleteListedFiles()
        {
            lock (filesToDelete)
            {
                foreach (string path in filesToDelete)
                {
                    try { File.Delete(Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : path); }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
                }
                filesToDelete.Clear();
            }
        }

        public static bool IsProcessOpen(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }

        /// <summary>
        /// Writes the image as PNG.
        /// </summary>
        public static void SaveImageToFile(BitmapSource image, string path)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                encoder.Save(fs);
            }
        }

        /// <summary>
        /// Undoes the monitor's DPI scaling, so the window's content is laid out in screen pixels.
        /// </summary>
        public static void UpdateScale(Window window, ScaleTransform scale)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            scale.ScaleX = 1 / dpi.DpiScaleX;
            scale.ScaleY = 1 / dpi.DpiScaleY;
        }

        /// <summary>
        /// Aligns the video controls as the teacher's setting controls_position says (left, center
        /// or right).
        /// </summary>
        public static void setControlPosition(Grid controls)
        {
            int id = Convert.ToInt32(teacherID);
            teacher_settings settings = dbcontext.teacher_settings.FirstOrDefault(t => t.teacher_id == id);
            if (settings != null && Enum.TryParse(settings.controls_position, true, out HorizontalAlignment alignment))
                controls.HorizontalAlignment = alignment;
        }

        /// <summary>
        /// The hand-over folder, where the magnetic board (MagneticBoard.exe, a separate program)
        /// puts the images it exports.
        /// </summary>
        public static string boardExportPath => cachePath + @"Magnettafel\";

        /// <summary>
        /// The export timer's work while the magnetic board runs (every 3 s): each image (.png,
        /// .jpg, .gif) in the hand-over folder is moved into its taken\ subfolder, so it is added
        /// once, and saved to the teacher's own media folder 3 "Magnettafel" the way a white-board
        /// drawing is saved to folder 2. An image the board still writes can't be moved yet and
        /// waits for the next tick; the taken files are deleted when the program ends. The timer
        /// runs on a worker thread, so the work is done on the main window's dispatcher.
        /// </summary>
        public static void exportTimerWork(object state)
        {
            windowMainScreen.Dispatcher.Invoke(() =>
            {
                Directory.CreateDirectory(boardExportPath + "taken");
                foreach (string file in Directory.GetFiles(boardExportPath).Where(f => new[] { ".png", ".jpg", ".gif" }.Contains(Path.GetExtension(f).ToLower())))
                {
                    string taken = boardExportPath + @"taken\" + Path.GetFileName(file);
                    try
                    {
                        File.Delete(taken);
                        File.Move(file, taken);
                    }
                    catch (IOException) { continue; }
                    windowMainScreen.mainMediaWindow.setSelectedFolder = "folder3";
                    windowMainScreen.mainMediaWindow.saveExternalImage(taken);
                    windowMainScreen.mainMediaWindow.setSelectedFolder = "folder1";
                    addFileToDeleteList(taken);
                }
            });
        }
    }
}
