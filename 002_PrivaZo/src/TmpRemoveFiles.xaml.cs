/*
 * Prunes media files that the database no longer references. A button click starts a
 * BackgroundWorker, and worker_DoWork first walks every directory under the relative modules
 * folder whose name contains files, then every one whose name contains previews. Each file with no
 * matching media_element_versions row is copied under F:\Backup with the same relative path and
 * then deleted. Progress lines go to tbProgress on the UI thread, and an exception ends the pass
 * and is shown in a message box.
 */
using PrivaZo.Classes;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PrivaZo
{
	public partial class TmpRemoveFiles : Window
	{
        private BackgroundWorker worker;

        public TmpRemoveFiles()
        {
            InitializeComponent();
        }

        private void scanModules(IProgress<string> progress) {
            progress.Report("Сканируем папки...");
            string[] dirs = Directory.GetDirectories("modules", "*files*", SearchOption.AllDirectories);
            foreach(var dir in dirs) {
                progress.Report("Folder" + dir);
                var filePaths = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
                foreach(var p in filePaths) {
                    progress.Report( p);
                }
            }

        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception in worker_DoWork ends the pass; it arrives here as e.Error.
            if (e.Error != null) MessageBox.Show("Ошибка: " + e.Error.Message);
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The box is cleared once it reports more than 50 lines, so only the latest lines stay
            // shown.
            if (tbProgress.LineCount > 50) tbProgress.Text = "";
            tbProgress.Text = tbProgress.Text+e.UserState.ToString()+Environment.NewLine;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int i = 0;
            // GetDirectories matches names containing files at any depth. The returned paths start
            // with modules, so appending them to F:\Backup mirrors the layout: for example,
            // modules\a\files\x.png goes to F:\Backup\modules\a\files\x.png.
            string[] dirs = Directory.GetDirectories("modules", "*files*", SearchOption.AllDirectories);
            foreach (var dir in dirs)
            {
                (sender as BackgroundWorker).ReportProgress(i, dir);
                if (!Directory.Exists("F:\\Backup\\" + dir)) Directory.CreateDirectory("F:\\Backup\\" + dir);
                var filePaths = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
                foreach (var p in filePaths)
                {
                    string fileName = Path.GetFileName(p);
                    // A file counts as used when its name appears anywhere inside file_path_de or
                    // collection_items_de through SQL LIKE. This is a substring match. Count()
                    // runs the query, and the progress report below runs it again.
                    var usingVersions = from me in Globals.dbcontext.media_element_versions where (DbFunctions.Like(me.file_path_de, $"%{fileName}%") || DbFunctions.Like(me.collection_items_de, $"%{fileName}%")) select me;
                    if (usingVersions.Count() == 0) {
                            // File.Copy does not overwrite, so a file already present in the
                            // backup throws and stops the pass. The delete runs only after the
                            // copy succeeds.
                            File.Copy(p, "F:\\Backup\\"+p);
                            File.Delete(p);
                    }
                    (sender as BackgroundWorker).ReportProgress(i, p + " ("+fileName+") -" + usingVersions.Count().ToString());
                    // Pauses the worker for about a millisecond after each file.
                    Thread.Sleep(1);
                }
                Thread.Sleep(1);
            }
            dirs = Directory.GetDirectories("modules", "*previews*", SearchOption.AllDirectories);
            foreach (var dir in dirs)
            {
                (sender as BackgroundWorker).ReportProgress(i, dir);
                if (!Directory.Exists("F:\\Backup\\" + dir)) Directory.CreateDirectory("F:\\Backup\\"+dir);
                var filePaths = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
                foreach (var p in filePaths)
                {
                    string fileName = Path.GetFileName(p);
                    // Preview files are checked only against preview_image_de, using the same
                    // substring match.
                    var usingVersions = from me in Globals.dbcontext.media_element_versions where (DbFunctions.Like(me.preview_image_de, $"%{fileName}%")) select me;
                    if (usingVersions.Count() == 0)
                    {
                            File.Copy(p, "F:\\Backup\\" + p);
                            File.Delete(p);
                    }
                    (sender as BackgroundWorker).ReportProgress(i, p + " (" + fileName + ") -" + usingVersions.Count().ToString());
                    Thread.Sleep(1);
                }
                Thread.Sleep(1);
            }

        }

        /// <summary>
        /// A click while a pass is still running is ignored, so only one worker uses the database
        /// context at a time.
        /// </summary>
        private void Button_PreviewMouseLeftButtonUpAsync(object sender, MouseButtonEventArgs e)
        {
            if (worker != null && worker.IsBusy) return;
            tbProgress.Text = "Начинаем работать..."+Environment.NewLine;
            worker = new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true, so this is set before
            // RunWorkerAsync.
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync(10000);


        }
    }
}
