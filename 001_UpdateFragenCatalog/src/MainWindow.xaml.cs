/*
 * Replaces the question catalog tables of one SQLite database with the contents of a second one.
 * Two file paths come from the command line, are shown in two labels, and Window_Loaded reads them
 * back. It then attaches the update file to the opened target as newdb and, in one transaction,
 * empties ten tables, refills each with SELECT * from its newdb counterpart and ends the process.
 * globalUpdate is a row-by-row way of doing the same: it pairs rows of both files and builds
 * INSERT and UPDATE text with realEscapeString and integerLiteral, reporting progress from 40 to
 * 100.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;

namespace UpdateFragenCatalog
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// dbPrivazo is the target database that gets changed; dbUpdate is the source, opened only
        /// inside globalUpdate.
        /// </summary>
        private Database dbPrivazo;
        private Database dbUpdate;
        private string pathPrivazo = "";
        private string pathUpdate = "";
        private string MainProgramPath = @"C:\Program Files (x86)\SCAN & TEACH 360° RED offline\PrivaZo\";
        private string FragenFolderPath;
        private string frageFolder = "fragenkatalog";

        /// <summary>
        /// Checks the current Windows identity against the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Removes a fixed list of question ids from questions and from the question-to-subtopic
        /// link table, then rewrites the date and version fields of updates_offline row 29.
        /// </summary>
        private void deleteBlocked()
        {
            string ids = "1547,1553,15531,1555,15551,1796,1043,1551,1602,1651,16511,1838,18381,1666,1059,1668,1608,1630,1847,1696,1592,15921,1646,1274,1284,1306,1831,18311,1832,18321,1833,18331,2027,2029,2031,3067,3075,3332,2127,3064,2151,2154,2161,3110,3446,2239,2458,2487,2535,2549,2551,2552,2630,2761,2768,3587";
            // The same id string feeds both DELETE statements, so no link row is left behind for a
            // removed question.
            string QSD = @"DELETE FROM questions WHERE id IN (" + ids + ")";
            dbPrivazo.Execute(QSD);
            QSD = @"DELETE FROM sylevex_subtopic_question WHERE question_id IN (" + ids + ")";
            dbPrivazo.Execute(QSD);
            dbPrivazo.Execute(@"UPDATE updates_offline SET update_date='01.04.2023', update_version='April 2023' WHERE updates_offline_id=29");
        }

        private void updateFragenModules(Dictionary<string, string> recUP, Dictionary<string, string> recST)
        {
            if (recUP["thema_nr"] != recST["id"])
            {
            }
            else
            {
            }
        }

        /// <summary>
        /// Builds a single UPDATE for the questions row whose id is fragen_nr, adding a SET clause
        /// only for fields that differ between the update record and the stored record.
        /// </summary>
        private void updateFragens(Dictionary<string, string> recUP, Dictionary<string, string> recST)
        {
            // This assignment changes nothing. It lets every later clause start with ", ": with
            // only the penalty changed the text becomes "UPDATE questions SET
            // sylevex_nr=sylevex_nr, penalty_points='3' WHERE id=...".
            string QSD = @"UPDATE questions SET sylevex_nr=sylevex_nr";
            if (recUP["klasse"] != recST["modules"])
                QSD += ", modules='" + realEscapeString(recUP["klasse"]) + "'";
            if (recUP["fehlerwert"] != recST["penalty_points"])
                QSD += ", penalty_points='" + realEscapeString(recUP["fehlerwert"]) + "'";
            // Stored media paths carry a "fragenkatalog/" prefix that the update file lacks, so it
            // is stripped before comparing: stored "fragenkatalog/b12.jpg" equals update
            // "b12.jpg".
            if (recUP["bildname"] != recST["image"].Replace("fragenkatalog/", ""))
                QSD += ", image='fragenkatalog/" + realEscapeString(recUP["bildname"]) + "'";
            // Videos also lose the ".mp4" suffix: stored "fragenkatalog/v7.mp4" matches update
            // "v7", and a changed value is written back with both parts added.
            if (recUP["video"] != recST["video"].Replace("fragenkatalog/", "").Replace(".mp4", ""))
                QSD += ", video='fragenkatalog/" + realEscapeString(recUP["video"]) + ".mp4'";
            if (recUP["anfangsbild"] != recST["video_start_pic"].Replace("fragenkatalog/", ""))
                QSD += ", video_start_pic='fragenkatalog/" + realEscapeString(recUP["anfangsbild"]) + "'";
            if (recUP["endbild"] != recST["video_end_pic"].Replace("fragenkatalog/", ""))
                QSD += ", video_end_pic='fragenkatalog/" + realEscapeString(recUP["endbild"]) + "'";
            if (recUP["frage_art"] != recST["question_type_id"])
                QSD += ", question_type_id='" + realEscapeString(recUP["frage_art"]) + "'";
            if (recUP["antwort1"] != recST["answer_1"])
                QSD += ", answer_1='" + realEscapeString(recUP["antwort1"]) + "'";
            if (recUP["antwort2"] != recST["answer_2"])
                QSD += ", answer_2='" + realEscapeString(recUP["antwort2"]) + "'";
            if (recUP["antwort3"] != recST["answer_3"])
                QSD += ", answer_3='" + realEscapeString(recUP["antwort3"]) + "'";
            if (recUP["antwort_wert"] != recST["number_answer_1"])
                QSD += ", number_answer_1='" + realEscapeString(recUP["antwort_wert"]) + "'";
            if (recUP["antwort_wert2"] != recST["number_answer_2"])
                QSD += ", number_answer_2='" + realEscapeString(recUP["antwort_wert2"]) + "'";
            if (recUP["amtl_nr"] != recST["amtl_nr"])
                QSD += ", amtl_nr='" + realEscapeString(recUP["amtl_nr"]) + "'";
            // The status is written as an unquoted integer; integerLiteral throws FormatException
            // for text that is not a whole number.
            if (recUP["bearbeitungs_status"] != recST["question_status_id"])
                QSD += ", question_status_id=" + integerLiteral(recUP["bearbeitungs_status"]);
            // Comments are compared with all line breaks, tabs and spaces removed, so a change
            // only in whitespace does not trigger an update.
            if (recUP["kommentar"].Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace(" ", "") != recST["comment"].Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace(" ", ""))
                QSD += ", comment='" + realEscapeString(recUP["kommentar"]) + "'";
            QSD += " WHERE id=" + integerLiteral(recUP["fragen_nr"]);
            dbPrivazo.Execute(QSD);
        }

        /// <summary>
        /// Inserts one new questions row from an update record, then links it to up to eight
        /// subtopics.
        /// </summary>
        private void insertToFragen(Dictionary<string, string> recUP)
        {
            string QSD = @"INSERT INTO questions (id, modules, penalty_points, question_type_id, answer_1, answer_2, answer_3, number_answer_1, number_answer_2, amtl_nr, comment, sylevex_nr, amtl_nr, ref_pkw, ref_a, learning_material_id";
            QSD += " ,question_status_id, created_at";
            // Each media column is listed only when its value is non-empty; the four checks after
            // VALUES repeat these in the same order, so values stay aligned with their columns.
            if (recUP["bildname"] != "")
                QSD += ", image";
            if (recUP["video"] != "")
                QSD += ", video";
            if (recUP["anfangsbild"] != "")
                QSD += ", video_start_pic";
            if (recUP["endbild"] != "")
                QSD += ", video_end_pic";
            QSD += ") VALUES ";
            QSD += "(" + integerLiteral(recUP["fragen_nr"]) + ", '" + realEscapeString(recUP["klasse"]) + "', '" + realEscapeString(recUP["fehlerwert"]) + "'";
            QSD += ", '" + realEscapeString(recUP["frage_art"]) + "', '" + realEscapeString(recUP["antwort1"]) + "', '" + realEscapeString(recUP["antwort2"]) + "', '" + realEscapeString(recUP["antwort3"]) + "'";
            QSD += ", '" + realEscapeString(recUP["antwort_wert"]) + "', '" + realEscapeString(recUP["antwort_wert2"]) + "', '" + realEscapeString(recUP["amtl_nr"]) + "', '" + realEscapeString(recUP["kommentar"]) + "'";
            // Values follow the column list by position. deg_nr fills sylevex_nr, pkw and a fill
            // ref_pkw and ref_a, zuordnung fills learning_material_id, and bearbeitungs_status is
            // the only unquoted value after the id.
            QSD += ", '" + realEscapeString(recUP["deg_nr"]) + "', '" + realEscapeString(recUP["amtl_nr"]) + "', '" + realEscapeString(recUP["pkw"]) + "', '" + realEscapeString(recUP["a"]) + "', '" + realEscapeString(recUP["zuordnung"]) + "', " + integerLiteral(recUP["bearbeitungs_status"]);
            QSD += ", '" + realEscapeString(recUP["angelegt_am"]) + "'";
            if (recUP["bildname"] != "")
                QSD += ", 'fragenkatalog/" + realEscapeString(recUP["bildname"]) + "'";
            if (recUP["video"] != "")
                QSD += ", 'fragenkatalog/" + realEscapeString(recUP["video"]) + ".mp4'";
            if (recUP["anfangsbild"] != "")
                QSD += ", 'fragenkatalog/" + realEscapeString(recUP["anfangsbild"]) + "'";
            if (recUP["endbild"] != "")
                QSD += ", 'fragenkatalog/" + realEscapeString(recUP["endbild"]) + "'";
            QSD += ")";

            // OR IGNORE skips a question/subtopic pair that already exists instead of failing on
            // it.
            string QSD1 = @"INSERT or IGNORE INTO sylevex_subtopic_question (question_id, sylevex_subtopic_id) VALUES ";
            string separator = "";
            // Reads the keys deg_uthema01 to deg_uthema08. For fragen_nr 1200 with deg_uthema01 =
            // 5 and deg_uthema03 = 9, it appends "(1200, 5), (1200, 9)".
            for (int i = 1; i <= 8; i++)
            {
                if (recUP["deg_uthema0" + i] != "")
                {
                    QSD1 += separator + "(" + integerLiteral(recUP["fragen_nr"]) + ", " + integerLiteral(recUP["deg_uthema0" + i]) + ")";
                    separator = ", ";
                }
            }
            // The question row is inserted outside the try, so its failure propagates to the
            // caller.
            dbPrivazo.Execute(QSD);
            // A failing link insert, including when no subtopic field is filled and nothing
            // follows VALUES, only shows the statement text; the question row inserted above
            // stays.
            try
            {
                dbPrivazo.Execute(QSD1);
            }
            catch
            {
                MessageBox.Show(QSD1);
            }

        }

        /// <summary>
        /// Same pattern as updateFragens for one question_texts row. Here every field is compared
        /// through clearString, and the row is found by question id together with language id.
        /// </summary>
        private void updateQuestionText(Dictionary<string, string> recUP, Dictionary<string, string> recST)
        {
            string QSD = @"UPDATE question_texts SET question_id=question_id";
            if (clearString(recUP["frage"]) != clearString(recST["question"]))
                QSD += ", question='" + realEscapeString(recUP["frage"]) + "'";
            if (clearString(recUP["antwort_ueberschrift"]) != clearString(recST["answers_heading"]))
                QSD += ", answers_heading='" + realEscapeString(recUP["antwort_ueberschrift"]) + "'";
            if (clearString(recUP["bildunterschrift"]) != clearString(recST["caption"]))
                QSD += ", caption='" + realEscapeString(recUP["bildunterschrift"]) + "'";
            if (clearString(recUP["antwort1"]) != clearString(recST["answer_1"]))
                QSD += ", answer_1='" + realEscapeString(recUP["antwort1"]) + "'";
            if (clearString(recUP["antwort2"]) != clearString(recST["answer_2"]))
                QSD += ", answer_2='" + realEscapeString(recUP["antwort2"]) + "'";
            if (clearString(recUP["antwort3"]) != clearString(recST["answer_3"]))
                QSD += ", answer_3='" + realEscapeString(recUP["antwort3"]) + "'";
            if (clearString(recUP["antwort_wert_vorne"]) != clearString(recST["text_before_answers"]))
                QSD += ", text_before_answers='" + realEscapeString(recUP["antwort_wert_vorne"]) + "'";
            if (clearString(recUP["antwort_wert"]) != clearString(recST["number_answer_1"]))
                QSD += ", number_answer_1='" + realEscapeString(recUP["antwort_wert"]) + "'";
            if (clearString(recUP["antwort_wert2"]) != clearString(recST["number_answer_2"]))
                QSD += ", number_answer_2='" + realEscapeString(recUP["antwort_wert2"]) + "'";
            // The language id is matched as quoted text, while the question id goes through
            // integerLiteral.
            QSD += " WHERE question_id=" + integerLiteral(recUP["fragen_nr"]) + " AND fragen_language_id='" + realEscapeString(recUP["sprach_id"]) + "'";
            dbPrivazo.Execute(QSD);
        }

        /// <summary>
        /// Writes all eleven text columns at once, empty strings included.
        /// </summary>
        private void insertToQuestionText(Dictionary<string, string> recUP)
        {
            string QSD = @"INSERT INTO question_texts (question_id, fragen_language_id, question, answers_heading, caption, answer_1, answer_2, answer_3, text_before_answers, number_answer_1, number_answer_2) " +
                                                " VALUES (" + integerLiteral(recUP["fragen_nr"]) + ", '" + realEscapeString(recUP["sprach_id"]) + "', '" + realEscapeString(recUP["frage"]) + "', '" + realEscapeString(recUP["antwort_ueberschrift"]) + "', '" + realEscapeString(recUP["bildunterschrift"]) + "', '" + realEscapeString(recUP["antwort1"]) + "', '" + realEscapeString(recUP["antwort2"]) + "', '" + realEscapeString(recUP["antwort3"]) + "', '" + realEscapeString(recUP["antwort_wert_vorne"]) + "', '" + realEscapeString(recUP["antwort_wert"]) + "', '" + realEscapeString(recUP["antwort_wert2"]) + "')";
            dbPrivazo.Execute(QSD);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal: "it's" becomes
        /// "it''s".
        /// </summary>
        private string realEscapeString(string str)
        {
            return str.Replace("'", "''");
        }

        /// <summary>
        /// Parses the value as a 64-bit integer and prints it back. " 42" gives "42" and "+7" gives
        /// "7"; empty or non-numeric text throws FormatException, and values beyond the long range
        /// throw OverflowException.
        /// </summary>
        private string integerLiteral(string str)
        {
            return long.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes "\n", "\t", "\r" and spaces: "a b\r\n" becomes "ab". Texts that differ only in
        /// whitespace compare as equal.
        /// </summary>
        private string clearString(string str)
        {
            return str.Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace(" ", "");
        }

        /// <summary>
        /// Maps each klasse name from the update file to a fragen_modules id. It is a field and is
        /// never cleared, so adding a name that is already present throws ArgumentException.
        /// </summary>
        Dictionary<string, int> modIDS = new Dictionary<string, int>();
        /// <summary>
        /// Goes through the Dispatcher so it can be called from a thread other than the UI thread;
        /// Invoke waits until the bar has been set.
        /// </summary>
        private void updateProgress(int val)
        {
            this.Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = val;
            });
        }

        /// <summary>
        /// Opens both files and deletes the blocked ids. It then pairs rows from the update tables
        /// with rows from the target tables in four passes: modules, topics, subtopics and
        /// questions, followed by question texts. Both connections are closed at the end.
        /// </summary>
        private void globalUpdate()
        {
            dbPrivazo = new Database(pathPrivazo);
            dbUpdate = new Database(pathUpdate);

            // This runs before the comparisons, so any of those ids still present in the update
            // file's fragen table is inserted again by the question loop below.
            deleteBlocked();
            string QS = @"SELECT * FROM klasse ORDER BY bezeichnung";
            string QSD = @"SELECT * FROM fragen_modules ORDER BY title";
            updateProgress(40);
            var updLines = dbUpdate.Execute(QS);
            var stLines = dbPrivazo.Execute(QSD);

            // Rows are paired by index in two independently sorted results. The target list must
            // have at least as many rows as the update list, or stLines[i] throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < updLines.Count; i++)
            {
                var recUp = updLines[i];
                var recSt = stLines[i];
                // The i-th klasse by bezeichnung takes the id of the i-th module by title; this
                // holds only if both sorts give the same order.
                modIDS.Add(recUp["bezeichnung"], Convert.ToInt32(recSt["id"]));
            }

            //Themen checken
            QS = @"SELECT * FROM deg_thema ORDER BY thema_nr";
            QSD = @"SELECT * FROM sylevex_topics ORDER BY id";
            updLines = dbUpdate.Execute(QS);
            stLines = dbPrivazo.Execute(QSD);

            for (int i = 0; i < updLines.Count; i++)
            {
                var recUp = updLines[i];
                var recSt = stLines[i];
                // An unknown klasse leaves moduleId at 0, which then counts as a difference.
                modIDS.TryGetValue(recUp["klasse"], out int moduleId);
                // A topic counts as changed if its module id, title or sort order differs; sort
                // values are compared as strings.
                if (moduleId.ToString() != recSt["fragen_module_id"] || recUp["bezeichnung"] != recSt["title"] || recUp["sortierung"] != recSt["sort"])
                {
                    updateFragenModules(recUp, recSt);
                }
            }
            //unterthemen checken
            QS = @"SELECT * FROM deg_uthema ORDER BY deg_uthema";
            QSD = @"SELECT * FROM sylevex_subtopics ORDER BY id";
            updLines = dbUpdate.Execute(QS);
            stLines = dbPrivazo.Execute(QSD);

            // Subtopics are paired by position like the topics and checked on parent topic and
            // title.
            for (int i = 0; i < updLines.Count; i++)
            {
                var recUp = updLines[i];
                var recSt = stLines[i];
                if (recUp["deg_thema"] != recSt["sylevex_topic_id"] || recUp["bezeichnung"] != recSt["title"])
                {
                    updateFragenModules(recUp, recSt);
                }
            }
            updateProgress(60);
            //Fragen Checken
            QS = @"SELECT * FROM fragen ORDER BY deg_nr";
            updLines = dbUpdate.Execute(QS);

            for (int i = 0; i < updLines.Count; i++)
            {
                var recUp = updLines[i];
                // Each update question is looked up by id in the target. A missing row is
                // inserted; an existing row is updated only if one of the fields below differs.
                QSD = @"SELECT * FROM questions WHERE id=" + integerLiteral(recUp["fragen_nr"]);
                stLines = dbPrivazo.Execute(QSD);
                if (stLines.Count == 0)
                {
                    insertToFragen(recUp);
                }
                else
                {
                    var recSt = stLines[0];
                    // These checks mirror the clauses in updateFragens, so that method only runs
                    // when at least one clause will be added.
                    if (recUp["klasse"] != recSt["modules"] || recUp["fehlerwert"] != recSt["penalty_points"] || recUp["frage_art"] != recSt["question_type_id"] || recUp["bildname"] != recSt["image"].Replace("fragenkatalog/", "") || recUp["video"] != recSt["video"].Replace("fragenkatalog/", "").Replace(".mp4", "") || recUp["anfangsbild"] != recSt["video_start_pic"].Replace("fragenkatalog/", "") || recUp["endbild"] != recSt["video_end_pic"].Replace("fragenkatalog/", "") || recUp["antwort1"] != recSt["answer_1"] || recUp["antwort2"] != recSt["answer_2"] || recUp["antwort3"] != recSt["answer_3"] || recUp["antwort_wert"] != recSt["number_answer_1"] || recUp["antwort_wert2"] != recSt["number_answer_2"] || recUp["amtl_nr"] != recSt["amtl_nr"] || recUp["bearbeitungs_status"] != recSt["question_status_id"] || recUp["kommentar"].Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace(" ", "") != recSt["comment"].Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace(" ", ""))
                    {
                        updateFragens(recUp, recSt);
                    }
                }
            }

            updateProgress(80);
            //Fragentext
            QS = @"SELECT * FROM fragen_text ORDER BY fragen_nr";
            updLines = dbUpdate.Execute(QS);

            for (int i = 0; i < updLines.Count; i++)
            {
                var recUp = updLines[i];
                // Question texts are looked up by question id and language id together, so each
                // language version is inserted or updated on its own.
                QSD = @"SELECT * FROM question_texts WHERE question_id=" + integerLiteral(recUp["fragen_nr"]) + " AND fragen_language_id='" + realEscapeString(recUp["sprach_id"]) + "'";
                stLines = dbPrivazo.Execute(QSD);
                if (stLines.Count == 0)
                {
                    insertToQuestionText(recUp);
                }
                else
                {
                    var recSt = stLines[0];
                    // All nine fields are compared without whitespace, the same way
                    // updateQuestionText compares them.
                    if (
                        clearString(recUp["frage"]) != clearString(recSt["question"]) ||
                        clearString(recUp["antwort_ueberschrift"]) != clearString(recSt["answers_heading"]) ||
                        clearString(recUp["bildunterschrift"]) != clearString(recSt["caption"]) ||
                        clearString(recUp["antwort1"]) != clearString(recSt["answer_1"]) ||
                        clearString(recUp["antwort2"]) != clearString(recSt["answer_2"]) ||
                        clearString(recUp["antwort3"]) != clearString(recSt["answer_3"]) ||
                        clearString(recUp["antwort_wert_vorne"]) != clearString(recSt["text_before_answers"]) ||
                        clearString(recUp["antwort_wert"]) != clearString(recSt["number_answer_1"]) ||
                        clearString(recUp["antwort_wert2"]) != clearString(recSt["number_answer_2"]))
                    {
                        updateQuestionText(recUp, recSt);
                    }
                }

            }
            updateProgress(100);
            // Both connections are closed and the fields cleared, so a later call reopens them
            // from pathPrivazo and pathUpdate.
            dbPrivazo.CloseConnection();
            dbUpdate.CloseConnection();
            dbPrivazo = null; dbUpdate = null;
        }

        /// <summary>
        /// args[0] is the executable path. Only with at least two more arguments are the labels
        /// filled, and Window_Loaded reads the paths back from them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 2) { File1.Content = args[1]; File2.Content = args[2]; }
        }

        /// <summary>
        /// Copies the catalog tables from the update file into the target file as soon as the
        /// window is shown, then ends the process.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // UpdateLayout applies the bar value at once, before the blocking database work
                // starts on the UI thread.
                ProgressBar.Value = 20;
                UpdateLayout();
                pathPrivazo = File1.Content.ToString();
                pathUpdate = File2.Content.ToString();
                // Empty labels mean the paths were not given on the command line; the window
                // closes without touching any database.
                if (pathPrivazo == "" || pathUpdate == "")
                {
                    MessageBox.Show("Select two files please"); Close();
                    return;
                }
                // Only the update file is checked for existence; in that case the process ends
                // with exit code 0.
                if (!File.Exists(pathUpdate))
                {
                    UpdateLayout();
                    MessageBox.Show("Update file not exist. Exitting...");
                    Close();
                    Environment.Exit(0);
                    return;
                }
                dbPrivazo = new Database(pathPrivazo);
                // The update file becomes schema newdb on the same connection, so the copies below
                // are single INSERT ... SELECT statements.
                dbPrivazo.Execute(@"attach database '" + realEscapeString(pathUpdate) + "' as newdb");
                // Emptying and refilling run in one transaction: a failed copy rolls all back.
                dbPrivazo.Execute("BEGIN TRANSACTION");
                // Link tables are emptied before the topic, module and question tables they refer
                // to.
                dbPrivazo.Execute(@"DELETE FROM amtl_subtopic_question");
                dbPrivazo.Execute(@"DELETE FROM amtl_subtopics");
                dbPrivazo.Execute(@"DELETE FROM amtl_topics");
                dbPrivazo.Execute(@"DELETE FROM sylevex_subtopic_question");
                dbPrivazo.Execute(@"DELETE FROM sylevex_subtopics");
                dbPrivazo.Execute(@"DELETE FROM sylevex_topics");
                dbPrivazo.Execute(@"DELETE FROM fragen_languages");
                dbPrivazo.Execute(@"DELETE FROM fragen_modules");
                dbPrivazo.Execute(@"DELETE FROM question_texts");
                dbPrivazo.Execute(@"DELETE FROM questions");

                // SELECT * copies columns by position, so each newdb table must have the same
                // columns, in the same order, as its target table.
                dbPrivazo.Execute(@"INSERT INTO amtl_subtopic_question SELECT * FROM newdb.amtl_subtopic_question");
                dbPrivazo.Execute(@"INSERT INTO amtl_subtopics SELECT * FROM newdb.amtl_subtopics");
                dbPrivazo.Execute(@"INSERT INTO amtl_topics SELECT * FROM newdb.amtl_topics");
                dbPrivazo.Execute(@"INSERT INTO sylevex_subtopic_question SELECT * FROM newdb.sylevex_subtopic_question");
                dbPrivazo.Execute(@"INSERT INTO sylevex_subtopics SELECT * FROM newdb.sylevex_subtopics");
                dbPrivazo.Execute(@"INSERT INTO sylevex_topics SELECT * FROM newdb.sylevex_topics");
                dbPrivazo.Execute(@"INSERT INTO fragen_languages SELECT * FROM newdb.fragen_languages");
                dbPrivazo.Execute(@"INSERT INTO fragen_modules SELECT * FROM newdb.fragen_modules");
                dbPrivazo.Execute(@"INSERT INTO question_texts SELECT * FROM newdb.question_texts");
                dbPrivazo.Execute(@"INSERT INTO questions SELECT * FROM newdb.questions");
                dbPrivazo.Execute("COMMIT");
                // The thread sleeps two seconds after COMMIT, then the window closes and
                // Environment.Exit(0) ends the process.
                System.Threading.Thread.Sleep(2000);
                Close();
                Environment.Exit(0);
            }
            catch (Exception exc)
            {
                // Any failure rolls back the emptied tables and shows the stack trace and message;
                // the window stays open.
                if (dbPrivazo != null && !dbPrivazo.conn.AutoCommit) dbPrivazo.Execute("ROLLBACK");
                // The stack trace and the message are shown in two separate boxes, one after the
                // other.
                MessageBox.Show(exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }
    }
}
