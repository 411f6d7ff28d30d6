using System;
using System.IO;
using System.Windows;
using PrivaZo.Classes;

namespace PrivaZo
{
    /// <summary>
    /// The start: the data folder %ProgramData%\PrivaZo\ with its database, then the login window,
    /// which loads the users. At the end the files queued for deletion go.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Globals.cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrivaZo") + "\\";
            foreach (string folder in new[] { "db", "Temp", "teachers", "dbcache", "Export", "Update" })
                Directory.CreateDirectory(Globals.cachePath + folder);
            Globals.openDatabase();
            Globals.langID = "de";
            new WpfTest.MainWindow().Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Globals.deleteListedFiles();
        }
    }
}
