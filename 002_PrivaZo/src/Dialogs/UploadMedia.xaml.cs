/*
 * Imports a teacher's exported zip archive. SQL statements stored as CDATA in the archive's
 * userdata.dat run against the shared database in one transaction, and the archive's media files
 * are unpacked into the teacher's cache folder. The upload button disables the controls, blocks
 * window closing through Window_Closing and starts uploadMedia on a background task, which reaches
 * the UI only through Dispatcher.Invoke. While the statements run, their placeholders are
 * rewritten: the teacher id, old folder ids mapped to newly inserted folders, presentation ids and
 * document GUIDs. When the import ends, EnableButtons removes the closing guard, closes the dialog
 * and reports the result from the error fields that uploadMedia sets.
 */
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.SQLite;
using ICSharpCode.SharpZipLib.Core;
using System.Text.RegularExpressions;


namespace PrivaZo.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для UploadMedia.xaml
    /// </summary>
    public partial class UploadMedia : Window
    {
        private string mediaFilePath;
        private string pTeacherID = "";
        /// <summary>
        /// Shared application database. The import's transaction is opened on its connection, and
        /// every statement runs through its Execute.
        /// </summary>
        MyDatabase db = Globals.db;

        /// <summary>
        /// Set by uploadMedia's catch on the background thread and read in EnableButtons to pick
        /// the message shown after closing.
        /// </summary>
        private bool hasUploadError = false;
        private string uploadErrorMessage = "";

        public UploadMedia(string filePath, string teacherID)
        {
            InitializeComponent();
            mediaFilePath = filePath;
            pTeacherID = teacherID;
        }

        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has applied the label text and
        /// progress value.
        /// </summary>
        private void UpdateUI(string message, double pbValue)
        {
            // Используем Dispatcher для обновления UI из фонового потока
            this.Dispatcher.Invoke(() =>
            {
                lProgressDescription.Content = message;
                pbProgress.Value = pbValue;
            });
        }

        private void EnableButtons()
        {
            // Используем Dispatcher для обновления UI из фонового потока
            this.Dispatcher.Invoke(() =>
            {
                bUploadMedia.IsEnabled = true;
                bCancel.IsEnabled = true;
                cbMainMediaUpload.IsEnabled = true;
                cbPresentationsUpload.IsEnabled = true;
                // The closing guard is removed first, otherwise Window_Closing would cancel the
                // Close calls below. The dialog closes in both branches before the result is
                // shown.
                this.Closing -= Window_Closing;
                if (!hasUploadError) {
                    this.DialogResult = false;
                    this.Close();
                    Alert exitAlert = new Alert();
                    exitAlert.aTitle = "Import abgeschlossen";
                    exitAlert.aText = "Import von Eigenen Unterrichten und Medien erfolgreich abgeschlossen.";
                    exitAlert.ShowDialog();
                } else {
                    this.DialogResult = false;
                    this.Close();
                    MessageBox.Show("Der Import ist fehlgeschlagen: " + uploadErrorMessage);
                }
                
            });
        }

        /// <summary>
        /// Attached only while an import runs, from the upload click until EnableButtons detaches
        /// it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Запрещаем закрытие окна, пока идёт импорт
            e.Cancel = true;
        }


        /// <summary>
        /// Copies every file entry under folderName/ into extractPath with that prefix stripped and
        /// creates subfolders as needed. With folderName "media", entry media/a/b.png becomes
        /// extractPath\a\b.png. Directory entries and files outside the folder are skipped.
        /// </summary>
        private void ExtractFolderFromZip(string folderName, string extractPath)
        {
            using (FileStream fs = new FileStream(mediaFilePath, FileMode.Open, FileAccess.Read))
            using (ZipFile zipFile = new ZipFile(fs))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    // Проверяем, что это файл и он находится в нужной папке
                    if (entry.IsFile && entry.Name.StartsWith(folderName + "/"))
                    {
                        string entryPath = Path.Combine(extractPath, entry.Name.Substring(folderName.Length + 1));
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));

                        using (FileStream entryStream = new FileStream(entryPath, FileMode.Create, FileAccess.Write))
                        {
                            Stream zipStream = zipFile.GetInputStream(entry);
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, entryStream, new byte[4096]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the entry's text decoded as UTF-8, or null when the archive has no entry with
        /// that name. In uploadMedia, a null for userdata.dat makes the following Replace throw,
        /// which ends in a rolled-back, failed import.
        /// </summary>
        public string ReadFileContentFromZip(string fileName)
        {
            using (ZipFile zipFile = new ZipFile(mediaFilePath))
            {
                ZipEntry entry = zipFile.GetEntry(fileName);
                if (entry != null)
                {
                    using (Stream stream = zipFile.GetInputStream(entry))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
                else
                {
                    Console.WriteLine($"Файл {fileName} не найден в архиве.");
                    return null;
                }
            }
        }


        /// <summary>
        /// last_insert_rowid is tracked per connection and changes with every insert. Call this
        /// right after the INSERT whose id is wanted, on db's connection.
        /// </summary>
        private string getLastInsertID()
        {
            string QS = "SELECT last_insert_rowid() as lird";
            List<Dictionary<string, string>> qr = db.Execute(QS);
            return qr[0]["lird"];
        }

        /// <summary>
        /// Only quoted references such as 'folder7' match, and ids with no entry in the map stay as
        /// they are. Example with map 5→12 and 12→30: 'folder5' becomes 'folder12' and 'folder12'
        /// becomes 'folder30', each judged from its original text.
        /// </summary>
        private string changeFolderName(Dictionary<string, string> keyValuePairs, string qs)
        {
            // Each 'folderN' is replaced once, so a new id is not taken for an old one again.
            return Regex.Replace(qs, @"'folder(\d+)'", m => keyValuePairs.TryGetValue(m.Groups[1].Value, out string v) ? "'folder" + v + "'" : m.Value);
        }
                

        private void uploadMedia()
        {            
            Dictionary<string, string> foldersDictionary = new Dictionary<string, string>();
            string QS;
            XmlNode dataNode;
            bool isPresentationUploadChecked = false;
            bool isMainmediaUploadChecked = false;

            // Checkbox state belongs to the UI thread, so it is read through Invoke, which also
            // hands the value back to this background thread.
            isPresentationUploadChecked = Application.Current.Dispatcher.Invoke(() =>
            {
                pbProgress.IsIndeterminate = true;
                return cbPresentationsUpload.IsChecked ?? false;
            });

            isMainmediaUploadChecked = Application.Current.Dispatcher.Invoke(() =>
            {
                pbProgress.IsIndeterminate = true;
                return cbMainMediaUpload.IsChecked ?? false;
            });

            // Maps each archive placeholder such as @GUID3@ to one new GUID. The presentation step
            // fills it and the main media step reads it, so both steps refer to the same document.
            Dictionary<string, string> guidsDictionary = new Dictionary<string, string>();


            // Statements sent through db run on this same connection, so every change below
            // belongs to this transaction and is rolled back together on any failure.
            SQLiteTransaction transaction = db.conn.BeginTransaction();
            try {
                string presID = "";
                try {
                    string userData = ReadFileContentFromZip("userdata.dat");
                    userData = userData.Replace("@teacher_id@", pTeacherID);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(userData);
                    XmlNode root = xmlDoc.DocumentElement;
                    // The root element must carry a name attribute. Without one, this line throws
                    // and the import fails.
                    string openedTeacherName = root.Attributes["name"].Value;

                    XmlNode foldersNode = root.SelectSingleNode("folders");
                    if (foldersNode != null)
                    {
                        XmlNodeList qsNodeList = foldersNode.SelectNodes("qs");
                        // Only qs nodes whose first child is a CDATA section are run; all others
                        // are skipped silently.
                        foreach (XmlNode qsNode in qsNodeList)
                        {
                            dataNode = qsNode.FirstChild;
                            if (dataNode != null && dataNode.NodeType == XmlNodeType.CDATA)
                            {
                                QS = dataNode.Value;
                                db.Execute(QS);
                            }
                        }

                        // создаём свою новую папку в teacher_folders
                        string openedFolderName = openedTeacherName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                        // The new top folder goes under parent 1 and is named from the teacher
                        // name plus a timestamp. Single quotes are doubled, so A'B is written as
                        // 'A''B'.
                        QS = "INSERT INTO teacher_folders (teacher_id, parent_id, folder_name) VALUES (" + pTeacherID + ", 1, '" + openedFolderName.Replace("'", "''") + "')";
                        db.Execute(QS);
                        string myFolderID = getLastInsertID();

                        // получаем импортированные папки из teacher_folders_temp по возрастанию id
                        QS = "SELECT * FROM teacher_folders_temp ORDER BY id, parent_id";
                        // Old ids 1, 2 and 3 all map to the new top folder, so archive folders
                        // that hung from any of them end up inside it. Temporary rows must not
                        // reuse these ids, because Add throws on a duplicate key and fails the
                        // import.
                        foldersDictionary.Add("1", myFolderID);
                        foldersDictionary.Add("2", myFolderID);
                        foldersDictionary.Add("3", myFolderID);
                        List<Dictionary<string, string>> qr = db.Execute(QS);

                        // Rows arrive in id order, so a parent with a lower id is mapped before
                        // its children. Example: with new top folder 40, a row with id 7 and
                        // parent 2 is inserted under 40 and gets id 41, so 7→41, and a later row
                        // with parent 7 goes under 41. A parent with no mapping falls back to 1.
                        for (int i = 0; i < qr.Count; i++)
                        {
                            Dictionary<string, string> fd = qr[i];
                            openedFolderName = fd["folder_name"];
                            string new_parent_id = "1";
                            try
                            {
                                new_parent_id = foldersDictionary[fd["parent_id"]];
                            }
                            catch
                            {
                            }
                            QS = "INSERT INTO teacher_folders (teacher_id, parent_id, folder_name) VALUES (" + pTeacherID + ", " + new_parent_id + ", '" + openedFolderName.Replace("'", "''") + "')";
                            db.Execute(QS);

                            // Must directly follow the INSERT, so the stored id is the one just
                            // created.
                            foldersDictionary.Add(fd["id"], getLastInsertID());
                        }
                        // The temporary table is emptied inside the transaction, so a later
                        // failure restores its rows as well.
                        db.Execute("DELETE FROM teacher_folders_temp");
                        
                    }

                    XmlNodeList presentationsNode = root.SelectNodes("presentations");
                    XmlNode mainmediaNode = root.SelectSingleNode("mainmedia");

                    // Presentations are imported only when their checkbox is set. Each
                    // presentation needs a qs child and a presentation_media child, otherwise a
                    // null reference ends the import.
                    if (presentationsNode.Count > 0 & isPresentationUploadChecked)
                    {
                        foreach (XmlNode presentationElement in presentationsNode)
                        {
                            XmlNode presentationNode = presentationElement.SelectSingleNode("qs");
                            dataNode = presentationNode.FirstChild;
                            if (dataNode != null && dataNode.NodeType == XmlNodeType.CDATA) {
                                QS = dataNode.Value;
                                db.Execute(QS);
                            }
                            // Taken right after the presentation insert and substituted for
                            // @presentation_id@ in that presentation's media statements.
                            presID = getLastInsertID();


                            XmlNode presentationMediaNode = presentationElement.SelectSingleNode("presentation_media");
                            XmlNodeList qsNodeList = presentationMediaNode.SelectNodes("qs");
                            foreach (XmlNode qsNode in qsNodeList)
                            {
                                dataNode = qsNode.FirstChild;
                                if (dataNode != null && dataNode.NodeType == XmlNodeType.CDATA) {
                                    QS = dataNode.Value;
                                    QS = QS.Replace("@presentation_id@", presID);

                                    // Находим первый @GUID\d+@. Если он ещё не сохранялся в словаре, создаём ему новый GUID, заносим в guidsDictionary и заменяем
                                    Regex poRegex = new Regex(@"@GUID\d+@");
                                    Match poMatch = poRegex.Match(QS);
                                    // Only the first placeholder in a statement is handled, but
                                    // every occurrence of it is replaced, and a placeholder seen
                                    // before reuses its stored GUID. Any placeholder also switches
                                    // the main media import on, even when that checkbox is
                                    // cleared.
                                    if (poMatch.Success)
                                    {
                                        Guid poGuid = Guid.NewGuid();
                                        string poDictGuid = poGuid.ToString();

                                        string poDocumentGuid = poMatch.Value;
                                        if (!guidsDictionary.ContainsKey(poDocumentGuid)) guidsDictionary.Add(poDocumentGuid, poDictGuid);
                                        QS = QS.Replace(poDocumentGuid, guidsDictionary[poDocumentGuid]);
                                        isMainmediaUploadChecked = true;
                                    }

                                    db.Execute(QS);
                                }                                    
                            }

                        }
                    }

                    if (mainmediaNode != null & isMainmediaUploadChecked)
                    {
                        XmlNodeList mediaElementNodes = mainmediaNode.SelectNodes("one_element");
                        foreach (XmlNode mediaElementNode in mediaElementNodes)
                        {
                            // One new GUID per media element is shared by all of that element's
                            // statements, so the rows written for it carry the same GUID.
                            Guid myGuid = Guid.NewGuid();
                            string myNewGuid = myGuid.ToString();

                            XmlNodeList qsNodeList = mediaElementNode.SelectNodes("qs");
                            foreach (XmlNode qsNode in qsNodeList)
                            {
                                dataNode = qsNode.FirstChild;
                                if (dataNode != null && dataNode.NodeType == XmlNodeType.CDATA)
                                {
                                    QS = dataNode.Value;
                                    QS = changeFolderName(foldersDictionary, QS);
                                    // Меняем @GUID@ на сгенерированный GUID
                                    QS = QS.Replace("'@GUID@'", "'" + myNewGuid + "'");

                                    Regex goRegex = new Regex(@"@GUID\d+@");
                                    Match goMatch = goRegex.Match(QS);
                                    // A numbered placeholder takes the GUID a presentation already
                                    // gave it, and otherwise this element's GUID. Example:
                                    // @GUID3@, mapped to g1 earlier, becomes g1 here and matches
                                    // the presentation's media row.
                                    if (goMatch.Success)
                                    {
                                        string goDocumentGuid = goMatch.Value;
                                        QS = QS.Replace(goDocumentGuid, guidsDictionary.ContainsKey(goDocumentGuid) ? guidsDictionary[goDocumentGuid] : myNewGuid);
                                    }
                                    db.Execute(QS);
                                }                                    
                            }                        
                        }

                    }

                    // Directory.Exists and CreateDirectory accept both kinds of separator on
                    // Windows, so the two spellings name the same folder.
                    if (!Directory.Exists(Globals.cachePath + "teachers\\" + pTeacherID)) Directory.CreateDirectory(Globals.cachePath + "teachers/" + pTeacherID);
                    // Получаем общее количество файлов в архиве
                    int fileCount;
                    // The bar's range comes from the archive's entry count, read by opening the
                    // archive separately before extraction.
                    using (ZipFile countZip = new ZipFile(mediaFilePath)) fileCount = (int)countZip.Count;
                    int processedFiles = 0;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        pbProgress.IsIndeterminate = false;
                        pbProgress.Minimum = 0;
                        pbProgress.Maximum = fileCount-1; // Устанавливаем максимум для ProgressBar
                        pbProgress.Value = 0; // Устанавливаем текущее значение
                    });


                    // Настраиваем события для отслеживания прогресса распаковки
                    var events = new FastZipEvents();
                    // Runs on the extraction thread, so the bar is updated through Invoke. Each
                    // finished file moves it up by one.
                    events.Progress = (sender, e) =>
                    {
                        // Progress fires at the start and at the end of each file: only the end counts.
                        if (e.PercentComplete != 100) return;
                        processedFiles++;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            pbProgress.Value++; // Обновляем ProgressBar
                        });
                    };

                    FastZip fastZip = new FastZip(events);
                    // Entries keep their archive paths under the teacher folder, with "media" as
                    // the directory filter and existing files overwritten. The files then sit
                    // under the teacher folder's media subfolder, and MoveMediaContents lifts them
                    // one level up.
                    fastZip.ExtractZip(
                        mediaFilePath,
                        Globals.cachePath + "teachers\\" + pTeacherID,
                        FastZip.Overwrite.Always,
                        null,
                        null,
                        "media",
                        false,
                        false
                    );

                    MoveMediaContents(Globals.cachePath + "teachers\\" + pTeacherID + "\\media");

                    // Commit comes after extraction and moving, so a failure in either step also
                    // undoes all database changes.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Откат транзакции в случае ошибки
                    transaction.Rollback();
                    // Any failure from parsing, SQL or file work ends here. The message is kept
                    // for EnableButtons instead of being thrown out of the task.
                    hasUploadError = true;
                    uploadErrorMessage = ex.Message;
                }
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }

            // Runs after both success and failure, and closes the dialog.
            EnableButtons();
        }

        /// <summary>
        /// Moves every file under mediaDir to the same relative place in the parent folder, then
        /// deletes mediaDir with whatever is left in it. Example: teachers\7\media\img\a.png goes
        /// to teachers\7\img\a.png. A file whose target already exists is not moved and is deleted
        /// with the folder, so the existing copy is kept. Replace removes every \media in the path,
        /// not only the last one.
        /// </summary>
        public static void MoveMediaContents(string mediaDir)
        {
            string targetDir = mediaDir.Replace("\\media", "");
            if (!Directory.Exists(mediaDir))
            {
                Console.WriteLine("The media directory does not exist.");
                return;
            }
            var files = Directory.GetFiles(mediaDir, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var relativePath = file.Substring(mediaDir.Length + 1);
                var targetFilePath = Path.Combine(targetDir, relativePath);
                var targetFileDir = Path.GetDirectoryName(targetFilePath);
                if (!Directory.Exists(targetFileDir))
                {
                    Directory.CreateDirectory(targetFileDir);
                }
                if (!File.Exists(targetFilePath))
                    File.Move(file, targetFilePath);
            }
            Directory.Delete(mediaDir, true);
        }



        /// <summary>
        /// At least one import type must be checked. Controls are disabled and closing is blocked
        /// before the background task starts, and EnableButtons undoes both when uploadMedia
        /// finishes.
        /// </summary>
        private void BUploadMedia_Click(object sender, RoutedEventArgs e)
        {
            if (cbMainMediaUpload.IsChecked.Value == false && cbPresentationsUpload.IsChecked.Value == false)
            {
                MessageBox.Show("Sie haben keinen der Medienexporttypen ausgewählt. Wählen Sie einen der Typen aus und versuchen Sie es erneut.");
                return;
            }

            bUploadMedia.IsEnabled = false;
            bCancel.IsEnabled = false;
            cbMainMediaUpload.IsEnabled = false;
            cbPresentationsUpload.IsEnabled = false;
            this.Closing += Window_Closing;
            // Выполняем обработку в фоновом потоке
            Task.Factory.StartNew(() => uploadMedia());
        }

        /// <summary>
        /// Reachable only while no import runs, because the upload click disables this button.
        /// </summary>
        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
