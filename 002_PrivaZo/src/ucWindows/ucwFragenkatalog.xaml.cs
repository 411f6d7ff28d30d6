/*
 * Runs a question-catalog screen. On load it reads modules and their topics from the database into
 * chapter check boxes and a topic list. Clicking a topic queries that topic's questions for the
 * current language into selectable containers, and selecting one fills the answer, image,
 * number-answer or video panel. Chapter boxes narrow topics and questions, a search box replaces
 * the question list, and arrow keys or buttons step through questionSet via currentQuestionIndex.
 * A DC_Fragenkatalog is shared with an optional second window: actions here set signalOwner to
 * "main" before notifying, and notifications from any other owner are replayed by
 * dataContext_PropertyChanged.
 */
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using FontAwesome.WPF;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PrivaZo.ucWindows
{
    public partial class ucwFragenkatalog : UserControl, IActivatablePage
    {
        /// <summary>
        /// Shared global database handle; every query in this control goes through its Execute,
        /// which returns rows as column-name to string dictionaries.
        /// </summary>
        private MyDatabase db = Globals.db;

        // View header
        private double lastFirstColumnWidth;

        // Top navigation
        private List<Dictionary<string, string>> modules;
        /// <summary>
        /// Every topic of every module, built once in fillModules; CheckBox_Click filters this list
        /// by module id to rebuild the topic column.
        /// </summary>
        private List<dTopic> topicList = new List<dTopic>();
        /// <summary>
        /// Every module with its parent id, used by CheckBox_Click to add a checked module's parent
        /// topics as well.
        /// </summary>
        private List<dModule> moduleList = new List<dModule>();
        /// <summary>
        /// Titles of the checked chapter boxes, rebuilt on each box click; the topic query turns
        /// each title into a LIKE filter on q.modules.
        /// </summary>
        private List<string> selectedChapters = new List<string>();
        private List<Dictionary<string, string>> topics;
        /// <summary>
        /// Set by PrevNextAnswer just before it selects a question, so
        /// SubTopicItem_PreviewMouseLeftButtonUp keeps the index already set instead of looking it
        /// up again; that handler clears it after use.
        /// </summary>
        private bool selectedFromButtonKey = false;
        /// <summary>
        /// Tag of the last topic clicked, as a string; the search box reruns this topic's query
        /// when its text is emptied.
        /// </summary>
        private string lastTopicClicked;

        // First column view
        private List<Dictionary<string, string>> questions;
        /// <summary>
        /// Containers of the question list currently loaded, in display order; currentQuestionIndex
        /// indexes this list and PrevNextAnswer clamps to its bounds.
        /// </summary>
        private List<ucQuestionContainer> questionSet;

        // Second column view
        private int currentQuestionIndex;

        // General
        private string videoEndPicture;
        /// <summary>
        /// Typed view of DataContext; null whenever DataContext holds something other than a
        /// DC_Fragenkatalog.
        /// </summary>
        private DC_Fragenkatalog dataContext { get { return this.DataContext as DC_Fragenkatalog; } }
        private bool isFullScreen = false;
        private bool isSecondScreenOpened = false;

        // Fullscreen
        private WindowState mWindowState;
        /// <summary>
        /// Window style and resize mode saved by EnterFullScreen and written back by
        /// ExitFullScreen.
        /// </summary>
        private WindowStyle mWindowStyle;
        private ResizeMode mResizeMode;
        /// <summary>
        /// Column widths captured on entering full screen, because both columns are set to zero
        /// there and must be restored on exit.
        /// </summary>
        private double actualWidthFirstColumn;
        private double actualWidthSecondColumn;

        // Video
        private bool isVideoPlaying = false;

        private Alert exitAlert = null;

        /// <summary>
        /// Extra window on another monitor; stays non-null while open and is reset to null by its
        /// Closed handler, which lets the second-screen button open it again.
        /// </summary>
        private Fragenkatalog2 secondWindow;

        /// <summary>
        /// Each instance gets its own DC_Fragenkatalog; OpenSecondWindow hands this same instance
        /// to the extra window so both views read and signal through one object.
        /// </summary>
        public ucwFragenkatalog()
        {
            InitializeComponent();
            this.DataContext = new DC_Fragenkatalog();
            
        }

        /// <summary>
        /// Shows or hides the top menu's back button and mirrors the visibility the menu then
        /// reports onto the local back panel.
        /// </summary>
        public void setBackButtonVisible(bool Visible)
        {
            Globals.windowMainScreen.getTopMenu.bBackToShow.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            panelButtonBack.Visibility = Globals.windowMainScreen.getTopMenu.buttonBackVisibility;
            Thickness tickness = new Thickness(0, 1, 0, 60);
            // The question list keeps a 60-unit bottom margin while the back panel is visible so
            // the panel does not cover it, and none when the panel is collapsed.
            if (panelButtonBack.Visibility == Visibility.Collapsed) tickness = new Thickness(0, 1, 0, 0);
            svSubtopicList.Margin = tickness;
        }

        /// <summary>
        /// Walks the visual tree depth-first below depObj and yields each descendant of type T in
        /// pre-order; matches are searched further, so nested matches are returned too. A null root
        /// yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion covers grandchildren, so callers find elements nested inside
                    // templates and containers, not just direct children.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the module rows, creates one chapter check box per module and one topic TextBlock
        /// plus separator per topic, and records both in moduleList and topicList. Event handlers
        /// are attached later by Fragen_Loaded.
        /// </summary>
        private void fillModules()
        {
            // TopicList with modules and topics
            //--------------------------------------------------------
            string sql = "SELECT * FROM fragen_modules ORDER BY id=1 DESC, id=2 DESC, id=3 DESC, id=4 DESC, id=5 DESC, id=11 DESC, id=6 DESC, id=7 DESC, id=8 DESC, id=9 DESC, id=10 DESC, id=14 DESC, id=12 DESC, id=15 DESC, id=13  DESC";
            modules = db.Execute(sql);
            spTopicList.Children.Clear();

            // Topics whose id is in this set get the prefix "G" instead of their module title.
            string[] gPrefixTopicIDs = new string[] { "27", "28", "29", "30", "31", "32", "33", "34", "35", "36", "37", "38" };
            for (int iModules = 0; iModules < modules.Count; iModules++)
            {
                Dictionary<string, string> module = modules[iModules];
                // An empty parent_id becomes "0" because Convert.ToInt32 throws on an empty
                // string; a module with parent 0 is then treated as having no parent.
                if (module["parent_id"] == "") module["parent_id"] = "0";

                dModule dmodule = new dModule();
                dmodule.moduleid = Convert.ToInt32(module["id"]);
                dmodule.parentid = Convert.ToInt32(module["parent_id"]);
                dmodule.title = module["title"];
                moduleList.Add(dmodule);
                // The box's Tag is the module id as a string; CheckBox_Click converts it back to
                // look up the module.
                gChapterList.Children.Add(new CheckBox { Content = module["title"], Tag = module["id"] });

                string sqlTopics = "SELECT * FROM sylevex_topics WHERE fragen_module_id=" + module["id"] + " ORDER BY sort";
                // Runs once per module, so the topics field ends up holding only the last module's
                // rows.
                topics = db.Execute(sqlTopics);
                for (int iTopics = 0; iTopics < topics.Count; iTopics++)
                {
                    Dictionary<string, string> topic = topics[iTopics];
                    // Store topics
                    dTopic dtopic = new dTopic();
                    dtopic.topicid = Convert.ToInt32(topic["id"]);
                    dtopic.moduleid = dmodule.moduleid;
                    // Title format is prefix, sort number and topic title: topic id 27 with sort 3
                    // and title "X" becomes "G - 3. X", while a topic of module "B" not in the set
                    // becomes "B - 3. X".
                    if (gPrefixTopicIDs.Contains<string>(topic["id"])) dtopic.title = "G - " + topic["sort"] + ". " + topic["title"];
                    else dtopic.title = module["title"] + " - " + topic["sort"] + ". " + topic["title"];
                    topicList.Add(dtopic);
                    // Display topics
                    TextBlock tbTopic = new TextBlock();
                    tbTopic.Text = dtopic.title;
                    // The tag holds the topic id as a string; TopicItem_PreviewMouseLeftButtonUp
                    // splices it into its queries.
                    tbTopic.Tag = topic["id"];
                    tbTopic.FocusVisualStyle = null;

                    Separator sep = new Separator();
                    sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);
                    sep.FocusVisualStyle = null;

                    spTopicList.Children.Add(tbTopic);
                    spTopicList.Children.Add(sep);
                }
            }
        }

        /// <summary>
        /// Replays actions raised on the shared data context by any owner other than this view; the
        /// property name acts as a command, and names not listed are ignored.
        /// </summary>
        private void dataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DC_Fragenkatalog dc = sender as DC_Fragenkatalog;
            // Actions started here set signalOwner to "main" before notifying, and they already
            // updated this view, so replaying them would run the action twice.
            if (dc.signalOwner == "main") return;
            switch (e.PropertyName)
            {
                case ("ShowComment"):
                    CommentBlock.Visibility = Visibility.Visible;
                    break;
                case ("HideComment"):
                    CommentBlock.Visibility = Visibility.Collapsed;
                    break;
                case ("ShowAnswers"):
                    ShowHideAnswers(true);
                    break;
                case ("HideAnswers"):
                    ShowHideAnswers(false);
                    break;
                case ("moveToNextQuestion"):
                    PrevNextAnswer(true);
                    break;
                case ("moveToPrevQuestion"):
                    PrevNextAnswer(false);
                    break;
                case ("showBigImage"):
                    showHideBigImage(true);
                    break;
                case ("hideBigImage"):
                    showHideBigImage(false);
                    break;
                case ("playVideo"):
                    playVideo();
                    break;
                case ("showAnswersAfterVideo"):
                    showAnswersAfterVideo();
                    break;
                case ("stopVideo"):
                    stopVideo();
                    break;
                case ("VideoPlayPause"):
                    videoPlayPause();
                    break;
            }
        }

        /// <summary>
        /// Highlights the clicked topic, loads its questions into the second column and selects the
        /// first one. It is also called directly with a synthetic event by Fragen_Loaded and
        /// CheckBox_Click.
        /// </summary>
        private void TopicItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reset the colors of all topics
            foreach (TextBlock t in FindVisualChildren<TextBlock>(spTopicList))
            {
                t.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
                t.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#DD000000");
            }

            TextBlock tbTopic = (TextBlock)sender;
            tbTopic.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#343a40");
            tbTopic.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            lastTopicClicked = tbTopic.Tag.ToString();
            // Base query joins each question to its text in the current language (upper-cased
            // language id), keeps status 4, and restricts to questions linked to any subtopic of
            // the clicked topic.
            string sqlQuestions = "SELECT q.*, qt.question as qt_question, qt.answers_heading, qt.answer_1 as qt_answer_1, qt.answer_2 as qt_answer_2, qt.answer_3 as qt_answer_3, qt.text_before_answers, qt.number_answer_1 as qt_number_answer_1, qt.number_answer_2 as qt_number_answer_2 FROM questions AS q INNER JOIN question_texts AS qt ON q.id=qt.question_id WHERE qt.fragen_language_id='" + Globals.langID.ToUpper() + "' AND question_status_id=4 AND q.id IN (SELECT question_id FROM sylevex_subtopic_question WHERE sylevex_subtopic_id IN (SELECT id FROM sylevex_subtopics WHERE sylevex_topic_id=" + tbTopic.Tag?.ToString() + "))";
            // Add the chapters
            if (selectedChapters.Count > 0) {
                // Builds an OR group over the checked chapters, e.g. chapters B and G give " AND (
                // q.modules LIKE '%;B;%' OR q.modules LIKE '%;G;%')"; the semicolons around each
                // title match only a whole entry of the semicolon-delimited modules column.
                sqlQuestions += " AND (";
                for (int iChapters = 0; iChapters < selectedChapters.Count; iChapters++)
                {
                    if (iChapters != 0) sqlQuestions += " OR";
                    sqlQuestions += " q.modules LIKE '%;" + selectedChapters[iChapters] + ";%'";
                }
                sqlQuestions += ")";
            } else
            {
                // With no chapter checked, the filter falls back to the module that owns the
                // clicked topic; modules[0] requires the subquery to find that module.
                List<Dictionary<string, string>> modules = db.Execute("SELECT * FROM fragen_modules WHERE id=(SELECT fragen_module_id FROM sylevex_topics WHERE id=" + tbTopic.Tag?.ToString() + ")");
                sqlQuestions += " AND q.modules LIKE '%;" + modules[0]["title"] + ";%'";
            }

            questions = db.Execute(sqlQuestions);
            spSubTopicList.Children.Clear();
            // A new list replaces the old one, so containers from earlier loads are no longer
            // navigable.
            questionSet = new List<ucQuestionContainer>();
            for (int i = 0; i < questions.Count; i++) {
                // One-based position in this result list, shown in the header, e.g. "1. Frage 512"
                // for the first row with id 512.
                string questionNumber = (i + 1).ToString();
                Dictionary<string, string> question = questions[i];

                dQuestion dquestion = new dQuestion();
                dquestion.id = question["id"];
                dquestion.amtl_nr = question["amtl_nr"];
                dquestion.sylevex_nr = question["sylevex_nr"];
                dquestion.ref_pkw = question["ref_pkw"];
                dquestion.ref_a = question["ref_a"];
                dquestion.points = question["penalty_points"];
                dquestion.image = question["image"];
                dquestion.image_2 = question["image_2"];
                dquestion.image_3 = question["image_3"];
                dquestion.image = question["image"];
                dquestion.video = question["video"];
                dquestion.video_start_pic = question["video_start_pic"];
                dquestion.video_end_pic = question["video_end_pic"];
                dquestion.answer_1 = question["answer_1"];
                dquestion.answer_2 = question["answer_2"];
                dquestion.answer_3 = question["answer_3"];
                dquestion.qt_answer_1 = question["qt_answer_1"];
                dquestion.qt_answer_2 = question["qt_answer_2"];
                dquestion.qt_answer_3 = question["qt_answer_3"];
                dquestion.number_answer_1 = question["number_answer_1"];
                dquestion.number_answer_2 = question["number_answer_2"];
                dquestion.qt_number_answer_1 = question["qt_number_answer_1"];
                dquestion.qt_number_answer_2 = question["qt_number_answer_2"];
                dquestion.comment = question["comment"];
                dquestion.question = question["qt_question"];
                dquestion.qt_question = question["qt_question"];
                dquestion.text_before_answers = question["text_before_answers"];
                dquestion.answers_heading = question["answers_heading"];
                dquestion.modules = question["modules"];

                ucQuestionContainer qc = new ucQuestionContainer();
                qc.FocusVisualStyle = null;
                qc.HeaderText = questionNumber + ". Frage " + question["id"];
                qc.DescriptionText = question["qt_question"];
                // The list icon shows an image marker when an image path is present; video and
                // type-12 checks below may override it.
                if (question["image"] != "") qc.ImageIconVisibility = System.Windows.Visibility.Visible;
                // A video question hides the image marker and is shown through the video panel in
                // SubTopicItem_PreviewMouseLeftButtonUp.
                if (question["video"] != "")
                {
                    qc.VideoIconVisibility = System.Windows.Visibility.Visible;
                    qc.ImageIconVisibility = System.Windows.Visibility.Collapsed;
                    dquestion.isvideo = true;
                    dquestion.isthreeimages = false;
                }

                // A translated first number answer marks a number-entry question; a question can
                // carry both the video and the number flag.
                if (dquestion.qt_number_answer_1 != "")
                {
                    dquestion.isnumber = true;
                    dquestion.isthreeimages = false;
                }

                // Question type 12 overrides the earlier flags: it clears video and number and
                // shows the three-image panel instead.
                if (question["question_type_id"] == "12")
                {
                    qc.VideoIconVisibility = System.Windows.Visibility.Collapsed;
                    qc.ImageIconVisibility = System.Windows.Visibility.Visible;
                    dquestion.isvideo = false;
                    dquestion.isnumber = false;
                    dquestion.isthreeimages = true;
                }
                // The container carries its dQuestion in Tag, which the selection handler reads
                // back; Modules is copied so chapter filtering can test it without the Tag.
                qc.Tag = dquestion;
                qc.Modules = dquestion.modules;
                questionSet.Add(qc);
                Separator sep = new Separator();
                sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);
                sep.FocusVisualStyle = null;
                qc.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SubTopicItem_PreviewMouseLeftButtonUp);
                spSubTopicList.Children.Add(qc);
                spSubTopicList.Children.Add(sep);
            }

            currentQuestionIndex = 0;
            // Selects the first question with a synthetic left-button event; the timestamp is just
            // the millisecond part of the current time.
            if (questionSet.Count > 0)
                SubTopicItem_PreviewMouseLeftButtonUp(questionSet[currentQuestionIndex], new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
        }

        /// <summary>
        /// Selects one question container and fills the answer panel for its kind (text answers,
        /// number entry, video or three images). It is also invoked by PrevNextAnswer and
        /// TopicItem_PreviewMouseLeftButtonUp with a synthetic event.
        /// </summary>
        private void SubTopicItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uncheck all from the ucqustionList
            foreach (ucQuestionContainer c in FindVisualChildren<ucQuestionContainer>(spSubTopicList))
            {
                c.IsSelected = false;
            }

            ucQuestionContainer selectedQuestion = (sender as ucQuestionContainer);
            selectedQuestion.IsSelected = true;
            QuestionAnswers.Visibility = Visibility.Visible;
            gNumberAnswer.Visibility = Visibility.Collapsed;
            gVideoButtons.Visibility = Visibility.Collapsed;

            dQuestion question = selectedQuestion.Tag as dQuestion;
            DC_Fragenkatalog dc = this.DataContext as DC_Fragenkatalog;
            // Marks the change as coming from this view before updating the shared question, so
            // this view's own change handler skips any resulting notification.
            dc.signalOwner = "main";
            dc.currentQuestion = question;
            tbFANumber.Text = "Frage-Nr: " + question.id + " | Amtl-Nr: " + question.amtl_nr;
            tbPoints.Text = "Punkte: " + question.points;
            QuestionHeader.Text = question.qt_question;
            tbAPKWText.Text = "";
            string separator = "";
            // Reference text joins both parts only when both exist, e.g. ref_a "1" and ref_pkw "2"
            // give "A: 1, PKW: 2", and only ref_pkw gives "PKW: 2".
            if (question.ref_a != "")
            {
                tbAPKWText.Text += "A: " + question.ref_a;
                separator = ", ";
            }
            if (question.ref_pkw != "")
            {
                tbAPKWText.Text += separator + "PKW: " + question.ref_pkw;
            }
            tbAnswerHeader.Text = question.answers_heading;
            // Each answer row is hidden when its translated text is empty, so two-answer questions
            // show two rows.
            gAnswer1.Visibility = question.qt_answer_1 == "" ? Visibility.Collapsed : Visibility.Visible;
            gAnswer2.Visibility = question.qt_answer_2 == "" ? Visibility.Collapsed : Visibility.Visible;
            gAnswer3.Visibility = question.qt_answer_3 == "" ? Visibility.Collapsed : Visibility.Visible;
            tbAnswer1.Text = question.qt_answer_1;
            tbAnswer2.Text = question.qt_answer_2;
            tbAnswer3.Text = question.qt_answer_3;
            tbComment.Text = question.comment;
            iQuestiomImage.Visibility = question.image == "" ? Visibility.Collapsed : Visibility.Visible;
            // Any failure while loading video or image sources lands in the outer catch, which
            // only hides the question image and keeps the rest of the panel.
            try
            {
                TImages_questions.Visibility = Visibility.Collapsed;
                Checkbox_questions.Visibility = Visibility.Visible;
                // Media paths are relative to the application folder; a missing or unreadable
                // image just hides the picture.
                if (question.image != "" && !question.isvideo)
                    try { this.iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.image)); }
                    catch { this.iQuestiomImage.Visibility = Visibility.Collapsed; }
                // Video questions hide the text answers and disable the show-answers button until
                // the video has been watched or stopped; the start picture is shown in place of
                // the image.
                if (question.isvideo)
                {
                    QuestionAnswers.Visibility = Visibility.Collapsed;
                    gVideoButtons.Visibility = Visibility.Visible;
                    iVideoPlayer.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.video);
                    iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.video_start_pic));
                    // Kept so IVideoPlayer_MediaEnded and stopVideo can show the end picture
                    // later.
                    videoEndPicture = question.video_end_pic;
                    cbShowAnswers.IsEnabled = false;
                    cbShowAnswers.Opacity = .7;
                }
                if (question.isnumber)
                {
                    QuestionAnswers.Visibility = Visibility.Collapsed;
                    gNumberAnswer.Visibility = Visibility.Visible;
                    tbNubmerAnswer1Before.Text = question.text_before_answers;
                    tbNubmerAnswer1After.Text = question.qt_number_answer_1;
                    // The second number field is shown only when the untranslated second number
                    // answer exists; its text in front is cleared.
                    if (question.number_answer_2 != "")
                    {
                        tbNubmerAnswer2Before.Text = "";
                        tbNubmerAnswer2After.Text = question.qt_number_answer_2;
                        spNumberAnswer2.Visibility = Visibility.Visible;
                    }
                    else
                        spNumberAnswer2.Visibility = Visibility.Collapsed;
                }
                // Three-image questions swap the check-box answers for three pictures loaded from
                // image, image_2 and image_3.
                if (question.isthreeimages)
                {
                    QuestionAnswers.Visibility = Visibility.Collapsed;
                    gNumberAnswer.Visibility = Visibility.Collapsed;
                    Checkbox_questions.Visibility = Visibility.Collapsed;
                    TImages_questions.Visibility = Visibility.Visible;
                    TImage1.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.image));
                    TImage2.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.image_2));
                    TImage3.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + question.image_3));
                }
            }
            catch
            {
                this.iQuestiomImage.Visibility = Visibility.Collapsed;
            }
            // A mouse click finds the index by position in questionSet; PrevNextAnswer has already
            // set it, so the lookup is skipped for that path. IndexOf gives -1 for a container not
            // in the current set.
            if (!selectedFromButtonKey) currentQuestionIndex = questionSet.IndexOf(selectedQuestion);
            selectedFromButtonKey = false;
            // Every selection starts with answers hidden and the video block stopped, whatever the
            // previous question showed.
            resetAnswersView();
            resetVideoBlock();
            // Non-video questions re-enable the show-answers button that a previous video question
            // disabled.
            if (!question.isvideo)
            {
                cbShowAnswers.IsEnabled = true;
                cbShowAnswers.Opacity = 1;
            }
        }




        /// <summary>
        /// Toggles between the full search and topic area and a 50-unit placeholder row; a
        /// zero-height placeholder means the area is currently expanded.
        /// </summary>
        private void ETopicsExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (rdSearchPlaceholder.ActualHeight == 0)
            {
                rdSearchAndTopics.Height = new GridLength(0);
                rdSearchPlaceholder.Height = new GridLength(50);
                this.TopicsExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToBottom"];
            }
            else
            {
                rdSearchAndTopics.Height = new GridLength(329, GridUnitType.Star);
                rdSearchPlaceholder.Height = new GridLength(0);
                TopicsExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowFromBottom"];
            }
        }


        /// <summary>
        /// Collapses the first column to a 50-unit placeholder (65 for the whole column) or
        /// restores the 250 and 265 widths; a zero-width placeholder means it is currently
        /// expanded.
        /// </summary>
        private void EFirstColumnExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cdSearchAndTopicsPlaceHolder.ActualWidth == 0)
            {
                cdSearchAndTopicsPlaceHolder.Width = new GridLength(50);
                cdTopicsColumn.Width = new GridLength(65);
                cdSearchAndTopics.Width = new GridLength(0);
                this.FirstColumnExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToRight"];
            }
            else
            {
                cdSearchAndTopicsPlaceHolder.Width = new GridLength(0);
                cdTopicsColumn.Width = new GridLength(265);
                cdSearchAndTopics.Width = new GridLength(250);
                this.FirstColumnExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToLeft"];
            }
        }

        /// <summary>
        /// Collapsing the question list also hides the topics column, so its current width is saved
        /// first and restored on expanding.
        /// </summary>
        private void ESecondColumnExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cdSubTopicsPlaceHolder.ActualWidth == 0)
            {
                lastFirstColumnWidth = cdTopicsColumn.ActualWidth;
                cdTopicsColumn.Width = new GridLength(0);
                cdSubTopicsColumn.Width = new GridLength(65);
                cdSubTopics.Width = new GridLength(0);
                cdSubTopicsPlaceHolder.Width = new GridLength(50);
                this.SecondColumnExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToRight"];
            }
            else
            {
                cdTopicsColumn.Width = new GridLength(lastFirstColumnWidth);
                cdSubTopics.Width = new GridLength(350);
                cdSubTopicsColumn.Width = new GridLength(365);
                cdSubTopicsPlaceHolder.Width = new GridLength(0);
                this.SecondColumnExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToLeft"];
            }
        }

        /// <summary>
        /// Only the button named cbNextQuestion moves forward; any other sender moves back.
        /// </summary>
        private void CbPrevNextQuestion_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucColoredButtonWithIcon button = (ucColoredButtonWithIcon)sender;
            if (button.Name == "cbNextQuestion")
            {
                PrevNextAnswer(true);
            }
            else
            {
                PrevNextAnswer(false);
            }
        }

        /// <summary>
        /// Right and Left step through questions; every key-up is marked handled, not only the
        /// arrows.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right) // NEXT Question
            {
                PrevNextAnswer(true);
            }
            if (e.Key == Key.Left) // PREVIOUS Question
            {
                PrevNextAnswer(false);
            }
            e.Handled = true;
        }



        /// <summary>
        /// Recomputes the chapter selection from all boxes, narrows the topic list to the checked
        /// modules and their parents, narrows the question list to matching containers, then
        /// reloads the first shown topic.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = (CheckBox)sender;

            // Clear the chapterlist and add the new selection;
            selectedChapters.Clear();

            // If the "B" selection is made, make sure the "G" selection is made as well.
            bool selected = chkBox.IsChecked.GetValueOrDefault();
            int moduleId = Convert.ToInt32(chkBox.Tag);
            // Setting IsChecked in code does not raise Click, so ticking "G" here adds no extra
            // call; it is picked up by the loop below.
            if (selected && chkBox.Content.ToString() == "B")
            {
                foreach (CheckBox c in FindVisualChildren<CheckBox>(gChapterList))
                {
                    if (c.Content.ToString() == "G")
                    {
                        c.IsChecked = true;
                        break;
                    }
                }
            }

            // If the "Mofa" selection is made, make sure the "GM" selection is made as well.
            if (selected && chkBox.Content.ToString() == "Mofa")
            {
                foreach (CheckBox c in FindVisualChildren<CheckBox>(gChapterList))
                {
                    if (c.Content.ToString() == "GM")
                    {
                        c.IsChecked = true;
                        break;
                    }
                }
            }

            // Collects each checked module id plus its parent id; a parent id can repeat, which
            // the Distinct below absorbs.
            List<int> ids = new List<int>();
            foreach (CheckBox c in FindVisualChildren<CheckBox>(gChapterList))
            {
                selected = c.IsChecked.GetValueOrDefault();
                if (selected)
                {
                    moduleId = Convert.ToInt32(c.Tag);
                    ids.Add(Convert.ToInt32(c.Tag));
                    dModule module = moduleList.Find(i => i.moduleid == moduleId);
                    if (module.parentid != 0) ids.Add(module.parentid);
                    selectedChapters.Add(c.Content.ToString());
                }
            }

            // No box checked restores the full topic list and the whole current question set.
            if (ids.Count == 0)
            {
                FillTopicList(topicList);
                FillSuptopicList(questionSet);
            }
            else
            {
                // Fill topic list with topics from selected modules.
                List<dTopic> selectedModuleTopics = new List<dTopic>();
                for (int i = 0; i < ids.Count; i++)
                {
                    selectedModuleTopics.AddRange(topicList.FindAll(t => t.moduleid == ids[i]));
                }
                // Removes topics collected twice, e.g. when two checked modules share one parent.
                selectedModuleTopics = selectedModuleTopics.Distinct().ToList();
                FillTopicList(selectedModuleTopics);

                // Fill subtopic list with questions of selected chapter.
                List<ucQuestionContainer> selectedChapterQuestions = new List<ucQuestionContainer>();
                for (int i = 0; i < selectedChapters.Count; i++)
                {
                    // A plain substring test on the container's module text, so a title such as
                    // "G" also matches a list containing "GM".
                    List<ucQuestionContainer> questions = questionSet.FindAll(t => t.Modules.Contains(selectedChapters[i]));
                    if (questions.Count > 0) selectedChapterQuestions.AddRange(questions);
                }
                FillSuptopicList(selectedChapterQuestions);
            }
            // Shows the first topic of the new list; this reruns the database query and replaces
            // the question list built just above.
            if (spTopicList.Children.Count > 0) TopicItem_PreviewMouseLeftButtonUp(spTopicList.Children[0], new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
        }


        /// <summary>
        /// The eye icon means answers are hidden: pressing shows them and the icon turns to
        /// EyeSlash, after which showAnswers becomes true; pressing again hides them and sets it
        /// false.
        /// </summary>
        private void CbShowAnswers_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dataContext.signalOwner = "main";
            ShowHideAnswers(cbShowAnswers.ButtonIcon == FontAwesomeIcon.Eye);
            dataContext.showAnswers = !(cbShowAnswers.ButtonIcon == FontAwesomeIcon.Eye);
        }

        /// <summary>
        /// Toggles the comment block and copies the new state into the shared context for the
        /// second window.
        /// </summary>
        private void CbShowComment_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dataContext.signalOwner = "main";
            if (CommentBlock.Visibility == Visibility.Collapsed)
            {
                CommentBlock.Visibility = Visibility.Visible;
                dataContext.showComment = true;
            }
            else
            {
                CommentBlock.Visibility = Visibility.Collapsed;
                dataContext.showComment = false;
            }
        }

        /// <summary>
        /// Each of these button handlers acts on this view first, then sets signalOwner to "main"
        /// and notifies, so the second window can mirror the action while this view ignores its own
        /// signal.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showHideBigImage(false);
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("hideBigImage");
        }

        private void IQuestiomImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showHideBigImage(true);
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("showBigImage");

        }

        private void BStartFilm_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            playVideo();
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("playVideo");
        }

        private void CbStopVideo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            stopVideo();
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("stopVideo");
        }

        /// <summary>
        /// When playback ends the player is reset and the end picture plus a show-answers button
        /// replace the video, the same state stopVideo reaches.
        /// </summary>
        private void IVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            resetVideoBlock();
            bShowAnswersAfter.Visibility = Visibility.Visible;
            iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + videoEndPicture));
        }

        private void BShowAnswersAfter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showAnswersAfterVideo();
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("showAnswersAfterVideo");
        }

        public void OnActivate()
        {
        }

        /// <summary>
        /// Leaving the page always returns the main window from full screen to its saved layout.
        /// </summary>
        public void OnDeactivate()
        {
            if (isFullScreen)
                ExitFullScreen();
        }

        private void BFullScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isFullScreen)
                ExitFullScreen();
            else
                EnterFullScreen();
        }

        /// <summary>
        /// Saves the column widths and window state, zeroes both list columns, stretches the main
        /// window over its whole monitor and hides the top menu. Does nothing without a main
        /// window.
        /// </summary>
        private void EnterFullScreen()
        {
            var window = Globals.windowMainScreen;
            if (window == null) return;

            isFullScreen = true;
            actualWidthFirstColumn = cdTopicsColumn.ActualWidth;
            actualWidthSecondColumn = cdSubTopicsColumn.ActualWidth;
            cdTopicsColumn.Width = new GridLength(0);
            cdSubTopicsColumn.Width = new GridLength(0);

            mWindowState = window.WindowState;
            mWindowStyle = window.WindowStyle;
            mResizeMode = window.ResizeMode;

            // Must run after the window state, style and resize mode are saved, because it
            // overwrites all three.
            CoverEntireMonitor(window);
            window.getTopMenu.Visibility = Visibility.Collapsed;
            window.SetContentTopOffsetForMenu(false);
        }

        /// <summary>
        /// Reverses EnterFullScreen from the saved values; Topmost is dropped first because full
        /// screen set it.
        /// </summary>
        private void ExitFullScreen()
        {
            var window = Globals.windowMainScreen;
            if (window == null) return;

            isFullScreen = false;
            cdTopicsColumn.Width = new GridLength(actualWidthFirstColumn);
            cdSubTopicsColumn.Width = new GridLength(actualWidthSecondColumn);

            window.Topmost = false;
            window.WindowStyle = mWindowStyle;
            window.ResizeMode = mResizeMode;
            // State is restored after style and resize mode, so a window that was maximized
            // re-maximizes with its normal frame.
            window.WindowState = mWindowState;
            window.getTopMenu.Visibility = Visibility.Visible;
            window.SetContentTopOffsetForMenu(true);
        }

        /// <summary>
        /// Places the window over the full bounds of its monitor, taskbar included, converting
        /// device pixels to WPF units.
        /// </summary>
        private static void CoverEntireMonitor(Window window)
        {
            // EnsureHandle creates the native handle if it does not exist yet, which
            // Screen.FromHandle needs to find the monitor.
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(window).EnsureHandle();
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hWnd);
            System.Drawing.Rectangle bounds = screen.Bounds;

            // Convert device pixels to WPF logical pixels
            Point topLeft, bottomRight;
            PresentationSource source = PresentationSource.FromVisual(window);
            // With a presentation source the device-to-WPF matrix converts the corners; otherwise
            // the DPI scale divides them, e.g. 1920x1080 device pixels at 150% give 1280x720
            // units.
            if (source?.CompositionTarget != null)
            {
                Matrix transform = source.CompositionTarget.TransformFromDevice;
                topLeft = transform.Transform(new Point(bounds.Left, bounds.Top));
                bottomRight = transform.Transform(new Point(bounds.Right, bounds.Bottom));
            }
            else
            {
                DpiScale dpi = VisualTreeHelper.GetDpi(window);
                topLeft = new Point(bounds.Left / dpi.DpiScaleX, bounds.Top / dpi.DpiScaleY);
                bottomRight = new Point(bounds.Right / dpi.DpiScaleX, bounds.Bottom / dpi.DpiScaleY);
            }

            // The window is hidden while its style and bounds change and is shown again once
            // positioned; Normal state is needed because position and size are ignored while
            // maximized.
            window.Visibility = Visibility.Collapsed;
            window.WindowState = WindowState.Normal;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.Left = topLeft.X;
            window.Top = topLeft.Y;
            // Width and height are kept at least 1.
            window.Width = Math.Max(1, bottomRight.X - topLeft.X);
            window.Height = Math.Max(1, bottomRight.Y - topLeft.Y);
            window.Topmost = true;
            window.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the extra window on the teacher's chosen monitor, sharing this view's data
        /// context. It stays transparent until positioned on that monitor during SourceInitialized.
        /// </summary>
        public void OpenSecondWindow()
        {
            // get teacher settings
            int uid = Convert.ToInt16(Globals.teacherID);
            // Looks up the teacher's settings by id, falling back to a new settings object when
            // none exist; Convert.ToInt16 throws OverflowException for ids outside the 16-bit
            // range.
            var teacherSettings = Globals.dbcontext.teacher_settings.Where(ts => ts.teacher_id == uid).FirstOrDefault() ?? new teacher_settings();

            secondWindow = new Fragenkatalog2();
            secondWindow.DataContext = this.DataContext;
            // Clearing both references on close lets a new window be opened and detaches the
            // closed window from the shared context.
            secondWindow.Closed += (sender1, e1) => {
                secondWindow.DataContext = null;
                secondWindow = null;
            };

            // get monitor settings and details
            System.Windows.Forms.Screen selectedMonitor;
            // With one monitor it is always used; otherwise the configured number is used when in
            // range, and monitor 1 when it is not, e.g. three monitors and number 5 give
            // AllScreens[1].
            if (System.Windows.Forms.Screen.AllScreens.Length == 1)
            {
                selectedMonitor = System.Windows.Forms.Screen.AllScreens[0];
            }
            else
            {
                int selectedMonitorNumber = teacherSettings.student_screen_monitor_nr;
                if (System.Windows.Forms.Screen.AllScreens.Length - 1 < selectedMonitorNumber) selectedMonitor = System.Windows.Forms.Screen.AllScreens[1];
                else selectedMonitor = System.Windows.Forms.Screen.AllScreens[selectedMonitorNumber];

            }
            // Working area excludes the taskbar; it is read before the window exists and captured
            // by the handler below.
            System.Drawing.Rectangle workingArea = selectedMonitor.WorkingArea;

            // event handler to assign monitor details after the window received its handle from the operating system
            secondWindow.SourceInitialized += (snd, arg) => {
                var h = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(secondWindow);
                if (h == null)
                    return;

                Matrix m = h.CompositionTarget.TransformFromDevice;
                // with TransformFromDevice we convert the device-independent pixel to WPFs system-independent units
                Point windowTopLeft = m.Transform(new Point(workingArea.Left, workingArea.Top));
                secondWindow.Left = windowTopLeft.X;
                secondWindow.Top = windowTopLeft.Y;
                // The window is moved to the monitor's top-left corner before maximizing, so it
                // maximizes on that monitor, and only then becomes visible.
                secondWindow.WindowState = System.Windows.WindowState.Maximized;
                secondWindow.Opacity = 1;
            };

            secondWindow.Opacity = 0;
            secondWindow.Show();
            isSecondScreenOpened = true;
        }

        private void BSecondScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A second window is opened only while none exists.
            if (secondWindow != null) return;
            OpenSecondWindow();
        }

        /// <summary>
        /// Rebuilds the question list on every key release from a search over all topics, or, with
        /// empty text, from the last clicked topic; nothing is selected automatically.
        /// </summary>
        private void TbQuestionSearch_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Doubling each single quote keeps the text inside the quoted LIKE patterns, e.g.
            // O'Neil becomes O''Neil.
            string Searchstring = tb.Text.Replace("'", "''");
            string sqlQuestions;
            // Empty text reloads the last clicked topic without the chapter filter; other text
            // matches sylevex_nr, amtl_nr, question text or id anywhere in the value, limited to
            // the first 100 rows.
            if (Searchstring == "") sqlQuestions = "SELECT q.*, qt.question as qt_question, qt.answers_heading, qt.answer_1 as qt_answer_1, qt.answer_2 as qt_answer_2, qt.answer_3 as qt_answer_3, qt.text_before_answers, qt.number_answer_1 as qt_number_answer_1, qt.number_answer_2 as qt_number_answer_2 FROM questions AS q INNER JOIN question_texts AS qt ON q.id=qt.question_id WHERE qt.fragen_language_id='" + Globals.langID.ToUpper() + "' AND question_status_id=4 AND q.id IN (SELECT question_id FROM sylevex_subtopic_question WHERE sylevex_subtopic_id IN (SELECT id FROM sylevex_subtopics WHERE sylevex_topic_id=" + lastTopicClicked + "))";
            else sqlQuestions = "SELECT q.*, qt.question as qt_question, qt.answers_heading, qt.answer_1 as qt_answer_1, qt.answer_2 as qt_answer_2, qt.answer_3 as qt_answer_3, qt.text_before_answers, qt.number_answer_1 as qt_number_answer_1, qt.number_answer_2 as qt_number_answer_2 FROM questions AS q INNER JOIN question_texts AS qt ON q.id=qt.question_id WHERE qt.fragen_language_id='" + Globals.langID.ToUpper() + "'  AND question_status_id=4 AND (sylevex_nr LIKE '%" + Searchstring + "%' OR amtl_nr LIKE '%" + Searchstring + "%' OR question LIKE '%" + Searchstring + "%' OR id LIKE '%" + Searchstring + "%') LIMIT 0, 100";
            questions = db.Execute(sqlQuestions);
            spSubTopicList.Children.Clear();
            questionSet = new List<ucQuestionContainer>();
            for (int i = 0; i < questions.Count; i++)
            {
                string questionNumber = (i + 1).ToString();
                Dictionary<string, string> question = questions[i];

                dQuestion dquestion = new dQuestion();
                dquestion.id = question["id"];
                dquestion.amtl_nr = question["amtl_nr"];
                dquestion.sylevex_nr = question["sylevex_nr"];
                dquestion.ref_pkw = question["ref_pkw"];
                dquestion.ref_a = question["ref_a"];
                dquestion.points = question["penalty_points"];
                dquestion.image = question["image"];
                dquestion.image_2 = question["image_2"];
                dquestion.image_3 = question["image_3"];
                dquestion.video = question["video"];
                dquestion.video_start_pic = question["video_start_pic"];
                dquestion.video_end_pic = question["video_end_pic"];
                dquestion.answer_1 = question["answer_1"];
                dquestion.answer_2 = question["answer_2"];
                dquestion.answer_3 = question["answer_3"];
                dquestion.qt_answer_1 = question["qt_answer_1"];
                dquestion.qt_answer_2 = question["qt_answer_2"];
                dquestion.qt_answer_3 = question["qt_answer_3"];
                dquestion.number_answer_1 = question["number_answer_1"];
                dquestion.number_answer_2 = question["number_answer_2"];
                dquestion.qt_number_answer_1 = question["qt_number_answer_1"];
                dquestion.qt_number_answer_2 = question["qt_number_answer_2"];
                dquestion.comment = question["comment"];
                dquestion.question = question["qt_question"];
                dquestion.qt_question = question["qt_question"];
                dquestion.text_before_answers = question["text_before_answers"];
                dquestion.answers_heading = question["answers_heading"];
                dquestion.modules = question["modules"];

                ucQuestionContainer qc = new ucQuestionContainer();
                qc.HeaderText = questionNumber + ". Frage " + question["id"];
                qc.DescriptionText = question["qt_question"];
                if (question["image"] != "") qc.ImageIconVisibility = System.Windows.Visibility.Visible;
                if (question["video"] != "")
                {
                    qc.VideoIconVisibility = System.Windows.Visibility.Visible;
                    qc.ImageIconVisibility = System.Windows.Visibility.Collapsed;
                    dquestion.isvideo = true;
                }

                if (dquestion.qt_number_answer_1 != "")
                {
                    dquestion.isnumber = true;
                }

                // As in the topic list, type 12 clears the video and number flags in favor of the
                // three-image panel.
                if (question["question_type_id"] == "12")
                {
                    qc.VideoIconVisibility = System.Windows.Visibility.Collapsed;
                    qc.ImageIconVisibility = System.Windows.Visibility.Visible;
                    dquestion.isvideo = false;
                    dquestion.isnumber = false;
                    dquestion.isthreeimages = true;
                }
                qc.Tag = dquestion;
                qc.Modules = dquestion.modules;
                questionSet.Add(qc);
                Separator sep = new Separator();
                sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);
                qc.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SubTopicItem_PreviewMouseLeftButtonUp);
                spSubTopicList.Children.Add(qc);
                spSubTopicList.Children.Add(sep);
            }
            // The shown question is not in the new list, so next moves to the first result.
            currentQuestionIndex = -1;
        }

        /// <summary>
        /// Toggles playback here, then copies the new playing state into the shared context for the
        /// second window.
        /// </summary>
        private void BVideoPlayPause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            videoPlayPause();
            dataContext.signalOwner = "main";
            dataContext.isVideoPlaying = isVideoPlaying;
        }

        // HELPERS
        private void FillTopicList(List<dTopic> topicList)
        {
            spTopicList.Children.Clear();
            for (int iTopics = 0; iTopics < topicList.Count; iTopics++)
            {
                TextBlock tbTopic = new TextBlock();
                tbTopic.Text = topicList[iTopics].title;
                tbTopic.Tag = topicList[iTopics].topicid;
                tbTopic.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(TopicItem_PreviewMouseLeftButtonUp);
                Separator sep = new Separator();
                sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);

                spTopicList.Children.Add(tbTopic);
                spTopicList.Children.Add(sep);
            }
        }

        /// <summary>
        /// Shows the given existing containers again after clearing the panel; clearing first
        /// detaches them from their old place so they can be added again.
        /// </summary>
        private void FillSuptopicList(List<ucQuestionContainer> qList)
        {
            spSubTopicList.Children.Clear();
            // A container matching several checked chapters was collected once per chapter, so
            // duplicates are removed before adding.
            qList = qList.Distinct().ToList();
            for (int iQuestions = 0; iQuestions < qList.Count; iQuestions++)
            {
                Separator sep = new Separator();
                sep.Style = (Style)this.FindResource(ToolBar.SeparatorStyleKey);
                ucQuestionContainer qc = qList[iQuestions];
                qc.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SubTopicItem_PreviewMouseLeftButtonUp);
                spSubTopicList.Children.Add(qc);
                spSubTopicList.Children.Add(sep);
            }
        }

        /// <summary>
        /// Shows the stored solution of the current question: an answer value "1" ticks the box,
        /// and for three-image questions colors the border with the correct-answer brush, any other
        /// value with the other brush. Hiding resets everything through resetAnswersView.
        /// </summary>
        private void ShowHideAnswers(bool show)
        {
            if (show)
            {
                cbShowAnswers.ButtonIcon = FontAwesomeIcon.EyeSlash;
                // Reads the question from the shared context, set by the selection handler.
                dQuestion q = dataContext.currentQuestion;
                cbAnswer1.isChecked = q.answer_1 == "1";
                cbAnswer2.isChecked = q.answer_2 == "1";
                cbAnswer3.isChecked = q.answer_3 == "1";
                tbNubmerAnswer1.Text = q.number_answer_1;
                tbNubmerAnswer2.Text = q.number_answer_2;

                cbIAnswer1.isChecked = q.answer_1 == "1";
                cbIAnswer2.isChecked = q.answer_2 == "1";
                cbIAnswer3.isChecked = q.answer_3 == "1";

                BTImage1.BorderBrush = q.answer_1 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
                BTImage2.BorderBrush = q.answer_2 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
                BTImage3.BorderBrush = q.answer_3 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
            }
            else
            {
                resetAnswersView();
            }
        }

        /// <summary>
        /// Leaves the video state for the answer view: the player is reset, the video buttons are
        /// hidden, and the show-answers button works again.
        /// </summary>
        private void showAnswersAfterVideo()
        {
            resetVideoBlock();
            gVideoButtons.Visibility = Visibility.Collapsed;
            QuestionAnswers.Visibility = Visibility.Visible;
            cbShowAnswers.IsEnabled = true;
            cbShowAnswers.Opacity = 1;
        }

        /// <summary>
        /// Moves the media container from the enlarged picture to the video player and hides
        /// show-answers while playing; Play works because Fragen_Loaded sets the player to manual
        /// loading.
        /// </summary>
        private void playVideo()
        {
            iBigQuestionImage.Visibility = Visibility.Collapsed;
            bVideoPlayPause.Visibility = iVideoPlayer.Visibility = Visibility.Visible;
            gMediaContainer.Visibility = Visibility.Visible;
            cbStopVideo.Visibility = Visibility.Visible;
            cbShowAnswers.Visibility = Visibility.Collapsed;
            isVideoPlaying = true;
            iVideoPlayer.Play();
        }

        /// <summary>
        /// Stopping early leads to the same end-picture state as reaching the end of the video.
        /// </summary>
        private void stopVideo()
        {
            resetVideoBlock();
            bShowAnswersAfter.Visibility = Visibility.Visible;
            iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + videoEndPicture));
        }

        /// <summary>
        /// Flips between play and pause, keeping isVideoPlaying and the button icon in step with
        /// the player.
        /// </summary>
        private void videoPlayPause()
        {
            if (isVideoPlaying)
            {
                bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PlayCircle;
                isVideoPlaying = false;
                iVideoPlayer.Pause();
            }
            else
            {
                bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PauseCircle;
                isVideoPlaying = true;
                iVideoPlayer.Play();
            }
        }

        /// <summary>
        /// The enlarged view copies whatever the small question image shows at that moment, such as
        /// a video start or end picture.
        /// </summary>
        private void showHideBigImage(bool showBig)
        {
            if (showBig)
            {
                iBigQuestionImage.Source = iQuestiomImage.Source;
                gMediaContainer.Visibility = Visibility.Visible;
            }
            else
            {
                gMediaContainer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Moves the selection one step and scrolls it to the middle of the list. At either end the
        /// index is clamped and nothing is reselected or scrolled: with five questions, Next at
        /// index 4 goes to 5, is set back to 4 and returns.
        /// </summary>
        private void PrevNextAnswer(bool toRight)
        {
            if (toRight)
            {
                currentQuestionIndex++;
                // With an empty list the limit is -1, so Next leaves the index at -1.
                if (currentQuestionIndex > questionSet.Count - 1)
                {
                    currentQuestionIndex = questionSet.Count - 1;
                    return;
                }
                else selectedFromButtonKey = true;
                SubTopicItem_PreviewMouseLeftButtonUp(questionSet[currentQuestionIndex], new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
            }
            else
            {
                currentQuestionIndex--;
                // After a search the index is -1, so Previous drops to -2 and is clamped to 0
                // without selecting anything.
                if (currentQuestionIndex < 0)
                {
                    currentQuestionIndex = 0;
                    return;
                }
                else selectedFromButtonKey = true;
                SubTopicItem_PreviewMouseLeftButtonUp(questionSet[currentQuestionIndex], new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
            }
            centerScrollBar();
        }

        /// <summary>
        /// Returns the answer view to its hidden state: eye icon, all answer boxes unticked, number
        /// answers empty, image borders transparent and the media container closed.
        /// </summary>
        private void resetAnswersView()
        {
            cbShowAnswers.ButtonIcon = FontAwesomeIcon.Eye;
            cbAnswer1.isChecked = false;
            cbAnswer2.isChecked = false;
            cbAnswer3.isChecked = false;
            tbNubmerAnswer1.Text = "";
            tbNubmerAnswer2.Text = "";
            gMediaContainer.Visibility = Visibility.Collapsed;

            cbIAnswer1.isChecked = false;
            cbIAnswer2.isChecked = false;
            cbIAnswer3.isChecked = false;
            BTImage1.BorderBrush = BTImage2.BorderBrush = BTImage3.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Stops the player and restores the image-based media layout with show-answers available;
        /// callers that need the after-video button make it visible again afterwards.
        /// </summary>
        private void resetVideoBlock()
        {
            iVideoPlayer.Stop();
            gMediaContainer.Visibility = Visibility.Collapsed;
            iBigQuestionImage.Visibility = Visibility.Visible;
            bShowAnswersAfter.Visibility = Visibility.Collapsed;
            bVideoPlayPause.Visibility = iVideoPlayer.Visibility = Visibility.Collapsed;
            cbStopVideo.Visibility = Visibility.Collapsed;
            cbShowAnswers.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Scrolls so the selected container's center sits at the viewport's center: an item at Y
        /// 400 with height 60 in a 500-high viewport gives offset 400 - (250 - 30) = 180.
        /// </summary>
        private void centerScrollBar()
        {
            ucQuestionContainer selQ = questionSet[currentQuestionIndex];
            // The position is taken relative to the list panel, which matches the scroll offset of
            // the ScrollViewer around it.
            GeneralTransform transform = selQ.TransformToVisual(spSubTopicList);
            Point p = transform.Transform(new Point(0, 0));

            double verticalPosition = p.Y;
            double halfCenterQuestion = questionSet[currentQuestionIndex].ActualHeight / 2;
            double halfCenterColumn = svSubtopicList.ActualHeight / 2;
            verticalPosition -= (halfCenterColumn - halfCenterQuestion);
            svSubtopicList.ScrollToVerticalOffset(verticalPosition);
        }

        /// <summary>
        /// Control size captured once at the end of Fragen_Loaded.
        /// </summary>
        double OriginalSizeWidth;
        double OriginalSizeHeight;

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double ratioX = this.Width / OriginalSizeWidth;
            double ratioY = this.Height / OriginalSizeHeight;
            Transform trans = this.SuperGrid.LayoutTransform;
            ScaleTransform sc = new ScaleTransform(ratioX, ratioY);
        }

        /// <summary>
        /// Returns to the presentation screen: records the part switch, refills its card list from
        /// a copy of the global cards and raises a navigation event. An open second window is
        /// replaced by the presentation's second screen, reusing its geometry when none exists yet,
        /// then closed.
        /// </summary>
        private void BBackToPresentationShow_Click(object sender, RoutedEventArgs e)
        {
            // Swap the current with the last part
            Globals.PreviousPart = Globals.CurrentPart;
            Globals.CurrentPart = "wShowPresentation";
            Globals.windowMainScreen.showPresentation.fillCardList(new List<string>(Globals.lCards));

            this.RaiseEvent(new NavigateEventArgs("ShowPresentation"));

            // Close question window.
            if (secondWindow != null)
            {
                if (Globals.windowShowPresentation2 == null)
                {
                    Globals.windowMainScreen.showPresentation.OpenSecondScreen(secondWindow.Top, secondWindow.Left, secondWindow.Width, secondWindow.Height, secondWindow.WindowState, secondWindow.WindowStyle, secondWindow.ResizeMode, secondWindow.Topmost);
                }
                else
                {
                    Globals.windowShowPresentation2.Show();
                }
                // Closing runs the Closed handler, which clears secondWindow and its data context.
                secondWindow.Close();
            }
        }

        /// <summary>
        /// Mouse-event variant of the return path; beyond the button version it also sets
        /// afterFragen on the presentation screen.
        /// </summary>
        private void BBackToPresentationShow_Click(object sender, MouseButtonEventArgs e)
        {
            // Swap the current with the last part
            Globals.PreviousPart = Globals.CurrentPart;
            Globals.CurrentPart = "wShowPresentation";
            Globals.windowMainScreen.showPresentation.fillCardList(new List<string>(Globals.lCards));

            this.RaiseEvent(new NavigateEventArgs("ShowPresentation"));
            Globals.windowMainScreen.showPresentation.afterFragen = true;

            // Close question window.
            if (secondWindow != null)
            {
                if (Globals.windowShowPresentation2 == null)
                {
                    Globals.windowMainScreen.showPresentation.OpenSecondScreen(secondWindow.Top, secondWindow.Left, secondWindow.Width, secondWindow.Height, secondWindow.WindowState, secondWindow.WindowStyle, secondWindow.ResizeMode, secondWindow.Topmost);
                }
                else
                {
                    Globals.windowShowPresentation2.Show();
                }
                secondWindow.Close();
            }
        }

        /// <summary>
        /// Runs once: unsubscribes itself, sets the player to manual control, builds the lists,
        /// wires handlers, selects the first topic and only then listens for context changes. It
        /// requires at least one topic row, since the first topic is selected directly.
        /// </summary>
        private void Fragen_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= Fragen_Loaded;
            // Manual loading lets the code start, pause and stop the video through Play, Pause and
            // Stop.
            this.iVideoPlayer.LoadedBehavior = MediaState.Manual;
            fillModules();
            // fillModules creates the topic TextBlocks and chapter boxes without handlers; they
            // are attached here.
            foreach (TextBlock t in FindVisualChildren<TextBlock>(spTopicList))
            {
                t.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(TopicItem_PreviewMouseLeftButtonUp);
            }
            foreach (ucQuestionContainer qc in FindVisualChildren<ucQuestionContainer>(spSubTopicList))
            {
                qc.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SubTopicItem_PreviewMouseLeftButtonUp);
            }
            foreach (CheckBox chk in FindVisualChildren<CheckBox>(gChapterList))
            {
                chk.Click += new RoutedEventHandler(CheckBox_Click);
                chk.FocusVisualStyle = null;
            }
            TopicItem_PreviewMouseLeftButtonUp(spTopicList.Children[0], new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
            // Subscribed after the first topic is selected, so that initial selection triggers no
            // replay from this handler.
            dataContext.PropertyChanged += dataContext_PropertyChanged;
            OriginalSizeHeight = this.Height;
            OriginalSizeWidth = this.Width;
        }
    }
}
