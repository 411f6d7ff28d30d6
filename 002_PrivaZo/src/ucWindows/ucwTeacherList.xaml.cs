/*
 * A WPF user control that lists every non-admin user in Globals.DbUserList as a row and routes
 * each row's edit, delete, media download and media upload events to modal dialogs. The
 * constructor fills the company header, highlights the administration menu entry and builds the
 * list. Adding, editing or deleting rebuilds the whole list, but only when its dialog returns
 * true. Uploading first asks for a .scmedia file and stops if none is chosen.
 */
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using PrivaZo.Classes;
using PrivaZo.Dialogs;
using PrivaZo.UserControls;
using CalteVik.UserControls;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaktionslogik für ucwTeacherList.xaml
    /// </summary>
    public partial class ucwTeacherList : UserControl
    {
        
        public ucwTeacherList()
        {
            InitializeComponent();
            this.CompanyInfo.CompanyLogo =  Globals.CompanyLogo;  
            this.CompanyInfo.CompanyName = Globals.CompanyName;
            this.CompanyInfo.CompanyAddress = Globals.CompanyAddress;
            
            // Switches the left menu highlight from the start site to administration.
            this.LeftMenu.buttonStartSite.isActive = false;
            this.LeftMenu.buttonAdministration.isActive = true;
            
            redrawTeacherList();
        }

        private void bAddTeacher_Click(object sender, RoutedEventArgs e)
        {
            CalteVik.AddEditTeacher au = new CalteVik.AddEditTeacher(true);
            if (au.ShowDialog() == true)
            {
                redrawTeacherList();
            }
        }

        /// <summary>
        /// Rebuilds all rows from Globals.DbUserList and skips users whose isadmin is true. Each
        /// refresh clears the panel first, so rows never pile up as duplicates.
        /// </summary>
        private void redrawTeacherList()
        {
            this.spTeacherList.Children.Clear();
            foreach (cUsers u in Globals.DbUserList)
            {
                if (u.isadmin == true) continue;
                this.spTeacherList.Children.Add(drawOneTeacher(u));
            }
        }


        /// <summary>
        /// Each row gets the login, the name as "lastname firstname" and the id as a string. All
        /// four row events are wired here, so every handler below can cast its sender back to
        /// ucOneTeacher and read its ID.
        /// </summary>
        private CalteVik.UserControls.ucOneTeacher drawOneTeacher(cUsers u)
        {
            CalteVik.UserControls.ucOneTeacher ot = new CalteVik.UserControls.ucOneTeacher(u.login, u.lastname + " " + u.firstname, u.id.ToString());
            ot.ClickEditTeacher += Row_ClickEditTeacher;
            ot.ClickDeleteTeacher += Row_ClickDeleteTeacher;
            ot.ClickDownloadMedia += Row_ClickDownloadMedia;
            ot.ClickUploadMedia += Row_ClickUploadMedia;
            return ot;
        }

        private void Row_ClickDeleteTeacher(object sender, RoutedEventArgs e)
        {
            CalteVik.UserControls.ucOneTeacher ot = (CalteVik.UserControls.ucOneTeacher)sender;
            CalteVik.wConfirm wc = new CalteVik.wConfirm(ot.ID);
            if (wc.ShowDialog() == true)
            {
                redrawTeacherList();
            }
        }

        private void Row_ClickEditTeacher(object sender, RoutedEventArgs e)
        {
            CalteVik.UserControls.ucOneTeacher ot = (CalteVik.UserControls.ucOneTeacher)sender;
            // Passing false opens the dialog in edit mode, so setID must be called before
            // ShowDialog.
            CalteVik.AddEditTeacher ate = new CalteVik.AddEditTeacher(false) ;
            ate.setID(ot.ID);
            if (ate.ShowDialog() == true)
            {
                redrawTeacherList();
            }
        }

        private void Row_ClickDownloadMedia(object sender, RoutedEventArgs e)
        {
            CalteVik.UserControls.ucOneTeacher ot = (CalteVik.UserControls.ucOneTeacher)sender;
            var dlg = new DownloadMedia(ot.ID, ot.teacherName);
            // The dialog result is ignored and the list is not redrawn.
            dlg.ShowDialog();
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled or closed.
        /// </summary>
        private string OpenFile()
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Title = "Datei wählen";
            // Only files with the .scmedia extension can be picked.
            dlg.Filter = "Scan&Teach media (*.scmedia)|*.scmedia";
            dlg.RestoreDirectory = true;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name 
            if (result == true)
            {
                return dlg.FileName;
            }
            else
            {
                return null;
            }
        }

        private void Row_ClickUploadMedia(object sender, RoutedEventArgs e)
        {
            CalteVik.UserControls.ucOneTeacher ot = (CalteVik.UserControls.ucOneTeacher)sender;
            string filePath = OpenFile();
            if(filePath != null)
            {
                // The upload dialog's result is ignored, so the list is not redrawn.
                var dlg = new UploadMedia(filePath, ot.ID);
                dlg.ShowDialog();
            }
         }

        private void BEditAdmin_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored, and admins do not appear in the list.
            CalteVik.EditAdmin ea = new CalteVik.EditAdmin();
            ea.ShowDialog();
        }
    }
}
