/*
 * Exports a teacher's presentations, their own media elements, or both, from the local database
 * into a zip package that the user saves through a file dialog. The window lists the teacher's
 * presentations with checkboxes. The download button locks the controls, blocks closing and starts
 * generateDownloadPack on a background task. That method rebuilds a Temp folder under the cache
 * path and writes INSERT statements as CDATA into userdata.dat, using placeholders such as
 * @teacher_id@, @presentation_id@ and @GUIDn@. It copies media and preview files beside that file,
 * zips the folder and moves the zip to the chosen path. Control access from the task goes through
 * the dispatcher, and EnableButtons detaches the closing guard before it closes the window.
 */
using Microsoft.Win32;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace PrivaZo.Dialogs
{
    /// <summary>
    /// Interaktionslogik für DownloadMedia.xaml
    /// </summary>
    public partial class DownloadMedia : Window
    {
        /// <summary>
        /// Inlined without quotes into every teacher_id filter and into the zip and default file
        /// names, so it is used as numeric text.
        /// </summary>
        private string pTeacherID = "";
        private string pTeacherName = "";
        /// <summary>
        /// Set by the save dialog on the UI thread and read by the background task once the
        /// dispatcher call returns. Both are reset to "" after the move.
        /// </summary>
        private string targetFilePath = "";
        private string sourceFilePath = "";

        public DownloadMedia()
        {
            InitializeComponent();
            fillDataGrid();
        }

        public DownloadMedia(string teacherID, string teacherName)
        {
            InitializeComponent();
            pTeacherID = teacherID;
            // The name goes into an XML attribute; SetAttribute escapes XML special characters itself.
            pTeacherName = teacherName;
            // Starts as a determinate 0 to 100 bar. generateDownloadPack switches it to
            // indeterminate while it builds the data, then to one step per zipped file.
            pbProgress.IsIndeterminate = false;
            pbProgress.Minimum = 0;
            pbProgress.Maximum = 100;

            fillDataGrid();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Empties path but keeps path itself. Subfolders are emptied first because
        /// Directory.Delete without the recursive flag needs an empty directory. The path must
        /// exist, since Directory.GetDirectories throws otherwise.
        /// </summary>
        static void DeleteDirectoryContents(string path)
        {
            foreach (string directory in Directory.GetDirectories(path))
            {
                DeleteDirectoryContents(directory);
                Directory.Delete(directory);
            }

            foreach (string file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// True when the file opens for reading with FileShare.None, meaning no other handle shares
        /// it. False only on IOException; other exceptions propagate.
        /// </summary>
        private bool IsFileReady(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal. For example, it's
        /// becomes it''s. A null value gives null, which concatenates as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The column's value as an SQL literal. MyDatabase reads NULL as "", so an empty value of a
        /// number column goes out as NULL again: EF can't read '' as a number.
        /// </summary>
        private static string SqlValue(KeyValuePair<string, string> column, List<string> numberColumns)
        {
            // Example: an empty value in an INTEGER column such as sort gives NULL. An empty text
            // value gives '', and "3" gives '3'.
            return column.Value == "" && numberColumns.Contains(column.Key) ? "NULL" : "'" + SqlText(column.Value) + "'";
        }


        private void fillDataGrid()
        {
            // Every presentation of the teacher is listed, and each starts checked. int.Parse
            // throws on a non-numeric id.
            string sql = "SELECT * FROM presentations WHERE teacher_id=" + pTeacherID;

            MyDatabase db = Globals.db;

            List<Dictionary<string, string>> presentations = db.Execute(sql);
            List<presentationExportList> exportList = new List<presentationExportList>();

            for (int i = 0; i < presentations.Count; i++)
            {
                Dictionary<string, string> presentation = presentations[i];

                exportList.Add(new presentationExportList { id = int.Parse(presentation["id"]), ischecked = true, name = presentation["name"] });
            }

            dgPresentationList.ItemsSource = exportList;
        }

        /// <summary>
        /// Runs on a worker thread. elemCount adds presentation rows and media element rows, not
        /// links, and decides whether a package is written at all.
        /// </summary>
        private void generateDownloadPack(List<presentationExportList> exportList)
        {
            int countFiles;
            int processedFiles;

            int elemCount = 0;
            MyDatabase db = Globals.db;

            // Clears leftovers from an earlier run so they are not zipped again.
            DeleteDirectoryContents(Globals.cachePath + "Temp");
            if (Directory.Exists(Globals.cachePath + "Export")) DeleteDirectoryContents(Globals.cachePath + "Export");

            Directory.CreateDirectory(Globals.cachePath + "Temp\\media");
            Directory.CreateDirectory(Globals.cachePath + "Temp\\media\\previews");

            string xmlPath = Globals.cachePath + "Temp\\userdata.dat";

            // The checkboxes are read on the UI thread, and the bar is switched to indeterminate
            // in the same call.
            bool exportPresentations = Application.Current.Dispatcher.Invoke(() => { pbProgress.IsIndeterminate = true; return cbPresentationsDownload.IsChecked == true; });
            bool exportAllMediaElements = Application.Current.Dispatcher.Invoke(() => { pbProgress.IsIndeterminate = true; return cbMainMediaDownload.IsChecked == true; });

            XmlDocument doc = new XmlDocument();
            XmlElement xmlData = doc.CreateElement("Data");
            xmlData.SetAttribute("name", pTeacherName);

            bool exportMediaElements = false;
            // Starts with '0' so the IN list is never empty, and every later id can be appended
            // after ", ".
            string mediaIds = "'0'";

            // Maps a source media element id to a placeholder numbered in order of first use. For
            // example, the first own element becomes @GUID1@ and the next distinct one @GUID2@,
            // while a repeated id reuses its entry.
            Dictionary<string, string> newGUIDs = new Dictionary<string, string>();

            if (exportPresentations)
            {
                // Only rows still checked in the grid are used. With none checked the list is IN
                // (), which returns no rows.
                List<int> presentationPks = (from x in exportList where x.ischecked select x.id).ToList();

                // The teacher_id filter keeps the result to this teacher's presentations whatever
                // ids the list holds.
                string sql = "SELECT * FROM presentations WHERE id IN (" + String.Join(",", presentationPks) + ") AND teacher_id=" + pTeacherID;
                List<Dictionary<string, string>> presentations = db.Execute(sql);

                elemCount += presentations.Count;

                for (int j = 0; j < presentations.Count; j++)
                {
                    // Each presentation becomes its own element: one qs for its row, plus a
                    // presentation_media child with one qs per kept link.
                    XmlElement xmlpresentations = doc.CreateElement("presentations");
                    xmlData.AppendChild(xmlpresentations);

                    Dictionary<string, string> presentation = presentations[j];

                    XmlElement qs1 = doc.CreateElement("qs");
                    // is_temporary is inlined unquoted, and the teacher id is left as a
                    // placeholder for the target side.
                    string insertPresentation = "INSERT INTO presentations (teacher_id, name, module_id, is_temporary, created_at, updated_at) VALUES (" +
                        "@teacher_id@, '" +
                        SqlText(presentation["name"]) + "', " +
                        "'" + SqlText(presentation["module_id"]) + "', " +
                        presentation["is_temporary"] + ", " +
                        "'" + SqlText(presentation["created_at"]) + "', " +
                        "'" + SqlText(presentation["updated_at"]) + "')";

                    qs1.AppendChild(doc.CreateCDataSection(insertPresentation));

                    xmlpresentations.AppendChild(qs1);

                    //Medienelemente exportieren
                    sql = "SELECT * FROM presentation_media WHERE presentation_id = " + presentation["id"];
                    List<Dictionary<string, string>> presentation_Medias = db.Execute(sql);
                    XmlElement xmlpresentation_Medias = doc.CreateElement("presentation_media");
                    xmlpresentations.AppendChild(xmlpresentation_Medias);

                    for (int k = 0; k < presentation_Medias.Count; k++)
                    {
                        Dictionary<string, string> presentation_Media = presentation_Medias[k];

                        XmlElement qs2 = doc.CreateElement("qs");

                        sql = "SELECT * FROM media_elements WHERE id='" + SqlText(presentation_Media["media_element_id"]) + "'";
                        List<Dictionary<string, string>> mediaElement = db.Execute(sql);

                        // A link to a missing media element is deleted from the local database,
                        // not only left out of the export.
                        if (mediaElement.Count == 0)
                        {
                            //Medienelement entfernt diesen Verweis, da dieses nicht exportiert wird
                            sql = "DELETE FROM presentation_media WHERE media_element_id='" + SqlText(presentation_Media["media_element_id"]) + "'";
                            db.Execute(sql);
                        }
                        else
                        {
                            string mediaTeacherID = mediaElement[0]["teacher_id"];

                            // A non-empty teacher_id marks the teacher's own element, which gets a
                            // placeholder and is exported with the media. An empty one keeps its
                            // original id in the link and is not added to mediaIds.
                            if (mediaTeacherID != "")
                            {
                                //Eigenes Medienelement, bei unveränderbaren Elementen muss dies nicht gefiltert werden, da auf diese ein Verweis im SC-System besteht
                                if (!newGUIDs.ContainsKey(presentation_Media["media_element_id"]))
                                {
                                    // Computed before Add, so the first entry gets 1.
                                    string idx = (newGUIDs.Count + 1).ToString();

                                    mediaIds += ", '" + SqlText(presentation_Media["media_element_id"]) + "'";
                                    newGUIDs.Add(presentation_Media["media_element_id"], "@GUID" + idx + "@");

                                    insertPresentation = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" +
                                        "@presentation_id@, '" +
                                        newGUIDs[presentation_Media["media_element_id"]] + "', " +
                                        presentation_Media["sort"] + ")";
                                }
                                else
                                {
                                    //Media Element ID wurde bereits für ein anderes Element in diesem Export einmal vergeben
                                    insertPresentation = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" +
                                       "@presentation_id@, '" +
                                       newGUIDs[presentation_Media["media_element_id"]] + "', " +
                                       presentation_Media["sort"] + ")";
                                }
                            }
                            else
                            {
                                insertPresentation = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" +
                                    "@presentation_id@, '" +
                                    SqlText(presentation_Media["media_element_id"]) + "', " +
                                    presentation_Media["sort"] + ")";
                            }

                            qs2.AppendChild(doc.CreateCDataSection(insertPresentation));

                            xmlpresentation_Medias.AppendChild(qs2);
                        }
                    }
                }
            }

            // The media section is written when all media was requested, or when the exported
            // presentations point to own elements.
            if (exportAllMediaElements || newGUIDs.Count > 0)
            {
                //Medienliste exportieren
                exportMediaElements = true;
                XmlElement xmlmainmedia = doc.CreateElement("mainmedia");
                xmlData.AppendChild(xmlmainmedia);

                string sql = "SELECT * FROM media_elements WHERE teacher_id=" + pTeacherID;
                // Without the all-media option, only the collected ids are selected. The leading
                // '0' only fills the list.
                if (!exportAllMediaElements)
                    sql = sql + " AND id IN (" + mediaIds + ")";

                string insertMainMedia = "";

                List<Dictionary<string, string>> mainMedia = db.Execute(sql);
                List<string> numberColumns = db.Execute("PRAGMA table_info(media_elements)").Concat(db.Execute("PRAGMA table_info(media_element_versions)"))
                    .Where(c => c["type"] == "INTEGER").Select(c => c["name"]).ToList();

                elemCount += mainMedia.Count;

                for (int k = 0; k < mainMedia.Count; k++)
                {
                    Dictionary<string, string> mainElem = mainMedia[k];

                    XmlElement xmlone_element = doc.CreateElement("one_element");
                    XmlElement qs1 = doc.CreateElement("qs");

                    // Elements not linked from an exported presentation, which occurs only with
                    // the all-media option, all share the generic @GUID@ placeholder.
                    string GUID = "@GUID@";
                    if (newGUIDs.ContainsKey(mainElem["id"]))
                        GUID = newGUIDs[mainElem["id"]];

                    insertMainMedia = "INSERT INTO media_elements";
                    string collumns = "(";
                    string values = "(";

                    string trennzeichen = "";

                    // The column list follows the dictionary's order, so every column of the
                    // source row is copied. Every value is quoted, numbers included, but for the
                    // empty value of a number column, which goes out as NULL.
                    foreach (KeyValuePair<string, string> kvp in mainElem)
                    {
                        collumns += trennzeichen + kvp.Key;

                        if (kvp.Key == "id")
                        {
                            //Neue GUID zuordnen, da in anderen Installation keine Datenkonflikte entstehen
                            values += trennzeichen + "'" + GUID + "'";
                        }
                        else
                            values += trennzeichen + (kvp.Key == "teacher_id" ? "'@teacher_id@'" : SqlValue(kvp, numberColumns));

                        trennzeichen = ",";
                    }

                    collumns += ")";
                    values += ")";

                    insertMainMedia += " " + collumns + " VALUES " + values;
                    qs1.AppendChild(doc.CreateCDataSection(insertMainMedia));

                    xmlone_element.AppendChild(qs1);

                    //Medienelement Versions
                    try
                    {
                        // Version rows are matched on the source id, before it is replaced by the
                        // placeholder.
                        sql = "SELECT * FROM media_element_versions WHERE media_element_id='" + SqlText(mainElem["id"]) + "'";
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // Only the first version row is exported. A media element with no version row
                    // is exported with its element row alone.
                    List<Dictionary<string, string>> elemVers = db.Execute(sql);
                    if (elemVers.Count == 0)
                    {
                        xmlmainmedia.AppendChild(xmlone_element);
                        continue;
                    }

                    try
                    {
                        // Only file names are kept, so files land flat in media and
                        // media\previews. If two sources share a name, the first copy is kept. A
                        // failed copy is shown in a message box and the export goes on.
                        string previewImage = Path.GetFileName(elemVers[0]["preview_image_de"]);
                        string bildFile = Path.GetFileName(elemVers[0]["file_path_de"]);

                        if (!File.Exists(Globals.cachePath + "Temp\\media\\" + bildFile))
                            File.Copy(elemVers[0]["file_path_de"], Globals.cachePath + "Temp\\media\\" + bildFile);

                        if (!File.Exists(Globals.cachePath + "Temp\\media\\previews\\" + previewImage))
                            File.Copy(elemVers[0]["preview_image_de"], Globals.cachePath + "Temp\\media\\previews\\" + previewImage);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    XmlElement qs2 = doc.CreateElement("qs");

                    insertMainMedia = "INSERT INTO media_element_versions";
                    collumns = "(";
                    values = "(";

                    string trennzeichen2 = "";

                    // id is left out so the target assigns its own. media_element_id gets the same
                    // placeholder as the element row, which keeps the pair linked.
                    foreach (KeyValuePair<string, string> kvp in elemVers[0])
                    {
                        if (kvp.Key == "id")
                            continue;

                        collumns += trennzeichen2 + kvp.Key;

                        if (kvp.Key == "media_element_id")
                        {
                            values += trennzeichen2 + "'" + GUID + "'";
                        }
                        else
                        if (kvp.Key == "preview_image_de" || kvp.Key == "file_path_de")
                        {
                            // Example: C:\x\teachers\12\a.png becomes
                            // C:\x\teachers\@teacher_id@\a.png. Every match is replaced, and the
                            // backslash in the replacement is literal.
                            string pattern2 = @"teachers\\(\d+)";
                            string replacement2 = @"teachers\@teacher_id@";

                            String result2 = Regex.Replace(kvp.Value, pattern2, replacement2);

                            values += trennzeichen2 + "'" + SqlText(result2) + "'";
                        }
                        else
                            values += trennzeichen2 + SqlValue(kvp, numberColumns);

                        trennzeichen2 = ",";
                    }

                    collumns += ")";
                    values += ")";

                    insertMainMedia += " " + collumns + " VALUES " + values;
                    qs2.AppendChild(doc.CreateCDataSection(insertMainMedia));

                    xmlone_element.AppendChild(qs2);

                    xmlmainmedia.AppendChild(xmlone_element);
                }
            }

            // The folder section is written only when the media section was. A temporary table is
            // created first, then one insert per folder follows, keeping the original ids and
            // parent links.
            if (exportMediaElements)
            {
                //Platzhalter für die neu angelegten Verzeichnisse auf dem Zielsystem einfügen
                XmlElement xmlfolders = doc.CreateElement("folders");
                xmlData.AppendChild(xmlfolders);

                string sql2 = "CREATE TEMP TABLE teacher_folders_temp (id INTEGER PRIMARY KEY, teacher_id INTEGER, parent_id INTEGER, folder_name VARCHAR(150) );";
                XmlElement qs21 = doc.CreateElement("qs");
                qs21.AppendChild(doc.CreateCDataSection(sql2));
                xmlfolders.AppendChild(qs21);

                sql2 = "SELECT * FROM teacher_folders WHERE teacher_id=" + pTeacherID;
                List<Dictionary<string, string>> folderRows = db.Execute(sql2);

                for (int k = 0; k < folderRows.Count; k++)
                {
                    Dictionary<string, string> row = folderRows[k];

                    XmlElement qsFolder = doc.CreateElement("qs");

                    // parent_id is inlined without quotes. An empty value goes out as NULL.
                    string insertFolder = "INSERT INTO teacher_folders_temp (id, teacher_id, parent_id, folder_name) VALUES (" +
                        row["id"] + ", " +
                        "@teacher_id@, " +
                        (row["parent_id"] == "" ? "NULL" : row["parent_id"]) + ", " +
                        "'" + SqlText(row["folder_name"]) + "');";

                    qsFolder.AppendChild(doc.CreateCDataSection(insertFolder));

                    xmlfolders.AppendChild(qsFolder);
                }
            }

            // Nothing is saved. EnableButtons(false) closes the window without the success alert.
            if (elemCount == 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Alert exitAlert = new Alert();

                    exitAlert.aTitle = "Export abgeschlossen";
                    exitAlert.aText = "Dieser Benutzer verfügt über keine Präsentationen oder Medienelemente. Ein Export ist nicht möglich.";
                    exitAlert.ShowDialog();
                }));

                EnableButtons(false);
            }
            else
            {
                // The root is attached only here, so an empty export never writes userdata.dat.
                doc.AppendChild(xmlData);

                doc.Save(xmlPath);
                // Counts media and preview files plus one for userdata.dat. For example, 3 media
                // files and 3 previews give a maximum of 7.
                countFiles = Directory.GetFiles(Globals.cachePath + "Temp\\media", "*.*", SearchOption.AllDirectories).Length + 1;
                processedFiles = 0;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    pbProgress.IsIndeterminate = false;
                    pbProgress.Minimum = 0;
                    pbProgress.Maximum = countFiles;
                }));

                ICSharpCode.SharpZipLib.Zip.FastZipEvents events = new ICSharpCode.SharpZipLib.Zip.FastZipEvents();
                events.Progress = (object sender, ICSharpCode.SharpZipLib.Core.ProgressEventArgs e) =>
                {
                    // A file counts as done when its progress reaches 100 percent, and the bar
                    // steps once per file.
                    if (e.PercentComplete == 100)
                    {
                        processedFiles++;

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            pbProgress.Value++;
                        }));
                    }
                };

                ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip(events);

                if (!Directory.Exists(Globals.cachePath + "Export")) Directory.CreateDirectory(Globals.cachePath + "Export");
                // Zips all of Temp recursively with no filter into Export\teacher<id>.scmedia.
                fastZip.CreateZip(Globals.cachePath + "Export\\teacher" + pTeacherID + ".scmedia", Globals.cachePath + "Temp", true, null);

                // Invoke blocks the worker until the dialog closes, so the fields are set before
                // they are read below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SaveFileDialog sfd = new SaveFileDialog
                    {
                        Title = "Datei speichern unter",
                        Filter = "SCMedia-Dateien (*.scmedia)|*.scmedia",
                        FileName = "teacher" + pTeacherID,
                        AddExtension = true,
                        DefaultExt = "scmedia",
                        OverwritePrompt = true
                    };

                    try
                    {
                        if (sfd.ShowDialog() == true)
                        {
                            targetFilePath = sfd.FileName;
                            sourceFilePath = Path.Combine(Globals.cachePath, "Export", "teacher" + pTeacherID + ".scmedia");
                        }
                        else
                        {
                            targetFilePath = "";
                            sourceFilePath = "";
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }));

                // If the dialog was cancelled, the zip stays in Export until the next export
                // clears it. An existing target is deleted first, since File.Move does not
                // overwrite.
                if (targetFilePath != "")
                {
                    if (File.Exists(targetFilePath)) File.Delete(targetFilePath);
                    File.Move(sourceFilePath, targetFilePath);

                    sourceFilePath = "";
                    targetFilePath = "";
                }

                EnableButtons(true);
            }
        }

        private void UpdateUI(string message, double pbValue)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                lProgressDescription.Content = message;
                pbProgress.Value = pbValue;
            }));
        }

        /// <summary>
        /// Window_Closing is detached first because it cancels every close. With success false, no
        /// alert is shown.
        /// </summary>
        private void EnableButtons(bool success)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                bDownloadMedia.IsEnabled = true;
                bCancel.IsEnabled = true;
                cbMainMediaDownload.IsEnabled = true;
                cbPresentationsDownload.IsEnabled = true;
                dgPresentationList.IsEnabled = true;

                this.Closing -= Window_Closing;
                this.Close();

                if (success == true)
                {
                    Alert exitAlert = new Alert();

                    exitAlert.aTitle = "Export abgeschlossen";
                    exitAlert.aText = "Export von Eigenen Unterrichten und Medien erfolgreich abgeschlossen.";
                    exitAlert.ShowDialog();
                }
            }));
        }

        private void BDownloadMedia_Click(object sender, RoutedEventArgs e)
        {
            // At least one export type must be checked before anything is locked or started.
            if ((bool)!cbMainMediaDownload.IsChecked && (bool)!cbPresentationsDownload.IsChecked)
            {
                Alert exitAlert = new Alert();
                exitAlert.aTitle = "Fehlgeschlagener Export";
                exitAlert.aText = "Sie haben keinen der Medienexporttypen ausgewählt. Wählen Sie einen der Typen aus und versuchen Sie es erneut.";
                exitAlert.ShowDialog();

                return;
            }

            bDownloadMedia.IsEnabled = false;
            bCancel.IsEnabled = false;
            cbMainMediaDownload.IsEnabled = false;
            cbPresentationsDownload.IsEnabled = false;
            dgPresentationList.IsEnabled = false;

            // Blocks closing the window while the background task runs.
            this.Closing += Window_Closing;

            // These are the same objects the grid shows, so row clicks have already set ischecked
            // on them.
            List<presentationExportList> exportList = (List<presentationExportList>)dgPresentationList.ItemsSource;
            Task.Factory.StartNew(() => generateDownloadPack(exportList));
        }

        /// <summary>
        /// Attached only during an export. EnableButtons removes it before closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Globals.UpdateScale(this, dpiScaleTransform);
        }

        /// <summary>
        /// A click anywhere on a row toggles that presentation. Refresh redraws the grid with the
        /// new value, and Handled keeps the click from going further.
        /// </summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;

            if (row != null && row.DataContext is presentationExportList item)
            {
                item.ischecked = !item.ischecked;
                dgPresentationList.Items.Refresh();
                e.Handled = true;
            }
        }
    }
}
