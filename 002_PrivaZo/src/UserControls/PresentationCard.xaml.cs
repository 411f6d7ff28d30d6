/*
 * Implements a presentation card that shows an image and optional overlay elements, and can step
 * through a list of items on a timer while it is active. Visibility and image properties write
 * directly to the named XAML elements. The hover handlers slide the info and delete buttons in and
 * out and make the down arrows bounce. setActive and setInactive switch the border style, show or
 * hide the progress bar, and start or stop the collection timer. Each timer tick advances
 * imagesCollectionPointer, whose setter recomputes ProgressValue and raises both PropertyChanged
 * and CollectionPointerChanged. Clone builds a second card from the same state and shares the same
 * item list with the original.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using Cursor = System.Windows.Input.Cursor;
using DragDropEffects = System.Windows.DragDropEffects;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileStream = System.IO.FileStream;
using GiveFeedbackEventArgs = System.Windows.GiveFeedbackEventArgs;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using TranslateTransform = System.Windows.Media.TranslateTransform;
using UserControl = System.Windows.Controls.UserControl;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for PresentationCard.xaml
    /// </summary>
    public partial class PresentationCard : UserControl
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the timer tick after each advance of the pointer, so listeners can react to
        /// the new position.
        /// </summary>
        public event EventHandler CollectionPointerChanged;
        public int PanelIndex;
        public string cardID = "";
        public string CardCaption = "";
        /// <summary>
        /// Within this class it is called only from the pointer setter, to announce that
        /// ProgressValue changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        ///    Public properties    ---------------------------------    Public properties    ///
        public ImageSource CardImage { get { return this.MainImage.Source; } set { this.MainImage.Source = value; } }

        public Visibility isRedLineVisible { get { return this.RedLine.Visibility; } set { this.RedLine.Visibility = value; } }
        public Visibility isSmallRedLineVisible { get { return this.SmallRedLine.Visibility; } set { this.SmallRedLine.Visibility = value; } }
        public Visibility isImagesCircleVisible { get { return this.ImagesCircular.Visibility; } set { this.ImagesCircular.Visibility = value; } }
        public Visibility isDeleteFromPresentationVisible { get { return this.bDeleteFromShowPresentation.Visibility; } set { this.bDeleteFromShowPresentation.Visibility = value; } }
        public bool isChecked { get { return (bool)this.CBox.IsChecked; } set { this.CBox.IsChecked = value; } }
        public Visibility isCheckBoxVisible { get { return this.CBox.Visibility; } set { this.CBox.Visibility = value; } }
        public Visibility isDownArrowVisible { get { return this.DownArrows.Visibility; } set { this.DownArrows.Visibility = value; } }

        private int _switchSeconds = 0;
        /// <summary>
        /// Holds the items that the timer steps through; its Count sets both how far the pointer
        /// may go and the size of each progress step.
        /// </summary>
        private System.Collections.ArrayList mImagesCollection = new System.Collections.ArrayList();
        /// <summary>
        /// This is a zero-based index into mImagesCollection; the timer only moves it forward.
        /// </summary>
        private int mImagesCollectionPointer = 0;
        /// <summary>
        /// These flags gate the hover animations. Changing them does not show or hide anything
        /// until the next mouse enter or leave.
        /// </summary>
        private bool mIsInfoButtonVisible = true;
        private bool mIsInfoButtonAlwaysVisible = false;
        private bool mIsDeleteButtonVisible = false;

        /// <summary>
        /// Setting this to false hides the button with Hidden, which keeps its layout space. While
        /// it is true, the hover handlers leave the info button alone.
        /// </summary>
        public bool isInfoButtonAlwaysVisible
        {
          set
          {
            mIsInfoButtonAlwaysVisible = value;
            if(value) this.bInfo.Visibility = Visibility.Visible;
            else this.bInfo.Visibility = Visibility.Hidden;
          }
          get
          {
            return mIsInfoButtonAlwaysVisible;
          }
        }
        /// <summary>
        /// Setting this only changes the flag; the info button appears on the next mouse enter, and
        /// only if the always-visible flag is off.
        /// </summary>
        public bool isInfoButtonVisible
        {
            set
            {
                this.mIsInfoButtonVisible = value;
            }
            get
            {
                return this.mIsInfoButtonVisible;
            }
        }
        /// <summary>
        /// Setting this only changes the flag; MainContainer_MouseEnter and
        /// MainContainer_MouseLeave read it to decide whether to animate bDelete.
        /// </summary>
        public bool isDeleteButtonVisible
        {
            set
            {
                this.mIsDeleteButtonVisible = value;
            }
            get
            {
                return this.mIsDeleteButtonVisible;
            }
        }

        private string mSoundFile = "";
        private string mIdToJump = "";
        private bool cardIsActive = false;
        private bool cardIsExpanded = false;

        public bool isActive { get { return this.cardIsActive; } }
        /// <summary>
        /// The arrows are drawn rotated by 270 degrees when expanded and by 0 when collapsed; the
        /// hover handlers temporarily override this rotation.
        /// </summary>
        public bool isExpanded
        {
            set
            {
                if (value)
                {
                    this.DownArrows.LayoutTransform = new RotateTransform(270);
                }
                else
                {
                    this.DownArrows.LayoutTransform = new RotateTransform(0);
                }
                this.cardIsExpanded = value;
            }
            get
            {
                return this.cardIsExpanded;
            }
        } 

        /// <summary>
        /// These type flags are stored here and copied by Clone; this class makes no other use of
        /// them.
        /// </summary>
        public bool cardIsFile {set { this.mIsFile = value; } get { return this.mIsFile; } }
        public bool cardIsHTML { set { this.mIsHTML = value; } get { return this.mIsHTML; } }
        public bool cardIsImage { set { this.mIsImage = value; } get { return this.mIsImage; } }
        public bool cardIsPdf { set { this.mIsPdf = value; } get { return this.mIsPdf; } }
        public bool cardIsVideo { set { this.mIsVideo = value; } get { return this.mIsVideo; } }
        private bool mIsFile=false;
        private bool mIsHTML = false;
        private bool mIsImage = false;
        private bool mIsPdf = false;
        private bool mIsVideo = false;

        private string mFullImageLink="";
        private int mIsScrollable = 0;
        public string fullImageURL { set { this.mFullImageLink = value; } get { return this.mFullImageLink; } }
        public string soundFileURI { set { this.mSoundFile = value; } get { return this.mSoundFile; } }
        public string idToJump { set { this.mIdToJump = value; } get { return this.mIdToJump; } }
        public int isScrollable { set { this.mIsScrollable = value; } get { return this.mIsScrollable; } }


        /// <summary>
        /// Each positive value creates a new timer and adds a Tick handler. A timer made by an
        /// earlier set is stopped first, so it does not keep ticking.
        /// </summary>
        public int SwitchSeconds
        {
            get { return this._switchSeconds; }
            // The old timer is stopped before it is replaced, because it keeps its own Tick
            // subscription and would otherwise keep ticking next to the new one.
            set
            {
                this.collectionTimer?.Stop();
                this._switchSeconds = value;
                // When the value is zero or negative, no new timer is created; the old, now
                // stopped timer stays referenced but is never started again, because setActive
                // checks _switchSeconds first.
                if (value > 0)
                {
                    this.collectionTimer = new DispatcherTimer();
                    // For example, a value of 5 gives one tick every five seconds while the card
                    // is active.
                    this.collectionTimer.Interval = TimeSpan.FromSeconds(value);
                    this.collectionTimer.Tick += CollectionTimer_Tick;
                }
            }
        }
        /// <summary>
        /// This stays null until SwitchSeconds is set to a positive value, which is why setActive
        /// and setInactive only touch it when _switchSeconds is above zero.
        /// </summary>
        DispatcherTimer collectionTimer;


        /// <summary>
        /// Replacing the list does not reset the pointer or the progress bar; they update on the
        /// next pointer set or setActive.
        /// </summary>
        public System.Collections.ArrayList imagesCollection { set { this.mImagesCollection = value; } get { return this.mImagesCollection; } }

        /// <summary>
        /// The setter converts the zero-based pointer into a one-based position and shows it as a
        /// percentage. For example, pointer 0 with 4 items gives 1*100/4 = 25, and pointer 3 gives
        /// 100.
        /// </summary>
        public int imagesCollectionPointer { set {
                this.mImagesCollectionPointer = value;
                int pointerOnUserSide;
                // A negative pointer is shown as the first position, so progress is never zero or
                // negative while items exist.
                if (value < 0)
                {
                    pointerOnUserSide = 1;
                }
                else
                {
                    pointerOnUserSide= value+1;
                }
                // Integer division truncates, so with 3 items the steps are 33, 66 and 100. An
                // empty list gives 0 instead of dividing by zero.
                if (this.mImagesCollection.Count > 0) this.ProgressValue = (pointerOnUserSide * 100) / this.mImagesCollection.Count;
                else this.ProgressValue = 0;
                OnPropertyChanged("ProgressValue");
            }
            get { return this.mImagesCollectionPointer; } }

        /// <summary>
        /// The value is stored only in the progress bar, so reading it returns whatever the bar
        /// currently holds.
        /// </summary>
        public double ProgressValue { get { return this.CollectionProgressBar.Value;  } set { this.CollectionProgressBar.Value = value; } }

        ///    Events    ---------------------------------    Events    ///

        public event RoutedEventHandler InfoButtonClick;
        public event RoutedEventHandler DeleteButtonClick;
        public event RoutedEventHandler DeleteFromShowPresentation;
        public event RoutedEventHandler ArrowDownClick;
        public event RoutedEventHandler CheckedChanged;
        /// <summary>
        /// Builds a new card and copies the visual flags, type flags, links and margin onto it.
        /// PanelIndex, CardCaption, SwitchSeconds, isExpanded and event subscriptions are not
        /// copied, so the clone has no timer and raises events to no one until it is wired up.
        /// </summary>
        public PresentationCard Clone()
        {
            PresentationCard nInstance = new PresentationCard();

            nInstance.cardID = this.cardID;

            // The image is cloned, so changes to the copy's ImageSource do not affect the original
            // card.
            nInstance.CardImage = this.CardImage.Clone();

            nInstance.isRedLineVisible = this.isRedLineVisible;
            nInstance.isSmallRedLineVisible = this.isSmallRedLineVisible;
            nInstance.isImagesCircleVisible = this.isImagesCircleVisible;
            nInstance.isChecked = this.isChecked;
            nInstance.isCheckBoxVisible = this.isCheckBoxVisible;
            nInstance.isDownArrowVisible = this.isDownArrowVisible;
            // The always-visible flag is copied through its setter, which also sets the clone's
            // bInfo visibility to Visible or Hidden.
            nInstance.isInfoButtonAlwaysVisible = this.isInfoButtonAlwaysVisible;
            nInstance.isInfoButtonVisible = this.isInfoButtonVisible;
            nInstance.isDeleteButtonVisible = this.isDeleteButtonVisible;
            // The clone uses the original's rendered ActualWidth as a fixed Width, so it matches
            // the size on screen rather than any layout setting.
            nInstance.Width = this.ActualWidth;

            nInstance.cardIsHTML = this.cardIsHTML;
            nInstance.cardIsFile = this.cardIsFile;
            nInstance.cardIsImage = this.cardIsImage;
            nInstance.cardIsPdf = this.cardIsPdf;
            nInstance.cardIsVideo = this.cardIsVideo;

            nInstance.fullImageURL = this.fullImageURL;
            // Only the reference is copied, so both cards step through one shared ArrayList
            // instance.
            nInstance.mImagesCollection = this.imagesCollection;
            // The field is written directly, which bypasses the setter; the clone's progress bar
            // is therefore not recomputed here, and setActive below sets it to the first step.
            nInstance.mImagesCollectionPointer = this.imagesCollectionPointer;
            nInstance.soundFileURI = this.mSoundFile;
            nInstance.idToJump = this.mIdToJump;
            nInstance.isScrollable = this.mIsScrollable;


            nInstance.Margin = this.Margin;

            Binding bind = new Binding();

            // Height is bound to the first StackPanel ancestor, so the clone is sized by wherever
            // it is placed rather than by the original's height.
            bind.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(StackPanel), 1);
            bind.Path = new PropertyPath("ActualHeight-20");
            nInstance.SetBinding(PresentationCard.HeightProperty, bind);

            // Activation is repeated on the clone so that it gets the active border and progress
            // bar; since SwitchSeconds was not copied, no timer starts.
            if (this.isActive) nInstance.setActive();

            return nInstance;
        }

        /// <summary>
        /// Cached drag cursor, built on the first Copy feedback and reused for later drags.
        /// </summary>
        private Cursor customCursor = null;
        ///       Constructors     ------------------    Constructors   ///
        public PresentationCard()
        {
            InitializeComponent();

            this.Loaded += PresentationCard_Loaded;
        }

        private void PresentationCard_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The pointer advances one step per tick through the property setter, so progress and
        /// notifications update; once it reaches the last item the timer stops, and the pointer
        /// does not wrap around.
        /// </summary>
        private void CollectionTimer_Tick(object sender, EventArgs e)
        {
            // For example, with 4 items the ticks move the pointer 0 to 1, 1 to 2 and 2 to 3, and
            // the fourth tick stops the timer.
            if (this.imagesCollectionPointer < this.mImagesCollection.Count-1)
            {
                this.imagesCollectionPointer++;
                CollectionPointerChanged?.Invoke(this, EventArgs.Empty);
            }
            else this.collectionTimer.Stop();
        }

        /// <summary>
        /// Each hover builds fresh animations and transforms, so a repeated enter restarts from the
        /// start values instead of continuing a previous run.
        /// </summary>
        private void MainContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            // The info button is animated only when it is enabled and not pinned; a pinned button
            // is left at full visibility.
            if (this.mIsInfoButtonVisible && !this.mIsInfoButtonAlwaysVisible)
            {
                this.bInfo.Visibility = Visibility.Visible;
                DoubleAnimation buttonAnimation = new DoubleAnimation();
                buttonAnimation.From = 0;
                buttonAnimation.To = 1;
                // Fade in from 0 to 1 over 0.1 seconds, running alongside the slide below.
                buttonAnimation.Duration = TimeSpan.FromSeconds(0.1);

                DoubleAnimation buttonSlideAnimation = new DoubleAnimation();
                buttonSlideAnimation.From = -36;
                buttonSlideAnimation.To = 0;
                buttonSlideAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

                // The transform starts at -36, the animation's start value, so the button does not
                // appear briefly at 0 before the slide begins.
                TranslateTransform buttonTransform = new TranslateTransform();
                buttonTransform.X = -36;
                buttonTransform.Y = 0;

                this.bInfo.RenderTransform = buttonTransform;

                this.bInfo.BeginAnimation(Button.OpacityProperty, buttonAnimation);
                this.bInfo.RenderTransform.BeginAnimation(TranslateTransform.XProperty, buttonSlideAnimation);
            }

            // The delete button mirrors the info button and slides in from +36, the opposite side.
            if (this.mIsDeleteButtonVisible)
            {
                this.bDelete.Visibility = Visibility.Visible;

                DoubleAnimation deleteAnimation = new DoubleAnimation();
                deleteAnimation.From = 0;
                deleteAnimation.To = 1;
                deleteAnimation.Duration = TimeSpan.FromSeconds(0.1);

                DoubleAnimation deleteSlideAnimation = new DoubleAnimation();
                deleteSlideAnimation.From = 36;
                deleteSlideAnimation.To = 0;
                deleteSlideAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

                TranslateTransform deleteTransform = new TranslateTransform();
                deleteTransform.X = 36;
                deleteTransform.Y = 0;

                this.bDelete.RenderTransform = deleteTransform;

                this.bDelete.BeginAnimation(Button.OpacityProperty, deleteAnimation);
                this.bDelete.RenderTransform.BeginAnimation(TranslateTransform.XProperty, deleteSlideAnimation);
            }

            // The arrows bounce 4 pixels down and back in a 0.25-second cycle for as long as the
            // mouse stays over the card.
            if (this.DownArrows.Visibility == Visibility.Visible)
            {
                DoubleAnimation downArrowsBounceAnimation = new DoubleAnimation();
                downArrowsBounceAnimation.From = 0;
                downArrowsBounceAnimation.To = 4;
                downArrowsBounceAnimation.AutoReverse = true;
                downArrowsBounceAnimation.RepeatBehavior = RepeatBehavior.Forever;
                downArrowsBounceAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.25));

                TranslateTransform downArrowsTransform = new TranslateTransform();
                downArrowsTransform.X = 0;
                downArrowsTransform.Y = 0;

                this.DownArrows.RenderTransform = downArrowsTransform;
                // While the card is expanded, the arrows are turned to 180 degrees during hover;
                // MainContainer_MouseLeave puts them back to 270.
                if (this.cardIsExpanded)
                    this.DownArrows.LayoutTransform = new RotateTransform(180);

                this.DownArrows.RenderTransform.BeginAnimation(TranslateTransform.YProperty, downArrowsBounceAnimation);
            }


        }

        /// <summary>
        /// Marks the card active with a 3-pixel border and the active brush, and records the state
        /// that isActive returns.
        /// </summary>
        public void setActive()
        {
            MainBorder.BorderThickness = new Thickness(3);
            MainBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 197, 21, 59));
            this.cardIsActive = true;

            // The progress bar is shown only when there are items; otherwise it is collapsed and
            // reset, and the timer is not started.
            if (this.mImagesCollection != null && this.mImagesCollection.Count > 0)
            {
                this.CollectionProgressBar.Visibility = Visibility.Visible;
                // This shows the first step whatever the current pointer is; for example, 3 items
                // give 100/3 = 33 by integer division.
                this.ProgressValue = 100 / this.mImagesCollection.Count;
                // The timer starts only when SwitchSeconds is positive, which guarantees that
                // collectionTimer was created by the SwitchSeconds setter.
                if(_switchSeconds>0)
                    this.collectionTimer.Start();
            }
            else
            {
                this.CollectionProgressBar.Visibility = Visibility.Collapsed;
                this.ProgressValue = 0;
            }
            
            
        }

        /// <summary>
        /// Restores the 1-pixel inactive border, hides and zeroes the progress bar and stops the
        /// timer. The pointer is not reset, so a later activation continues from the same item.
        /// </summary>
        public void setInactive()
        {
            MainBorder.BorderThickness = new Thickness(1);
            MainBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 23, 53, 63));
            this.cardIsActive = false;

            this.CollectionProgressBar.Visibility = Visibility.Collapsed;
            this.ProgressValue = 0;

            if (_switchSeconds > 0)
                this.collectionTimer.Stop();
        }

        /// <summary>
        /// The buttons fade to 0 and slide out but keep Visibility.Visible. A WPF animation holds
        /// its end value by default, so they stay invisible until the next enter.
        /// </summary>
        private void MainContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.mIsInfoButtonVisible && !this.mIsInfoButtonAlwaysVisible)
            {
                DoubleAnimation buttonAnimation = new DoubleAnimation();
                buttonAnimation.From = 1;
                buttonAnimation.To = 0;
                buttonAnimation.Duration = TimeSpan.FromSeconds(0.1);

                DoubleAnimation buttonSlideAnimation = new DoubleAnimation();
                buttonSlideAnimation.From = 0;
                buttonSlideAnimation.To = -36;
                buttonSlideAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

                TranslateTransform buttonTransform = new TranslateTransform();
                buttonTransform.X = 0;
                buttonTransform.Y = 0;

                // A new transform at 0 replaces whichever one MainContainer_MouseEnter left in
                // place, and the slide-out animates it toward the edge.
                this.bInfo.RenderTransform = buttonTransform;

                this.bInfo.BeginAnimation(Button.OpacityProperty, buttonAnimation);
                this.bInfo.RenderTransform.BeginAnimation(TranslateTransform.XProperty, buttonSlideAnimation);
            }

            // The delete button slides back out toward +36, mirroring the info button.
            if (this.mIsDeleteButtonVisible)
            {
                DoubleAnimation deleteAnimation = new DoubleAnimation();
                deleteAnimation.From = 1;
                deleteAnimation.To = 0;
                deleteAnimation.Duration = TimeSpan.FromSeconds(0.1);

                DoubleAnimation deleteSlideAnimation = new DoubleAnimation();
                deleteSlideAnimation.From = 0;
                deleteSlideAnimation.To = 36;
                deleteSlideAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));

                TranslateTransform deleteTransform = new TranslateTransform();
                deleteTransform.X = 0;
                deleteTransform.Y = 0;

                this.bDelete.RenderTransform = deleteTransform;

                this.bDelete.BeginAnimation(Button.OpacityProperty, deleteAnimation);
                this.bDelete.RenderTransform.BeginAnimation(TranslateTransform.XProperty, deleteSlideAnimation);
            }

            if (this.DownArrows.Visibility == Visibility.Visible)
            {
                // Passing null removes the bounce animation, so the Y offset returns to the
                // transform's base value of 0.
                this.DownArrows.RenderTransform.BeginAnimation(TranslateTransform.YProperty, null);

                // This restores the expanded rotation of 270 degrees that MainContainer_MouseEnter
                // replaced with 180.
                if (this.cardIsExpanded)
                    this.DownArrows.LayoutTransform = new RotateTransform(270);
            }
        }

        /// <summary>
        /// Wraps a GDI bitmap in a WPF Image through its HBITMAP handle. On any exception it shows
        /// the message in a MessageBox and returns null.
        /// </summary>
        private Image ConvertDrawingImageToWPFImage(System.Drawing.Bitmap bmp)
        {
            try
            {
                Image retVal = new Image();
                // GetHbitmap creates a new GDI bitmap handle, which CreateBitmapSourceFromHBitmap
                // reads to build the BitmapSource.
                IntPtr hBitmap = bmp.GetHbitmap();
                retVal.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return retVal;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gives drag feedback: during a Copy drag the cursor becomes the card image, and every
        /// other effect falls back to the default cursors.
        /// </summary>
        private void UserControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                if (e.Effects == DragDropEffects.Copy)
                {
                    // The cursor is built once from MainImage, sized to the card's Width and
                    // Height, and then cached in customCursor.
                    if (this.customCursor == null)
                    {
                        Image img = new Image();
                        img.Source = this.MainImage.Source;
                        img.Width = this.Width;
                        img.Height = this.Height;
                        this.customCursor = CursorHelper.CreateCursor(img);
                    }
                    // If the helper returned null, the default cursors stay in use because
                    // UseDefaultCursors is left unchanged.
                    if (this.customCursor != null)
                    {
                        e.UseDefaultCursors = false;
                        Mouse.SetCursor(this.customCursor);
                    }
                }
                else
                    e.UseDefaultCursors = true;
            }
            catch (Exception ex)
            {
                // After any failure the message is shown and the default cursors are restored, so
                // the drag can still go on.
                System.Windows.MessageBox.Show(ex.Message + " - " + ex.Data.ToString());
                e.UseDefaultCursors = true;
            }
            // The event is marked handled on every path, including the error path.
            e.Handled = true;
        }



        ///      Events scope        -----------------   Events Scope    ///
        private void bInfo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each button handler raises its event with the card as sender and a fresh
            // RoutedEventArgs, so subscribers can tell which card was clicked.
            InfoButtonClick?.Invoke(this, new RoutedEventArgs());
        }

        private void bDelete_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DeleteButtonClick?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Raises ArrowDownClick first and then sets the info button's visibility back to the value
        /// stored in mPreviouseInfoButtonState.
        /// </summary>
        private void bArrowDown_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ArrowDownClick?.Invoke(this, new RoutedEventArgs());

            this.bInfo.Visibility = this.mPreviouseInfoButtonState;
        }

        Visibility mPreviouseInfoButtonState;

        /// <summary>
        /// Raises CheckedChanged; subscribers read isChecked to get the new state.
        /// </summary>
        private void CBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckedChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void BDeleteFromShowPresentation_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DeleteFromShowPresentation?.Invoke(this, new RoutedEventArgs());
        }
    }
}
