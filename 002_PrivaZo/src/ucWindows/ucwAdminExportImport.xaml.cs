/*
 * Admin page for moving media: download runs through a modal dialog given the teacher's ID and
 * name, and upload asks for a .scmedia file first and then refreshes the main window's
 * saved-presentation list. The constructor moves the left menu's highlight from the start entry to
 * export/import.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrivaZo.UserControls;
using PrivaZo.Classes;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaction logic for ucwAdminExportImport.xaml
    /// </summary>
    public partial class ucwAdminExportImport : UserControl
    {
        Alert exitAlert = null;

        public ucwAdminExportImport()
        {
            InitializeComponent();
            LeftMenu.buttonStartSite.isActive = false;
            LeftMenu.buttonAdminExportImport.isActive = true;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled or closed;
        /// RestoreDirectory puts the process's current directory back after the dialog.
        /// </summary>
        private string OpenFile()
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Title = "Datei wählen";
            openFileDlg.Filter = "Scan&Teach media (*.scmedia)|*.scmedia";
            openFileDlg.RestoreDirectory = true;
            Nullable<bool> result = openFileDlg.ShowDialog();
            if (result == true)
            {
                return openFileDlg.FileName;
            }
            return null;
        }

        private void BDownloadMedia_Click(object sender, RoutedEventArgs e)
        {
            Dialogs.DownloadMedia downloadMedia = new Dialogs.DownloadMedia(Globals.teacherID, Globals.teacherName);
            var result = downloadMedia.ShowDialog();
        }

        private void BUploadMedia_Click(object sender, RoutedEventArgs e)
        {
            string filePath = OpenFile();
            // A cancelled file choice skips both the upload dialog and the refresh.
            if (filePath != null)
            {
                Dialogs.UploadMedia uploadMedia = new Dialogs.UploadMedia(filePath, Globals.teacherID);
                uploadMedia.ShowDialog();
                // Runs after the modal upload dialog closes, whatever its outcome.
                Globals.windowMainScreen.mainWindow.fillSavedPresentations();
            }
        }
    }
}
