/*
 * Shows one quiz question from a shared DC_Fragenkatalog data context and keeps it in step with
 * another view through that context's PropertyChanged notifications. On load and on each
 * "drawQuestion" notification, fillWorkArea lays out the current question in one of several
 * layouts: checkbox answers, number answers, three images or a video with start and end pictures.
 * Each local click runs its action and then sets signalOwner to "second" before raising the
 * matching notification. dc_PropertyChanged ignores notifications while signalOwner is "second",
 * so this window never repeats its own actions. The video controls share isVideoPlaying and the
 * show-answers button state, which the reset helpers restore.
 */
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrivaZo
{
    /// <summary>
    /// Interaction logic for Fragenkatalog2.xaml
    /// </summary>
    public partial class Fragenkatalog2 : Window
    {
        /// <summary>
        /// Window state, style and resize mode saved on entering full screen, so the full-screen
        /// toggle can restore them on exit.
        /// </summary>
        private System.Windows.WindowState mWindowState;
        private System.Windows.WindowStyle mWindowStyle;
        private System.Windows.ResizeMode mResizeMode;

        private dQuestion dq = new dQuestion();
        private bool isFullScreen = false;
        /// <summary>
        /// True while the player runs. playVideo and videoPlayPause set it, stopVideo and
        /// videoPlayPause clear it, and its value is copied to the data context after a local
        /// play/pause click.
        /// </summary>
        private bool isVideoPlaying = false;

        /// <summary>
        /// Set by fillWorkArea for video questions and shown in place of the question image when
        /// the video ends.
        /// </summary>
        string videoEndPicture; 

        DC_Fragenkatalog dataContext;

        public Fragenkatalog2()
        {
            InitializeComponent();

        }

        #region EventHandlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Globals.UpdateScale(this, dpiScaleTransform);

            // Manual loaded behavior lets the Play, Pause and Stop calls below control the player;
            // otherwise the element would manage playback itself.
            iVideoPlayer.LoadedBehavior = MediaState.Manual;

            // The window expects a DC_Fragenkatalog as its DataContext; the cast gives null for
            // any other type, and fillWorkArea would then fail.
            dataContext = this.DataContext as DC_Fragenkatalog;
            fillWorkArea(dataContext.currentQuestion);

            // Subscribing after the first draw means the initial layout never depends on a
            // notification.
            dataContext.PropertyChanged += dc_PropertyChanged;

        }


        /// <summary>
        /// Maps notification names raised on the shared context to the same local actions the
        /// buttons run. Names not listed here, such as the move requests this window raises, are
        /// ignored.
        /// </summary>
        void dc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DC_Fragenkatalog dc = sender as DC_Fragenkatalog;

            // if the signal owner is the seconds monitor window, the actions must not invoke in the second monitor window again ...
            if (dc.signalOwner == "second")
                return;

            // "ShowAnswers", "HideAnswers", "ShowComment" and "HideComment" set the view directly.
            // They do not toggle it, so repeated notifications leave the view unchanged.
            switch (e.PropertyName)
            {

                case "ShowComment":
                    CommentBlock.Visibility = Visibility.Visible;
                    break;

                case "HideComment":
                    CommentBlock.Visibility = Visibility.Collapsed;
                    break;

                case "ShowAnswers":
                    ShowHideAnswers(true);
                    break;

                case "HideAnswers":
                    ShowHideAnswers(false);
                    break;

                case "drawQuestion":
                    fillWorkArea(dataContext.currentQuestion);
                    break;

                case "showBigImage":
                    showHideBigImage(true);
                    break;

                case "hideBigImage":
                    showHideBigImage(false);
                    break;

                case "playVideo":
                    playVideo();
                    break;

                case "showAnswersAfterVideo":
                    showAnswersAfterVideo();
                    break;

                case "stopVideo":
                    stopVideo();
                    break;

                case "VideoPlayPause":
                    videoPlayPause();
                    break;
            }
        }

        /// <summary>
        /// Right arrow asks for the next question and Left arrow for the previous one. Any key
        /// still sets signalOwner and is marked handled, but only these two raise a notification.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // The owner tag must be set before notifying so dc_PropertyChanged in this window
            // skips the request.
            dataContext.signalOwner = "second";

            if (e.Key == Key.Right)
            {
                dataContext.NotifyPropertyChanged("moveToNextQuestion");
            }

            if (e.Key == Key.Left)
            {
                dataContext.NotifyPropertyChanged("moveToPrevQuestion");
            }

            e.Handled = true;
        }

        private void BFullScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isFullScreen = !isFullScreen;

            if (isFullScreen)
            {
                this.mWindowState = this.WindowState;
                this.mWindowStyle = this.WindowStyle;
                this.mResizeMode = this.ResizeMode;

                // The window is hidden while its state, style and resize mode change, then shown
                // again maximized, borderless and topmost.
                this.Visibility = Visibility.Collapsed;
                this.WindowState = WindowState.Maximized;
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.Topmost = true;

                this.Visibility = Visibility.Visible;
            }
            else
            {
                // Leaving full screen restores the three saved values. Visibility is not changed
                // on this path.
                this.WindowState = this.mWindowState;
                this.WindowStyle = this.mWindowStyle;
                this.ResizeMode = this.mResizeMode;
                this.Topmost = false;
            }
        }

        private void CbPrevNextQuestion_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both navigation buttons share this handler. Any button not named cbNextQuestion
            // moves back.
            ucColoredButtonWithIcon clickedButton = (ucColoredButtonWithIcon)sender;

            dataContext.signalOwner = "second";

            if (clickedButton.Name == "cbNextQuestion")
            {
                dataContext.NotifyPropertyChanged("moveToNextQuestion");
            }
            else
            {
                dataContext.NotifyPropertyChanged("moveToPrevQuestion");
            }
        }

        /// <summary>
        /// When playback ends, resetVideoBlock stops the player and closes the overlay, and the
        /// button that reveals the answers appears. The question image then switches to the end
        /// picture stored by fillWorkArea.
        /// </summary>
        private void IVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            resetVideoBlock();
            bShowAnswersAfter.Visibility = Visibility.Visible;

            iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + videoEndPicture));
        }

        /// <summary>
        /// Clicking the small image enlarges it here, then tells the shared context to do the same.
        /// The big image closes the same way.
        /// </summary>
        private void IQuestiomImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showHideBigImage(true);

            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("showBigImage");
        }

        private void IBigQuestionImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showHideBigImage(false);

            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("hideBigImage");

        }

        private void BStartFilm_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            playVideo();

            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("playVideo");
        }

        private void CbStopVideo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            stopVideo();

            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("stopVideo");
        }

        private void BShowAnswersAfter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showAnswersAfterVideo();

            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("showAnswersAfterVideo");
        }

        /// <summary>
        /// The comment toggles on its current visibility, and the new state is written to
        /// dataContext.showComment.
        /// </summary>
        private void CbShowComment_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dataContext.signalOwner = "second";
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

        private void CbShowAnswers_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            dataContext.signalOwner = "second";
            // The Eye icon means answers are hidden, so a click shows them. The flag written
            // afterwards compares the icon again after ShowHideAnswers changed it. Example: icon
            // Eye gives show true, the icon becomes EyeSlash, and showAnswers becomes true. A
            // second click resets the icon to Eye and showAnswers becomes false.
            bool showAnswers = cbShowAnswers.ButtonIcon == FontAwesome.WPF.FontAwesomeIcon.Eye;
            ShowHideAnswers(showAnswers);
            dataContext.showAnswers = cbShowAnswers.ButtonIcon != FontAwesome.WPF.FontAwesomeIcon.Eye;
        }

        private void BVideoPlayPause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            videoPlayPause();

            dataContext.signalOwner = "second";
            // Stores the playing state videoPlayPause has just toggled, not the state before the
            // click.
            dataContext.isVideoPlaying = isVideoPlaying;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the layout for one question. It starts from the checkbox layout, then switches to
        /// the video, number or three-image layout according to the question's flags. At the end it
        /// clears any shown answers and video state left from the previous question.
        /// </summary>
        private void fillWorkArea(dQuestion dq)
        {
            tbFANumber.Text = "Frage-Nr: " + dq.sylevex_nr + " | Amtl-Nr: " + dq.amtl_nr;
            tbPoints.Text = "Punkte: " + dq.points;

            QuestionAnswers.Visibility = Visibility.Visible;
            gNumberAnswer.Visibility = Visibility.Collapsed;
            gVideoButtons.Visibility = Visibility.Collapsed;

            QuestionHeader.Text = dq.qt_question;

            // References are joined with ", " only when both exist. Example: ref_a "x" and ref_pkw
            // "y" give "A: x, PKW: y". An empty ref_a gives "PKW: y", and both empty leave the
            // text blank.
            tbAPKWText.Text = "";
            string komma = "";
            if (dq.ref_a != "")
            {
                tbAPKWText.Text += "A: " + dq.ref_a;
                komma = ", ";
            }

            if (dq.ref_pkw != "")
            {
                tbAPKWText.Text += komma + "PKW: " + dq.ref_pkw;
            }

            tbAnswerHeader.Text = dq.answers_heading;

            // An answer row is hidden when its text is empty, so questions with fewer than three
            // answers show only the filled rows.
            gAnswer1.Visibility = dq.qt_answer_1 == "" ? Visibility.Collapsed : Visibility.Visible;
            gAnswer2.Visibility = dq.qt_answer_2 == "" ? Visibility.Collapsed : Visibility.Visible;
            gAnswer3.Visibility = dq.qt_answer_3 == "" ? Visibility.Collapsed : Visibility.Visible;

            tbAnswer1.Text = dq.qt_answer_1;
            tbAnswer2.Text = dq.qt_answer_2;
            tbAnswer3.Text = dq.qt_answer_3;

            tbComment.Text = dq.comment;

            iQuestiomImage.Visibility = dq.image == "" ? Visibility.Collapsed : Visibility.Visible;

            try
            {
                // The three-image layout is hidden and the checkbox layout shown first, so a
                // question without the three-image flag never keeps the previous question's
                // layout.
                TImages_questions.Visibility = Visibility.Collapsed;

                // if there are images check where to put them
                Checkbox_questions.Visibility = Visibility.Visible;
                // Image paths are relative to the application base directory. A load failure only
                // hides the image instead of aborting the layout.
                if (dq.image != "" && dq.isvideo == false)
                    try { iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.image)); }
                    catch { iQuestiomImage.Visibility = Visibility.Collapsed; }

                // Video questions hide the answers and show the video buttons. The start picture
                // stands in the image slot, and show-answers stays disabled and dimmed until
                // showAnswersAfterVideo runs.
                if (dq.isvideo == true)
                {
                    QuestionAnswers.Visibility = Visibility.Collapsed;
                    gVideoButtons.Visibility = Visibility.Visible;

                    iVideoPlayer.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.video);
                    iQuestiomImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.video_start_pic));

                    videoEndPicture = dq.video_end_pic;
                    cbShowAnswers.IsEnabled = false;
                    cbShowAnswers.Opacity = 0.7;
                }

                // Number questions replace the answer panel. The second input row appears only
                // when the question has a second number answer.
                if (dq.isnumber)
                {
                    QuestionAnswers.Visibility = Visibility.Collapsed;
                    gNumberAnswer.Visibility = Visibility.Visible;

                    tbNubmerAnswer1Before.Text = dq.text_before_answers;
                    tbNubmerAnswer1After.Text = dq.qt_number_answer_1;

                    if (dq.number_answer_2 != "")
                    {
                        tbNubmerAnswer2Before.Text = "";
                        tbNubmerAnswer2After.Text = dq.qt_number_answer_2;
                        spNumberAnswer2.Visibility = Visibility.Visible;

                    }
                    else
                        spNumberAnswer2.Visibility = Visibility.Collapsed;
                }

                // Three-image questions show their image, image_2 and image_3 side by side in
                // place of the checkbox layout.
                if (dq.isthreeimages == true)
                {
                    Checkbox_questions.Visibility = Visibility.Collapsed;

                    TImages_questions.Visibility = Visibility.Visible;

                    TImage1.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.image));
                    TImage2.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.image_2));
                    TImage3.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + dq.image_3));
                }
            }
            catch
            {
                // Any failure inside the outer block, such as a video or three-image file that
                // cannot be loaded, hides the question image and skips the remaining layout steps.
                // The resets below still run.
                iQuestiomImage.Visibility = Visibility.Collapsed;
            }

            // Both resets run for every question, so revealed answers, the Eye icon and an open
            // video overlay never carry over to the next one.
            resetAnswersView();

            resetVideoBlock();

            // Only non-video questions re-enable show-answers here; video questions keep the
            // disabled state set above.
            if (dq.isvideo == false)
            {
                cbShowAnswers.IsEnabled = true;
                cbShowAnswers.Opacity = 1;
            }

        }

        private void showHideBigImage(bool showBig)
        {
            if (showBig == true)
            {
                // The enlarged view copies whatever the small image shows, which for a video
                // question is the start or end picture.
                iBigQuestionImage.Source = iQuestiomImage.Source;
                gMediaContainer.Visibility = Visibility.Visible;
            }
            else
            {
                gMediaContainer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Plays the video in the media overlay instead of the big image. The stop button appears
        /// and show-answers is hidden while playback runs.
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
        /// Reverses playVideo. Stop rewinds the player, unlike the pause in videoPlayPause.
        /// </summary>
        private void stopVideo()
        {
            iBigQuestionImage.Visibility = Visibility.Visible;
            bVideoPlayPause.Visibility = iVideoPlayer.Visibility = Visibility.Collapsed;
            gMediaContainer.Visibility = Visibility.Collapsed;
            isVideoPlaying = false;
            iVideoPlayer.Stop();
            cbStopVideo.Visibility = Visibility.Collapsed;
            cbShowAnswers.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Toggles between pause and play on isVideoPlaying and sets the button icon to the action
        /// the next click will take.
        /// </summary>
        private void videoPlayPause()
        {
            if (isVideoPlaying == true)
            {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                isVideoPlaying = false;
                iVideoPlayer.Pause();
            }
            else
            {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;
                isVideoPlaying = true;
                iVideoPlayer.Play();
            }
        }

        /// <summary>
        /// Reveals the answer panel after a video question, closes the video controls and enables
        /// the show-answers button disabled by fillWorkArea.
        /// </summary>
        private void showAnswersAfterVideo()
        {
            resetVideoBlock();

            gVideoButtons.Visibility = Visibility.Collapsed;
            QuestionAnswers.Visibility = Visibility.Visible;

            cbShowAnswers.IsEnabled = true;
            cbShowAnswers.Opacity = 1;
        }

        private void ShowHideAnswers(bool show)
        {

            if (show)
            {
                cbShowAnswers.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.EyeSlash;

                // An answer counts as correct when its flag is "1". Both checkbox sets get the
                // same values, so whichever layout is visible shows the solution.
                dQuestion q = dataContext.currentQuestion;

                cbAnswer1.isChecked = q.answer_1 == "1" ? true : false;
                cbAnswer2.isChecked = q.answer_2 == "1" ? true : false;
                cbAnswer3.isChecked = q.answer_3 == "1" ? true : false;

                tbNubmerAnswer1.Text = q.number_answer_1;
                tbNubmerAnswer2.Text = q.number_answer_2;

                cbIAnswer1.isChecked = q.answer_1 == "1" ? true : false;
                cbIAnswer2.isChecked = q.answer_2 == "1" ? true : false;
                cbIAnswer3.isChecked = q.answer_3 == "1" ? true : false;

                // In the three-image layout, correct images get a green border and all others a
                // red one.
                BTImage1.BorderBrush = q.answer_1 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
                BTImage2.BorderBrush = q.answer_2 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
                BTImage3.BorderBrush = q.answer_3 == "1" ? new SolidColorBrush(Color.FromRgb(72, 145, 55)) : new SolidColorBrush(Color.FromRgb(197, 21, 59));
            }
            else
            {
                resetAnswersView();
            }
        }
        #endregion


        #region HelpingMethods
        /// <summary>
        /// resets the video block only
        /// </summary>
        private void resetVideoBlock()
        {
            iVideoPlayer.Stop();
            gMediaContainer.Visibility = Visibility.Collapsed;
            iBigQuestionImage.Visibility = Visibility.Visible;
            bShowAnswersAfter.Visibility = bVideoPlayPause.Visibility = iVideoPlayer.Visibility = Visibility.Collapsed;

            cbStopVideo.Visibility = Visibility.Collapsed;
            cbShowAnswers.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets the answers to the hidden state. The Eye icon is what CbShowAnswers reads to
        /// decide that the next click should show them.
        /// </summary>
        private void resetAnswersView()
        {
            cbShowAnswers.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.Eye;

            cbAnswer1.isChecked = false;
            cbAnswer2.isChecked = false;
            cbAnswer3.isChecked = false;

            tbNubmerAnswer1.Text = "";
            tbNubmerAnswer2.Text = "";

            // Also closes the media overlay, so an enlarged image is not left open after the
            // answers are hidden or the question changes.
            gMediaContainer.Visibility = Visibility.Collapsed;

            cbIAnswer1.isChecked = false;
            cbIAnswer2.isChecked = false;
            cbIAnswer3.isChecked = false;

            BTImage1.BorderBrush = Brushes.Transparent;
            BTImage2.BorderBrush = Brushes.Transparent;
            BTImage3.BorderBrush = Brushes.Transparent;
        }
        #endregion

    }//Window
}//Namespace
