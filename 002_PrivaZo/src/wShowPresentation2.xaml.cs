/*
 * Runs a second-screen presentation window that mirrors a shared DC_Canvas data context. It shows
 * the active card's image, video, PDF or HTML page, keeps a horizontally scrolling strip of cards,
 * and lets the presenter draw rectangles, ellipses, arrows, freehand strokes and text over the
 * image. State moves both ways through the context: local actions set signalOwner to "second"
 * before writing a property, and dcc_PropertyChanged replays the other side's changes, dividing
 * coordinates by the ratio of the two canvas sizes. A shape is drawn bare while the mouse moves,
 * then wrapped in a ContentControl named "uc_" plus the shape name, so later move, resize, rotate
 * and erase messages can find it by name. The strip holds light ucMyBorder placeholders that
 * LazyLoadPresentationCard swaps for full PresentationCards only while they are visible, and
 * Window_Loaded must assign dataContext before most handlers can work.
 */
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using Dsafa.WpfColorPicker;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;
using Path = System.Windows.Shapes.Path;
using Cursors = System.Windows.Input.Cursors;
using Control = System.Windows.Controls.Control;

namespace PrivaZo
{
    /// <summary>
    /// Interaction logic for wShowPresentation2.xaml
    /// </summary>
    public partial class wShowPresentation2 : Window
    {
       
        /// <summary>
        /// Window state saved on entering full screen. On leaving it only the state is read back;
        /// style and resize mode are set to fixed values.
        /// </summary>
        private WindowState mWindowState;
        private WindowStyle mWindowStyle;
        private ResizeMode mResizeMode;

        /// <summary>
        /// Starts true, so the first click on the full-screen button flips it to false and takes
        /// the restore branch.
        /// </summary>
        bool isFullScreen = true;

        /// <summary>
        /// Mirrors the player's mute state; the two brushes and the two geometry strings below
        /// repaint the sound button for each state.
        /// </summary>
        bool soundOn = true;
        Brush soundOnBrush;
        Brush soundOffBrush;

        /// <summary>
        /// Geometry markup that bSoundOnOff_PreviewMouseLeftButtonUp parses into the sound button's
        /// icon while sound is on; the next string is used while it is off.
        /// </summary>
        string soundOnIcon = "M215.03 71.05L126.06 160H24c-13.26 0-24 10.74-24 24v144c0 13.25 10.74 24 24 24h102.06l88.97 88.95c15.03 15.03 40.97 4.47 40.97-16.97V88.02c0-21.46-25.96-31.98-40.97-16.97zm233.32-51.08c-11.17-7.33-26.18-4.24-33.51 6.95-7.34 11.17-4.22 26.18 6.95 33.51 66.27 43.49 105.82 116.6 105.82 195.58 0 78.98-39.55 152.09-105.82 195.58-11.17 7.32-14.29 22.34-6.95 33.5 7.04 10.71 21.930 14.56 33.51 6.95C528.27 439.58 576 351.33 576 256S528.27 72.43 448.35 19.97zM480 256c0-63.53-32.06-121.94-85.77-156.24-11.19-7.14-26.03-3.82-33.12 7.46s-3.78 26.21 7.41 33.36C408.27 165.97 432 209.11 432 256s-23.73 90.03-63.48 115.42c-11.19 7.14-14.5 22.07-7.41 33.36 6.51 10.36 21.12 15.14 33.12 7.46C447.94 377.94 480 319.54 480 256zm-141.77-76.87c-11.58-6.33-26.19-2.16-32.61 9.45-6.39 11.61-2.16 26.2 9.45 32.61C327.98 228.28 336 241.63 336 256c0 14.38-8.02 27.72-20.92 34.81-11.61 6.41-15.84 21-9.45 32.61 6.43 11.66 21.05 15.8 32.61 9.45 28.23-15.55 45.770-45 45.77-76.88s-17.54-61.32-45.78-76.86z";
        string soundOffIcon = "M215.03,71.05L126.06,160 24,160C10.74,160,0,170.74,0,184L0,328C0,341.25,10.74,352,24,352L126.06,352 215.03,440.95C230.06,455.98,256,445.42,256,423.98L256,88.02C256,66.56,230.04,56.04,215.03,71.05z M461.64,256L507.28,210.36C513.58,204.06,513.58,193.84,507.28,187.54L484.46,164.72C478.16,158.42,467.94,158.42,461.64,164.72L416,210.36 370.36,164.72C364.06,158.42,353.84,158.42,347.54,164.72L324.72,187.54C318.42,193.84,318.42,204.06,324.72,210.36L370.36,256 324.73,301.63C318.43,307.93,318.43,318.15,324.73,324.45L347.55,347.27C353.85,353.57,364.07,353.57,370.37,347.27L416,301.64 461.64,347.28C467.94,353.58,478.16,353.58,484.46,347.28L507.28,324.46C513.58,318.16,513.58,307.94,507.28,301.64L461.64,256z";

        /// <summary>
        /// Position of the active card in CardList.Children. Placeholders and real cards both
        /// count, so this is a slot index in the strip, not an index among real cards.
        /// </summary>
        int cardCurrentActiveIndex = 0;
        /// <summary>
        /// Strip height restored when the card list is shown again after being hidden; 130 is also
        /// the height at which cards get the narrow 190 width.
        /// </summary>
        double lastCardListHeight = 130;
        /// <summary>
        /// True while the canvas is in drawing mode. canvas_MouseDown draws nothing without it, and
        /// MainZone clicks do not change cards while it is set.
        /// </summary>
        bool isCanvasActivated = false;

        /// <summary>
        /// Write-only shortcut that replaces the main image source.
        /// </summary>
        public System.Windows.Media.ImageSource setMainImage { set { MainImage.Source = value; } }

        /// <summary>
        /// The tool button currently in force. Most handlers branch on its Name ("drwBrush",
        /// "drwSelect", "drwRectangle" and so on) rather than on the reference.
        /// </summary>
        ucTristateButtonWithIcon lastSelectedBrush;
        System.Windows.Media.Color lastSelectedColor;
        /// <summary>
        /// Shapes under construction, or copies of the other screen's shapes being mirrored.
        /// canvas_MouseUp sets them back to null so the next drag starts a new shape.
        /// </summary>
        Ellipse elip = null;
        Rectangle rect = null;
        ArrowLine arrow = null;
        /// <summary>
        /// Drag-and-drop state for reordering the card strip: pressed, drag started, and the button
        /// colour that decides the touch panning mode.
        /// </summary>
        bool _isDown;
        bool _isDragging;
        bool dragButtonGreen = true;
        /// <summary>
        /// Set when the strip scrolls while a touch is down, so the following mouse-up can be
        /// swallowed by Window_PreviewMouseLeftButtonUp.
        /// </summary>
        bool _isScrolled = false;
        bool _isTouchDown = false;
        System.Windows.Point _startPoint;
        /// <summary>
        /// The freehand stroke being drawn and its figure; in mirror mode they hold the latest copy
        /// received from the other screen.
        /// </summary>
        Path currentPath = null;
        PathFigure brush = null;
        TextBox tb = null;
        PresentationCard _realDragSource = null;
        PresentationCard _dummyDragSource = new PresentationCard();
        /// <summary>
        /// The wrapped drawing item last selected or finished; drwErase removes it and
        /// TbDC_TextChanged resizes it.
        /// </summary>
        ContentControl lastControlSelected = null;
        bool DrawingOnOff_FromContext = false;
        bool callFromContext = false;
        bool isVideoPlaying = false;
        /// <summary>
        /// False for HTML and PDF cards, so clicks inside a web page or document do not flip cards.
        /// </summary>
        bool isClickToChangeActive = true;
        /// <summary>
        /// While the user drags on the progress bar, videoTimer_Tick stops writing the playback
        /// position into it.
        /// </summary>
        bool pbIsDragging = false;
        /// <summary>
        /// Ensures only one deferred replay is queued by dcc_PropertyChanged while the canvas has
        /// no size.
        /// </summary>
        bool _drawSyncRetryPending = false;
        /// <summary>
        /// Shared context with the other screen; assigned in Window_Loaded,
        /// setCardCurrentActiveIndex and bLoadCanvas.
        /// </summary>
        DC_Canvas dataContext;
        /// <summary>
        /// Point where the current drag started; rectangles, ellipses and arrows span from here to
        /// the mouse.
        /// </summary>
        System.Windows.Point anchorPoint;

        /// <summary>
        /// Walks the visual tree depth-first and yields each descendant of type T before that
        /// descendant's own children, so nested matches are returned too. A null root yields
        /// nothing. The sequence is lazy and reads children as it goes.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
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

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Strip slot the dragged card occupied last; sp_DragEnter compares against it to move a
        /// card only when the cursor enters a different slot.
        /// </summary>
        int _startIndexOfDragElement;
        /// <summary>
        /// Width per character of the longest line and height per text line, measured from a text
        /// wrapper's size when editing begins. Example: a 300-wide wrapper whose longest line has
        /// 10 characters gives 30, so a 12-character line later widens it to 360.
        /// </summary>
        double ContentControlWidthStep;
        double ContentControlHeightStep;
        /// <summary>
        /// Longest line length seen last, so the wrapper width is recomputed only when that length
        /// changes.
        /// </summary>
        int TextBoxLastLongestLength;

        /// <summary>
        /// Exchanges the two referenced variables through a temporary.
        /// </summary>
        private static void Swap<T>(ref T x, ref T y)
        {
            T tmp = y;
            y = x;
            x = tmp;
        }

        /// <summary>
        /// Copies an element by writing it to XAML and reading it back, giving this window its own
        /// instance; a WPF element cannot sit in two visual trees. Only what XamlWriter serializes
        /// survives the copy, so event handlers are not carried over.
        /// </summary>
        private FrameworkElement Clone(FrameworkElement e)
        {
            // serialize to xml
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(System.Windows.Markup.XamlWriter.Save(e));

            // return new object from xml
            return (FrameworkElement)System.Windows.Markup.XamlReader.Load(new XmlNodeReader(doc));
        }
       
        /// <summary>
        /// One-shot timer that hides the video progress bar three seconds after the last mouse
        /// movement; VideoProgressHider_Tick stops it.
        /// </summary>
        DispatcherTimer VideoProgressHider = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public wShowPresentation2()
        {
            InitializeComponent();



            // Turns on the WPF pointer-based touch and stylus input switch for the process.
            AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
            // Green and red fills for the sound button in its on and off states.
            soundOnBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 33, 186, 69));
            soundOffBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 197, 21, 59));

            // The freehand brush is the default tool.
            lastSelectedBrush = drwBrush;
            // Reads the swatch's current colour channel by channel and rebuilds it as the initial
            // drawing colour, so the first stroke matches the swatch defined in XAML.
            byte a = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).A;
            byte g = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).G;
            byte r = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).R;
            byte b = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).B;
            lastSelectedColor = System.Windows.Media.Color.FromArgb(a, r, g, b);

            // Canvas resizes rescale every drawing item and publish the new size; state changes
            // recenter the window; browser navigation is forwarded to the other screen.
            drawCanvas.SizeChanged += DrawCanvas_SizeChanged;
            StateChanged += WShowPresentation2_StateChanged;
            wbMainHTML.AddressChanged += WbMainHTML_AddressChanged;


        }

        /// <summary>
        /// Forwards each browser navigation to the other screen. Because signalOwner is "second",
        /// this window's own dcc_PropertyChanged ignores the echo and does not navigate again.
        /// </summary>
        private void WbMainHTML_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            dataContext.browserURL = e.NewValue.ToString();
            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("browserURLChanged");
        }

        /// <summary>
        /// After any state change, waits half a second on a worker thread, then returns to the UI
        /// thread to size the window to 1200 by 900 and center it on a chosen screen.
        /// </summary>
        private void WShowPresentation2_StateChanged(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                Thread.Sleep(500);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    System.Windows.Forms.Screen s;

                    // With one monitor that monitor is used. With more, the screen holding the
                    // window is compared with the first screen: if they match the second screen is
                    // used, otherwise the first, so the window moves to a screen other than its
                    // current one.
                    if (System.Windows.Forms.Screen.AllScreens.Length == 1)
                    {
                        s = System.Windows.Forms.Screen.AllScreens[0];
                    }
                    else
                    {
                        var other_screen = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height));
                        var primary_screen = System.Windows.Forms.Screen.AllScreens[0];

                        if (other_screen.WorkingArea == primary_screen.WorkingArea)
                            s = System.Windows.Forms.Screen.AllScreens[1];
                        else
                            s = primary_screen;
                    }

                    System.Drawing.Rectangle mW = s.WorkingArea;
                    this.Width = 1200;
                    this.Height = 900;
                    // Centering example: a working area at 0,0 of 1920 by 1040 gives Top = 520 -
                    // 450 = 70 and Left = 960 - 600 = 360.
                    this.Top = mW.Top + mW.Height / 2 - this.Height / 2;
                    this.Left = mW.Left + mW.Width / 2 - this.Width / 2;


                }));
            });

            // Runs at once, before the delayed recenter: in the normal state a window whose top is
            // above the screen edge is pulled down to 0.
            if (this.WindowState != WindowState.Minimized && this.WindowState != WindowState.Maximized)
            {
                if (this.Top < 0)
                {
                    this.Top = 0;
                }
            }
        }

        /// <summary>
        /// Keeps drawing items in proportion to the canvas and tells the other screen this canvas's
        /// new size, which it needs to compute coordinate ratios.
        /// </summary>
        private void DrawCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resizeCanvasChilds(e.PreviousSize, e.NewSize);
            // dataContext is only assigned in Window_Loaded; a size change before that cannot
            // publish, and the empty catch drops the attempt.
            try
            {
                dataContext.miSecondScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
            }
            catch
            { }
        }

        /// <summary>
        /// Scales the position and size of each canvas child by new size over old size. Example:
        /// 800x600 growing to 1200x900 gives 1.5 on both axes, so an item at left 100 and 40 wide
        /// moves to left 150 and becomes 60 wide.
        /// </summary>
        private void resizeCanvasChilds(Size oldSize, Size newSize)
        {
            double deltaX = newSize.Width / oldSize.Width;
            double deltaY = newSize.Height / oldSize.Height;
            foreach (UIElement ue in drawCanvas.Children)
            {
                // Each child has its own try, so one that cannot be scaled is logged and the rest
                // are still processed.
                try
                {
                    // A bare Image is replaced by a ContentControl of the same size and position
                    // holding the image, the same wrapper form the drawing code gives finished
                    // strokes. The image then stretches to fill it and ignores hits so the wrapper
                    // receives the clicks.
                    if (ue.GetType() == typeof(Image))
                    {
                        Image e = (Image)ue;
                        ContentControl cc = new ContentControl();
                        cc.Width = e.Width;
                        cc.Height = e.Height;
                        Canvas.SetTop(cc, Canvas.GetTop(e));
                        Canvas.SetLeft(cc, Canvas.GetLeft(e));

                        drawCanvas.Children.Remove(e);
                        e.IsHitTestVisible = false;
                        e.Width = double.NaN;
                        e.Height = double.NaN;
                        e.Stretch = Stretch.Fill;


                        cc.Content = e;
                        cc.Name = "uc_" + e.Name;

                        drawCanvas.Children.Add(cc);
                    }

                    // Paths are scaled directly; every other child is scaled as a ContentControl
                    // wrapper.
                    if (ue.GetType() == typeof(System.Windows.Shapes.Path))
                    {
                        Path e = ue as Path;
                        e.Width = e.Width * deltaX;
                        e.Height = e.Height * deltaY;
                        double t = Canvas.GetTop(ue);
                        double l = Canvas.GetLeft(ue);
                        Canvas.SetTop(ue, t * deltaY);
                        Canvas.SetLeft(ue, l * deltaX);
                    }
                    else
                    {
                        ContentControl e = ue as ContentControl;
                        e.Width = e.Width * deltaX;
                        e.Height = e.Height * deltaY;
                        double t = Canvas.GetTop(ue);
                        double l = Canvas.GetLeft(ue);
                        Canvas.SetTop(ue, t * deltaY);
                        Canvas.SetLeft(ue, l * deltaX);
                    }
                }
                catch (Exception ex)
                {
                    Globals.SaveErrorToFile(ex);
                }

            }
        }

        /// <summary>
        /// Builds a placeholder strip slot that carries only a card id. Its height is the strip
        /// height minus 24 and its width follows a fixed aspect ratio: a 130-high strip gives 106
        /// by about 186.5. It uses the same margin as real cards so swapping one for the other
        /// keeps the layout.
        /// </summary>
        private ucMyBorder getFakeCard(string cardID)
        {
            ucMyBorder ucmb = new ucMyBorder();
            ucmb.cardID = cardID;
            ucmb.Height = CardList.ActualHeight - 24;
            ucmb.Width = ucmb.Height * 1.759259259259259;
            ucmb.Margin = new Thickness(5, 12, 5, 10);

            return ucmb;
        }


        /// <summary>
        /// Rebuilds the strip from the other screen's stack panel as placeholders only. Each source
        /// entry, real card or placeholder, contributes its cardID, and LazyLoadPresentationCard
        /// later turns the visible slots into real cards.
        /// </summary>
        private void addPresentationCards()
        {
            CardList.Children.Clear();

            string sCardID = "";
            foreach (FrameworkElement fe in dataContext.stackPanel.Children)
            {
                if (fe.GetType() == typeof(PresentationCard))
                    sCardID = (fe as PresentationCard).cardID;
                else
                    sCardID = (fe as ucMyBorder).cardID;

                ucMyBorder ucmb;

                ucmb = getFakeCard(sCardID);

                // Width follows the strip size: 190 when the strip is at its 130 height or hidden
                // (0), 290 when expanded.
                if (rdBottomSlider.ActualHeight == 130 || rdBottomSlider.ActualHeight == 0)
                {
                    ucmb.Width = 190;
                }
                else
                {
                    ucmb.Width = 290;
                }

                CardList.Children.Add(ucmb);

            }
            // Hooks click and info handlers on any real cards found under the strip.
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(CardList))
            {
                pc.PreviewMouseLeftButtonUp += PresentationCard_Click;
                pc.InfoButtonClick += PresentationCard_InfoButtonClick;
            }
        }

        /// <summary>
        /// Entry point for other code to set the active slot. It re-reads the context and switches
        /// using the previous index and click flag stored there.
        /// </summary>
        public void setCardCurrentActiveIndex(int index)
        {
            this.cardCurrentActiveIndex = index;

            dataContext = this.DataContext as DC_Canvas;
            callFromContext = true;
            ChangeCurrentActiveCard(dataContext.cardPrevIndex, cardCurrentActiveIndex, dataContext.isCardClicked);
        }

        /// <summary>
        /// Runs after Loaded, so dataContext is already set. Starts the half-second progress timer,
        /// applies the context's active card, and restores the drawing toggle and canvas mode from
        /// the context.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            videoTimer = new DispatcherTimer();
            videoTimer.Interval = System.TimeSpan.FromSeconds(.5);
            videoTimer.Tick += videoTimer_Tick;
            videoTimer.Start();
            
            this.cardCurrentActiveIndex = dataContext.cardActiveIndex;
            callFromContext = true;
            ChangeCurrentActiveCard(dataContext.cardPrevIndex, cardCurrentActiveIndex, dataContext.isCardClicked);

            DrawingOnOff.isActive = dataContext.buttonDrawingIsActive;
            isCanvasActivated = dataContext.isCanvasActivated;
            ActivateDisactivateCanvasForDraw();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the shared DPI scaling to this window.
            Globals.UpdateScale(this, dpiScaleTransform);

            // Manual mode lets the Play, Pause and Stop calls in this file control playback.
            meVideoPlayer.LoadedBehavior = MediaState.Manual;
            SaveMainImage.OkClick += SaveMainImage_OkClick;
            dataContext = this.DataContext as DC_Canvas;
            // Publishes this canvas size right away so the other screen can compute ratios before
            // the first resize.
            dataContext.miSecondScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);

            // The clock shows only when the global setting is 1.
            blTimer.Visibility = Globals.isShowClock == 1 ? Visibility.Visible : Visibility.Collapsed;
            lTimer.Content = dataContext.DCTimer;

            // The strip is built before subscribing to the context, so card messages never reach
            // an empty strip.
            addPresentationCards();
            dataContext.PropertyChanged += dcc_PropertyChanged;
            // A drawing handed over in this temporary file, relative to the working directory, is
            // loaded once and then deleted so it is not applied again.
            if (File.Exists("Temp/forsecondscreen.xml"))
            {
                bLoadCanvas("Temp/forsecondscreen.xml");
                File.Delete("Temp/forsecondscreen.xml");
            }
            // Defaults restored when leaving full screen for the first time.
            mWindowState = WindowState.Maximized;
            mWindowStyle = WindowStyle.SingleBorderWindow;
            mResizeMode = ResizeMode.CanResize;
            Globals.setControlPosition(VideoControls);
        }

        /// <summary>
        /// Renders the drawing canvas to a PNG named after the dialog's value in the cache Temp
        /// folder, and hands the file to the main media window. The target folder is switched to
        /// "folder2" for that call and back to "folder1" afterwards.
        /// </summary>
        private void SaveMainImage_OkClick(object sender, RoutedEventArgs e)
        {
            string fName = Globals.cachePath + @"Temp\" + SaveMainImage.windowValue + ".png";
            RenderVisualService.RenderToPNGFile(drawCanvas, fName);
            Globals.windowMainScreen.mainMediaWindow.setSelectedFolder = "folder2";
            Globals.windowMainScreen.mainMediaWindow.saveExternalImage(fName);
            Globals.windowMainScreen.mainMediaWindow.setSelectedFolder = "folder1";
            SaveMainImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Replays changes published by the other screen. The property name selects the action, and
        /// drawing coordinates are divided by the ratio of that screen's canvas size to this one.
        /// </summary>
        private void dcc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DC_Canvas dcc = sender as DC_Canvas;
            // Changes this window raised itself carry the "second" owner and are skipped, which
            // stops a change from bouncing back.
            if (dcc.signalOwner == "second") return;

            // Messages that place or alter drawing items need this canvas to have a real size,
            // since the ratio divides by it.
            bool needsRetryBeforeDraw = e.PropertyName == "DrawRectangle" || e.PropertyName == "DrawCircle" ||
                                        e.PropertyName == "DrawArrow" || e.PropertyName == "DrawBrush" ||
                                        e.PropertyName == "RectangleDone" || e.PropertyName == "CircleDone" ||
                                        e.PropertyName == "ArrowDone" || e.PropertyName == "BrushDone" ||
                                        e.PropertyName == "DrawText" || e.PropertyName == "TextDone" ||
                                        e.PropertyName == "StartTextEdit" || e.PropertyName == "ClearAll" ||
                                        e.PropertyName == "EraseLast" || e.PropertyName == "LoadCanvas" ||
                                        e.PropertyName == "ItemMove" || e.PropertyName == "ItemResize" ||
                                        e.PropertyName == "ItemRotate";
            double mainW = drawCanvas.ActualWidth;
            double mainH = drawCanvas.ActualHeight;
            // With a zero-sized canvas, usually because its grid is collapsed, the grid is shown
            // and the same message is replayed once at Loaded priority after layout. Messages
            // arriving while that retry is pending return without being queued.
            if (needsRetryBeforeDraw && (mainW <= 0 || mainH <= 0))
            {
                if (gridCanvas.Visibility != Visibility.Visible)
                    gridCanvas.Visibility = Visibility.Visible;
                SyncCanvasSizeImage();
                if (!_drawSyncRetryPending)
                {
                    _drawSyncRetryPending = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _drawSyncRetryPending = false;
                        dcc_PropertyChanged(sender, e);
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                }

                return;
            }

            // An unknown main-screen size falls back to this canvas size, giving a ratio of 1.
            // Example: main 1600x900 and local 800x450 give 2 on both axes, so a main-screen left
            // of 400 becomes 200 here.
            double miMainW = dcc.miMainScreen.Width > 0 ? dcc.miMainScreen.Width : mainW;
            double miMainH = dcc.miMainScreen.Height > 0 ? dcc.miMainScreen.Height : mainH;
            double deltaX = mainW > 0 ? (miMainW / mainW) : 1.0;
            double deltaY = mainH > 0 ? (miMainH / mainH) : 1.0;

            // Wrapper prepared for the "...Done" messages; it gets the designer style only when
            // the select tool is in force.
            ContentControl cc = new ContentControl();
            if (lastSelectedBrush == drwSelect)
                cc.Style = (Style)FindResource("DesignerItemStyle");
            // The other screen's selected wrapper, the source of size, position and transform for
            // the move, resize and rotate messages.
            ContentControl ccLastSelected = dataContext.lastObjectSelected as ContentControl;
            try

            {
                switch (e.PropertyName)
                {
                    // Follows the other screen's browser address.
                    case "browserURLChanged":
                        wbMainHTML.Address = dcc.browserURL;
                        break;

                    // The load button turns green and enabled when this canvas holds drawing
                    // items, grey and disabled when it is empty.
                    case "CanvasSaved":
                        if (drawCanvas.Children.Count > 0)
                        {
                            drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF21BA45"));
                            drwLoad.IsDisabled = false;
                        }
                        else
                        {
                            drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#99000000"));
                            drwLoad.IsDisabled = true;
                        }

                        break;
                    // Switches the view to image mode showing the received bitmap and stops any
                    // video.
                    case "ReceivedExternalImage":

                        BitmapImage receivedImage = dcc.externalImage;
                        wbMainHTML.Visibility = Visibility.Collapsed;
                        bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;
                        meVideoPlayer.Stop();

                        svMainImage.Visibility = MainImage.Visibility = Visibility.Visible;
                        MainImage.Source = receivedImage;
                        SyncCanvasSizeImage();
                        break;

                    // Loads the saved drawing for the active slot from the same per-card file that
                    // the drwSave button writes. Placeholders and real cards both carry cardID;
                    // "0" stays only if the slot is neither.
                    case "LoadCanvas":
                        var selCardBorder = (CardList.Children[cardCurrentActiveIndex]);
                        string cid = "0";
                        if (selCardBorder.GetType() == typeof(ucMyBorder))
                            cid = (selCardBorder as ucMyBorder).cardID;
                        else
                            cid = (selCardBorder as PresentationCard).cardID;


                        string dbCache = Globals.cachePath + "dbcache\\" + Globals.teacherID + "\\saved";
                        bLoadCanvas(dbCache + "/" + cid + ".xml");
                        break;

                    // Mirrors the drawing toggle and switches canvas handlers to match.
                    case "DrawingOnOff":
                        DrawingOnOff.isActive = dcc.DrawingOnOff;
                        isCanvasActivated = DrawingOnOff.isActive;
                        ActivateDisactivateCanvasForDraw();
                        break;

                    // White screen clears the drawing and makes image, browser and video
                    // transparent; opacity 0 keeps their layout space, so the canvas keeps its
                    // size.
                    case "WhiteScreen":
                        drawCanvas.Children.Clear();
                        WhiteScreen.isActive = dcc.whiteScreen;
                        if (dcc.whiteScreen)
                        {
                            MainImage.Opacity = 0;
                            wbMainHTML.Opacity = 0;
                            meVideoPlayer.Opacity = 0;
                        }
                        else
                        {
                            MainImage.Opacity = 1;
                            wbMainHTML.Opacity = 1;
                            meVideoPlayer.Opacity = 1;
                        }

                        break;

                    case "ShowCanvas":
                        gridCanvas.Visibility = Visibility.Visible;
                        SyncCanvasSizeImage();
                        isCanvasActivated = true;
                        break;

                    case "HideCanvas":
                        gridCanvas.Visibility = Visibility.Collapsed;
                        HideDrawPanel();
                        break;

                    // videoPosition is in ticks. The bar shows the same fraction of its maximum:
                    // 30 s into a 120 s clip puts the bar at a quarter of Maximum. Before media
                    // has opened NaturalDuration has no time span and reading it throws; the empty
                    // catch ignores that.
                    case "SetVideoPosition":
                        try
                        {
                            double vp = dcc.videoPosition;
                            VideoProgress.Value = (vp / meVideoPlayer.NaturalDuration.TimeSpan.Ticks) * VideoProgress.Maximum;
                            meVideoPlayer.Position = TimeSpan.FromTicks((long)vp);
                        }
                        catch
                        { }
                        break;

                    case "VideoPlayPause":
                        isVideoPlaying = dcc.videoPlayPause;
                        if (dcc.videoPlayPause)
                        {
                            bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;
                            meVideoPlayer.Play();
                        }
                        else
                        {
                            bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                            meVideoPlayer.Pause();
                        }

                        break;

                    case "TimerChanged":
                        lTimer.Content = dcc.DCTimer;

                        break;

                    case "Pause":
                        gridPause.Visibility = Visibility.Visible;
                        break;

                    case "Resume":
                        gridPause.Visibility = Visibility.Hidden;
                        break;

                    case "DeleteCard":
                        CardList.Children.RemoveAt(dcc.cardForDelete);
                        break;

                    // Clears drawings and moves the active slot to the context's index.
                    case "ChangeCard":
                        drawCanvas.Children.Clear();
                        drwErase.IsDisabled = true;
                        cardCurrentActiveIndex = dcc.cardActiveIndex;



                        // With the strip hidden, the card is cloned from the main window's own
                        // list at that index and shown, without touching this window's strip.
                        if (rdBottomSlider.ActualHeight == 0)
                        {
                            PresentationCard pcTmp = (Globals.windowMainScreen.showPresentation.CardList.Children[cardCurrentActiveIndex] as PresentationCard).Clone();
                            showViewZone(ref pcTmp);
                            fillNotesAndCheatSheet(pcTmp.cardID);
                            return;
                        }


                        // The previous slot may be a placeholder, in which case the cast yields
                        // null.
                        PresentationCard pcTmpPrev = CardList.Children[dcc.cardPrevIndex] as PresentationCard;
                        // Same slot as before means only the image pointer inside the card's
                        // collection changed, so the card is shown again at the new pointer.
                        if (dcc.cardPrevIndex == cardCurrentActiveIndex)
                        {
                            pcTmpPrev.imagesCollectionPointer = dcc.imagesCollectionPointer;
                            showViewZone(ref pcTmpPrev);
                        }
                        else
                        {
                            if (pcTmpPrev != null)
                                pcTmpPrev.setInactive();

                            object activeSlot = CardList.Children[cardCurrentActiveIndex];
                            // A placeholder at the new slot is replaced in place by a real card
                            // built from the main window's card dictionary, so it can be activated
                            // and shown.
                            if (activeSlot.GetType() == typeof(ucMyBorder))
                            {
                                ucMyBorder umb = activeSlot as ucMyBorder;

                                pcTmpPrev = getPresentationCard(Globals.windowMainScreen.showPresentation.dCardList[umb.cardID]);
                                pcTmpPrev.MouseLeftButtonUp += PresentationCard_Click;
                                CardList.Children.Remove(umb);
                                CardList.Children.Insert(cardCurrentActiveIndex, pcTmpPrev);
                                pcTmpPrev.setActive();
                            }




                            PresentationCard pc = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                            pc.imagesCollectionPointer = dcc.imagesCollectionPointer;
                            pc.setActive();
                            callFromContext = true;
                            showViewZone(ref pc);
                            fillNotesAndCheatSheet(pc.cardID);
                            centerCardInCardList(ref pc);
                        }

                        break;

                    // Shows the card the other screen jumped to, without changing the strip.
                    case "JumpTo":
                        PresentationCard pcJumpTo = dataContext.jumpTo;
                        showViewZone(ref pcJumpTo);
                        break;

                    // reorderIndexes holds [from, to]; the slot is removed and inserted at the
                    // target index.
                    case "ReorderCards":
                        int[] ReorderIndexes = dcc.reorderIndexes;
                        UIElement pcReorder = CardList.Children[ReorderIndexes[0]];
                        CardList.Children.Remove(pcReorder);
                        CardList.Children.Insert(ReorderIndexes[1], pcReorder);

                        break;

                    // Deactivates every real card, inserts a clone of the new card at the given
                    // index with width matching the strip size, hooks its handlers and activates
                    // it.
                    case "AddNewCard":
                        CardList.Children.OfType<PresentationCard>().ToList().ForEach(b => b.setInactive());
                        PresentationCard newPC = dcc.NewPresentationCard.newPC.Clone();
                        if (rdBottomSlider.ActualHeight == 130 || rdBottomSlider.ActualHeight == 0)
                        {
                            newPC.Width = 190;
                        }
                        else
                        {
                            newPC.Width = 290;
                        }
                        newPC.PreviewMouseLeftButtonUp += PresentationCard_Click;
                        newPC.InfoButtonClick += PresentationCard_InfoButtonClick;
                        CardList.Children.Insert(dcc.NewPresentationCard.newIndex, newPC);
                        newPC.setActive();
                        break;

                    case "CardsReordered":
                        break;

                    // The local copy is reused while its name matches the incoming shape, so a
                    // drag in progress updates one rectangle; a new name means a new shape and a
                    // new clone. Position and size are divided by the ratio.
                    case "DrawRectangle":
                        if (rect == null || rect.Name != dcc.rect.Name)
                            rect = (System.Windows.Shapes.Rectangle)Clone(dcc.rect);
                        if (!drawCanvas.Children.Contains(rect)) drawCanvas.Children.Add(rect);
                        Canvas.SetLeft(rect, Canvas.GetLeft(dcc.rect) / deltaX);
                        Canvas.SetTop(rect, Canvas.GetTop(dcc.rect) / deltaY);
                        rect.Width = ShapeSize(dcc.rect.Width, dcc.rect.ActualWidth) / deltaX;
                        rect.Height = ShapeSize(dcc.rect.Height, dcc.rect.ActualHeight) / deltaY;
                        break;

                    // Same reuse and scaling as the rectangle case, for ellipses.
                    case "DrawCircle":
                        if (elip == null ||  elip.Name != dcc.elip.Name)
                            elip = (System.Windows.Shapes.Ellipse)Clone(dcc.elip);
                        if (!drawCanvas.Children.Contains(elip)) drawCanvas.Children.Add(elip);
                        Canvas.SetLeft(elip, Canvas.GetLeft(dcc.elip) / deltaX);
                        Canvas.SetTop(elip, Canvas.GetTop(dcc.elip) / deltaY);
                        elip.Width = ShapeSize(dcc.elip.Width, dcc.elip.ActualWidth) / deltaX;
                        elip.Height = ShapeSize(dcc.elip.Height, dcc.elip.ActualHeight) / deltaY;
                        break;

                    // Arrows are described by endpoints, so each coordinate is divided by the
                    // ratio.
                    case "DrawArrow":
                        if (arrow == null || arrow.Name != dcc.arrow.Name)
                            arrow = (ArrowLine)Clone(dcc.arrow);
                        if (!drawCanvas.Children.Contains(arrow)) drawCanvas.Children.Add(arrow);
                        arrow.X1 = dcc.arrow.X1 / deltaX;
                        arrow.Y1 = dcc.arrow.Y1 / deltaY;
                        arrow.X2 = dcc.arrow.X2 / deltaX;
                        arrow.Y2 = dcc.arrow.Y2 / deltaY;
                        break;

                    // The incoming figure is cloned on every message and each point is rescaled,
                    // so the whole stroke is rebuilt from the latest copy. currentFigure is kept
                    // for BrushDone's bitmap conversion.
                    case "DrawBrush":
                        if (currentPath == null || currentPath.Name != dcc.currentPath.Name)
                            currentPath = (Path)Clone(dcc.currentPath);
                        if (!drawCanvas.Children.Contains(currentPath)) drawCanvas.Children.Add(currentPath);
                        brush = dcc.brush.Clone();
                        brush.StartPoint = new System.Windows.Point(dcc.brush.StartPoint.X / deltaX, dcc.brush.StartPoint.Y / deltaY);
                        foreach (LineSegment ls in brush.Segments)
                        {
                            ls.Point = new System.Windows.Point(ls.Point.X / deltaX, ls.Point.Y / deltaY);
                        }
                            
                        currentPath.Data = new PathGeometry { Figures = { brush } };
                        currentFigure = brush;
                        currentPath.Width = dcc.currentPath.ActualWidth / deltaX;
                        currentPath.Height = dcc.currentPath.ActualHeight / deltaY;
                        break;

                    // Finds the wrapper with the same name and opens it for editing here too.
                    case "StartTextEdit":

                        foreach (ContentControl cc1 in FindVisualChildren<ContentControl>(drawCanvas))
                        {
                            if (cc1.Name == dcc.ccForTb.Name)
                            {
                                StartEditText(cc1);
                                break;
                            }
                        }
                        break;

                    // Reuses the text box with the incoming name if it is already on the canvas,
                    // otherwise adds a clone; the name is set explicitly so later messages match
                    // it.
                    case "DrawText":
                        if (tb == null || tb.Name != dcc.tb.Name)
                        {
                            tb = (TextBox)Clone(dcc.tb);
                            tb.Name = dcc.tb.Name;
                        }
                        bool isExist = false;
                        foreach (TextBox t in FindVisualChildren<TextBox>(drawCanvas))
                        {
                            if (t.Name == tb.Name)
                            {
                                isExist = true;
                                tb = t;
                                break;
                            }
                        }
                        if (!isExist)
                        {
                            drawCanvas.Children.Add(tb);
                        }
                        // A text box not yet wrapped in a Viewbox is new text still being typed;
                        // it is positioned by the ratio and sized from the slider. Example: slider
                        // 20 and ratio 2 give 20 * 2 / 2 = 20.
                        if (tb.Parent is Viewbox)
                        {
                            ContentControl ccTbParent;
                            try
                            {
                                ccTbParent = ((tb.Parent as Viewbox).Parent as Grid).Parent as ContentControl;
                            }
                            catch
                            {
                                ccTbParent = (tb.Parent as Viewbox).Parent as ContentControl;
                            }
                        }
                        else
                        {
                            Canvas.SetLeft(tb, Canvas.GetLeft(dcc.tb) / deltaX);
                            Canvas.SetTop(tb, Canvas.GetTop(dcc.tb) / deltaY);
                            tb.FontSize = (BrushSize.Value * 2) / deltaX;
                        }
                        // The resize-and-publish handler is detached before the text is set, so
                        // updating the text here does not publish it back.
                        tb.TextChanged -= TbDC_TextChanged;
                        tb.Text = dcc.tb.Text;

                        // Text already wrapped in a Viewbox is being re-edited: its wrapper is
                        // resized from the step sizes measured by StartEditText, width by longest
                        // line and height by line count.
                        if (tb.Parent is Viewbox)
                        {
                            ContentControl ccTbParent;
                            try
                            {
                                ccTbParent = ((tb.Parent as Viewbox).Parent as Grid).Parent as ContentControl;
                            }
                            catch
                            {
                                ccTbParent = (tb.Parent as Viewbox).Parent as ContentControl;
                            }
                            int maxStrLength = findMaxStringLength(tb);
                            if (maxStrLength != TextBoxLastLongestLength)
                            {
                                TextBoxLastLongestLength = maxStrLength;
                                ccTbParent.Width = TextBoxLastLongestLength * ContentControlWidthStep;
                            }
                            ccTbParent.Height = tb.LineCount * ContentControlHeightStep;
                        }
                        break;

                    // Finishes a mirrored rectangle: its wrapper takes the shape's position and
                    // rendered size, and the shape's size is cleared so it fills the wrapper and
                    // leaves clicks to it.
                    case "RectangleDone":
                        if (rect == null) break;
                        Canvas.SetTop(cc, Canvas.GetTop(rect));
                        Canvas.SetLeft(cc, Canvas.GetLeft(rect));
                        cc.Width = rect.ActualWidth;
                        cc.Height = rect.ActualHeight;

                        drawCanvas.Children.Remove(rect);
                        rect.Width = double.NaN;
                        rect.Height = double.NaN;
                        rect.IsHitTestVisible = false;

                        cc.Content = rect;
                        cc.Name = "uc_" + rect.Name;
                        cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;

                        drawCanvas.Children.Add(cc);
                        break;

                    // Same wrapping as RectangleDone, for the mirrored ellipse.
                    case "CircleDone":
                        Canvas.SetTop(cc, Canvas.GetTop(elip));
                        Canvas.SetLeft(cc, Canvas.GetLeft(elip));
                        cc.Width = elip.ActualWidth;
                        cc.Height = elip.ActualHeight;

                        drawCanvas.Children.Remove(elip);
                        elip.Width = double.NaN;
                        elip.Height = double.NaN;
                        elip.IsHitTestVisible = false;

                        cc.Content = elip;
                        cc.Name = "uc_" + elip.Name;
                        cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;

                        drawCanvas.Children.Add(cc);
                        break;

                    // The wrapper is the arrow's bounding box padded by 3 on each side, and the
                    // endpoints are moved into wrapper coordinates keeping their direction.
                    // Example: from (100,50) to (40,80) gives left 37, top 47, 66 by 36; since X1
                    // > X2, X1 = 66 and X2 = 0, and since Y1 < Y2, Y1 = 0 and Y2 = 30.
                    case "ArrowDone":
                        Canvas.SetTop(cc, (Math.Min(arrow.Y1, arrow.Y2) - 3));
                        Canvas.SetLeft(cc, (Math.Min(arrow.X1, arrow.X2) - 3));
                        cc.Width = Math.Max(arrow.X1, arrow.X2) - Math.Min(arrow.X1, arrow.X2) + 6;
                        cc.Height = Math.Max(arrow.Y1, arrow.Y2) - Math.Min(arrow.Y1, arrow.Y2) + 6;

                        drawCanvas.Children.Remove(arrow);
                        if (arrow.X1 < arrow.X2)
                        {
                            arrow.X1 = 0;
                            arrow.X2 = cc.Width - 6;
                        }
                        else
                        {
                            arrow.X1 = cc.Width;
                            arrow.X2 = 0;
                        }
                        if (arrow.Y1 < arrow.Y2)
                        {
                            arrow.Y1 = 0;
                            arrow.Y2 = cc.Height - 6;
                        }
                        else
                        {
                            arrow.Y1 = (cc.Height - 6);
                            arrow.Y2 = 0;
                        }

                        // Fill stretch makes the arrow scale with its wrapper when the wrapper is
                        // resized.
                        arrow.Stretch = Stretch.Fill;
                        arrow.IsHitTestVisible = false;

                        cc.Content = arrow;
                        cc.Name = "uc_" + arrow.Name;
                        cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;

                        drawCanvas.Children.Add(cc);
                        break;

                    // The stroke's rendered bounds place the wrapper, the path is turned into a
                    // bitmap through ConvertPathToImage, and the wrapper takes the bitmap's size.
                    case "BrushDone":
                        if (currentPath == null) break;
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(currentPath);
                        Canvas.SetTop(cc, bounds.Top);
                        Canvas.SetLeft(cc, bounds.Left);

                        drawCanvas.Children.Remove(currentPath);
                        ConvertPathToImage cpi = new ConvertPathToImage(currentPath, currentFigure);
                        cpi.cnvs = drawCanvas;
                        BitmapImage bitmapImage = cpi.Convert();

                        cc.Width = bitmapImage.Width;
                        cc.Height = bitmapImage.Height;

                        Image image = new Image();
                        image.Source = bitmapImage;

                        image.IsHitTestVisible = false;

                        image.Width = double.NaN;
                        image.Height = double.NaN;
                        image.Stretch = Stretch.Fill;

                        cc.Content = image;
                        cc.Name = "uc_" + currentPath.Name;
                        cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;

                        drawCanvas.Children.Add(cc);

                        break;

                    // Ends the mirrored text edit with fromContext set, so no designer style or
                    // selection-mode switch is applied here.
                    case "TextDone":
                        if (tb == null) break;
                        EndTextEdit(tb, true);
                        break;

                    case "ClearAll":
                        drawCanvas.Children.Clear();
                        drwErase.IsDisabled = true;

                        break;

                    // Removes the wrapper whose name the other screen erased.
                    case "EraseLast":
                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            ContentControl cc1 = (ContentControl)drawCanvas.Children[i];
                            if (cc1.Name == dataContext.lastControlName)
                            {
                                drawCanvas.Children.Remove(cc1);
                            }
                        }

                        break;

                    // Copies the other screen's selected wrapper size and position onto the
                    // same-named wrapper, divided by the ratio.
                    case "ItemResize":
                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            ContentControl cc1 = (ContentControl)drawCanvas.Children[i];
                            if (cc1.Name == dataContext.lastControlName)
                            {
                                cc1.Width = ccLastSelected.ActualWidth / deltaX;
                                cc1.Height = ccLastSelected.ActualHeight / deltaY;
                                Canvas.SetTop(cc1, Canvas.GetTop(ccLastSelected) / deltaY);
                                Canvas.SetLeft(cc1, Canvas.GetLeft(ccLastSelected) / deltaX);
                                break;
                            }
                        }

                        break;

                    // Position only. The per-child try skips children that are not wrappers.
                    case "ItemMove":
                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            try
                            {
                                ContentControl cc1 = (ContentControl)drawCanvas.Children[i];
                                if (cc1.Name == dataContext.lastControlName)
                                {
                                    Canvas.SetTop(cc1, Canvas.GetTop(ccLastSelected) / deltaY);
                                    Canvas.SetLeft(cc1, Canvas.GetLeft(ccLastSelected) / deltaX);
                                    break;
                                }
                            }
                            catch
                            { }
                        }
                        break;

                    // The other screen's transform reference is assigned directly, without scaling
                    // by the ratio.
                    case "ItemRotate":
                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            try
                            {
                                ContentControl cc1 = (ContentControl)drawCanvas.Children[i];
                                if (cc1.Name == dataContext.lastControlName)
                                {
                                    cc1.RenderTransform = ccLastSelected.RenderTransform;
                                    cc1.InvalidateMeasure();
                                    break;
                                }
                            }
                            catch
                            { }
                        }
                        break;

                }


            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

        }
        /// <summary>
        /// Prefers the rendered size, falls back to the explicit size, and returns 0 when both are
        /// NaN or not positive. Example: Width NaN with ActualWidth 120 gives 120.
        /// </summary>
        private static double ShapeSize(double explicitSize, double actualSize)
        {
            if (!double.IsNaN(actualSize) && actualSize > 0)
                return actualSize;
            if (!double.IsNaN(explicitSize) && explicitSize > 0)
                return explicitSize;
            return 0;
        }

        /// <summary>
        /// Copies MainImage's source into MainImage1 when they differ; nothing happens while either
        /// control is missing or MainImage has no source.
        /// </summary>
        private void SyncCanvasSizeImage()
        {
            if (MainImage1 == null || MainImage == null) return;
            if (MainImage.Source != null && MainImage1.Source != MainImage.Source)
                MainImage1.Source = MainImage.Source;
        }

        /// <summary>
        /// A strip click records the current slot as previous, marks the change as a click,
        /// publishes the clicked slot, then switches locally on the click path.
        /// </summary>
        private void PresentationCard_Click(object sender, MouseEventArgs e)
        {
            dataContext.signalOwner = "second";
            dataContext.cardPrevIndex = cardCurrentActiveIndex;

            dataContext.isCardClicked = true;

            dataContext.cardActiveIndex = CardList.Children.IndexOf(sender as PresentationCard);

            this.ChangeCurrentActiveCard(cardCurrentActiveIndex, CardList.Children.IndexOf(sender as PresentationCard), true);
        }
        private void ucColorButton_MouseClick(object sender, RoutedEventArgs e)
        {
            // Any open text edit is closed before the colour changes.
            textBoxEndEdit();
            ucColorButton cb = (ucColorButton)sender;
            // Each colour button's Tag holds a colour string that becomes both the swatch and the
            // drawing colour.
            BrushColor.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(cb.Tag.ToString()));
            lastSelectedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(cb.Tag.ToString());
        }
        /// <summary>
        /// Drawing mode needs both the drawing toggle and the activated flag. In it, handlers are
        /// detached before being attached so they are never doubled, tools other than the eraser
        /// are enabled and the brush becomes the active tool. Otherwise drawings are cleared,
        /// handlers detached and every tool disabled.
        /// </summary>
        private void ActivateDisactivateCanvasForDraw()
        {
            if (DrawingOnOff.isActive && isCanvasActivated)
            {
                drawCanvas.MouseDown -= canvas_MouseDown;
                drawCanvas.MouseMove -= canvas_MouseMove;
                drawCanvas.MouseUp -= canvas_MouseUp;
                drawCanvas.MouseDown += canvas_MouseDown;
                drawCanvas.MouseMove += canvas_MouseMove;
                drawCanvas.MouseUp += canvas_MouseUp;
                drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;
                BrushSize.IsEnabled = true;
                bShowColorPicker.PreviewMouseLeftButtonUp += bShowColorPicker_Click;
                WhiteScreen.IsEnabled = true;
                foreach (ucTristateButtonWithIcon b in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
                {
                    // The eraser stays disabled until an item is selected or finished.
                    if (b.Name == "drwErase") continue;
                    b.IsDisabled = false;
                    if (b.Name == "drwBrush")
                    {
                        b.IsActive = true;
                        lastSelectedBrush = drwBrush;
                    }
                }
                foreach (ucColorButton b in FindVisualChildren<ucColorButton>(gDrawPanel))
                {
                    b.IsEnabled = true;
                }

            }
            else
            {
                deselectAllContentControls();
                drawCanvas.Children.Clear();
                foreach (ContentControl cc in drawCanvas.Children)
                {
                    cc.Style = (Style)FindResource("CCNullStyle");
                }
                drawCanvas.MouseDown -= canvas_MouseDown;
                drawCanvas.MouseMove -= canvas_MouseMove;
                drawCanvas.MouseUp -= canvas_MouseUp;
                drawCanvas.Cursor = System.Windows.Input.Cursors.Arrow;
                BrushSize.IsEnabled = false;
                bShowColorPicker.PreviewMouseLeftButtonUp -= bShowColorPicker_Click;
                WhiteScreen.IsEnabled = false;
                foreach (ucTristateButtonWithIcon b in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
                {
                    b.IsDisabled = true;
                    b.IsActive = false;
                }
                foreach (ucColorButton b in FindVisualChildren<ucColorButton>(gDrawPanel))
                {
                    b.IsEnabled = false;
                }
            }

        }

        /// <summary>
        /// The toggle button drives both the activated flag and the mode, then publishes the new
        /// state.
        /// </summary>
        private void DrawingOnOff_MouseClick(object sender, RoutedEventArgs e)
        {
            isCanvasActivated = DrawingOnOff.isActive;
            ActivateDisactivateCanvasForDraw();

            dataContext.signalOwner = "second";
            dataContext.DrawingOnOff = DrawingOnOff.isActive;
        }

        /// <summary>
        /// Shows the pause overlay here and tells the other screen.
        /// </summary>
        private void bCoffeePause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            gridPause.Visibility = Visibility.Visible;

            dataContext.signalOwner = "second";
            dataContext.PauseActive = true;
        }

        /// <summary>
        /// Clicking the overlay hides it and publishes the resume.
        /// </summary>
        private void gridPause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            gridPause.Visibility = Visibility.Hidden;

            dataContext.signalOwner = "second";
            dataContext.PauseActive = false;
        }

        /// <summary>
        /// Entering full screen saves the current window settings, then maximizes without a border,
        /// topmost and not resizable. The window is collapsed while these change and shown again
        /// afterwards. Button margins differ between the two modes.
        /// </summary>
        private void bFullScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isFullScreen = !isFullScreen;

            if (isFullScreen)
            {
                mWindowState = WindowState;
                mWindowStyle = WindowStyle;
                mResizeMode = ResizeMode;

                this.Visibility = Visibility.Collapsed;
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                Topmost = true;
                this.Visibility = Visibility.Visible;
                MyContainerButtons.Margin = new Thickness(15, 17, 15, 17);
            }
            else
            {
                WindowState = mWindowState;
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
                Topmost = false;
                MyContainerButtons.Margin = new Thickness(5, 7, 5, 7);
            }
        }

        /// <summary>
        /// Flips mute on the player and repaints the sound button with the matching colour and
        /// icon.
        /// </summary>
        private void bSoundOnOff_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            soundOn = !soundOn;
            meVideoPlayer.IsMuted = !soundOn;
            if (soundOn)
            {
                bSoundOnOff.NormalBackground = bSoundOnOff.MouseOverBackground = bSoundOnOff.NormalBorder = bSoundOnOff.MouseOverBorder = soundOnBrush;

                bSoundOnOff.VectorIcon = System.Windows.Media.Geometry.Parse(soundOnIcon);
            }
            else
            {
                bSoundOnOff.NormalBackground = bSoundOnOff.MouseOverBackground = bSoundOnOff.NormalBorder = bSoundOnOff.MouseOverBorder = soundOffBrush;

                bSoundOnOff.VectorIcon = System.Windows.Media.Geometry.Parse(soundOffIcon);
            }


        }

        /// <summary>
        /// Toggles the strip between 130 and 195 high and sets every real card to 190 or 290 wide
        /// to match; placeholders keep their width.
        /// </summary>
        private void BottomExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (rdBottomSlider.ActualHeight != 130)
            {
                rdBottomSlider.Height = new GridLength(130);
                BottomExpanderIcon.Data = (System.Windows.Media.Geometry)Application.Current.Resources["eArrowFromBottom"];
                foreach (PrivaZo.UserControls.PresentationCard pc in FindVisualChildren<PrivaZo.UserControls.PresentationCard>(CardList))
                {
                    pc.Width = 190;
                }

            }
            else
            {
                rdBottomSlider.Height = new GridLength(195);
                BottomExpanderIcon.Data = (System.Windows.Media.Geometry)Application.Current.Resources["eArrowToBottom"];

                foreach (PrivaZo.UserControls.PresentationCard pc in FindVisualChildren<PrivaZo.UserControls.PresentationCard>(CardList))
                {
                    pc.Width = 290;
                }

            }
        }

        /// <summary>
        /// Re-adding the key handler here pairs with the edit path. It is removed first so it
        /// stays subscribed only once.
        /// </summary>
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.PreviewKeyUp -= this.Window_PreviewKeyUp;
            this.PreviewKeyUp += this.Window_PreviewKeyUp;
            TextBox tb = (TextBox)sender;
            // The text becomes read-only and the select button is shown active, then drawing
            // handlers are attached again.
            tb.IsReadOnly = true;
            drwFont.IsActive = false;
            drwSelect.IsActive = true;
            initDrawCanvasToDraw();
        }
        /// <summary>
        /// Clears the active state of every tool button that is not disabled.
        /// </summary>
        private void disactivateAllBrushButtons()
        {
            foreach (ucTristateButtonWithIcon b in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
            {
                if (b.IsDisabled) continue;
                b.IsActive = false;
            }
        }

        /// <summary>
        /// While an existing text is edited, its wrapper grows with the text. Example: width step
        /// 30 and a longest line of 12 give 360; 3 lines at a height step of 40 give 120. The text
        /// box is then published as DrawText.
        /// </summary>
        private void TbDC_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox editedTextBox = sender as TextBox;
            int maxStrLength = findMaxStringLength(editedTextBox);
            if (maxStrLength != TextBoxLastLongestLength)
            {
                TextBoxLastLongestLength = maxStrLength;
                lastControlSelected.Width = TextBoxLastLongestLength * ContentControlWidthStep;
            }
            lastControlSelected.Height = editedTextBox.LineCount * ContentControlHeightStep;
            dataContext.tb = editedTextBox;
            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("DrawText");
        }
        /// <summary>
        /// Splits on '\n' and returns the length of the longest line. Empty text gives one empty
        /// line and 0. A line ending in "\r\n" counts its carriage return.
        /// </summary>
        private int findMaxStringLength(TextBox tb)
        {
            string[] lines = tb.Text.Split('\n');
            var linesByLength = lines.OrderBy(n => n.Length);
            return linesByLength.LastOrDefault().Length;
        }
        /// <summary>
        /// Opens a finished text for editing. Its wrapper holds a Viewbox, or a Grid around a
        /// Viewbox if editing was opened before; a Grid parent is what Window_PreviewKeyUp and
        /// EndTextEdit read as "being edited".
        /// </summary>
        private void StartEditText(ContentControl cc)
        {
            deselectAllContentControls();

            try
            {
                lastControlSelected = cc;

                drwErase.IsDisabled = false;

                Viewbox vb;
                if (lastControlSelected.Content is Grid)
                    vb = (lastControlSelected.Content as Grid).Children[0] as Viewbox;
                else
                    vb = lastControlSelected.Content as Viewbox;

                TextBox tb = vb.Child as TextBox;
                // Step sizes come from the wrapper's current size and the text's current shape, so
                // later growth keeps the same scale per character and per line.
                TextBoxLastLongestLength = findMaxStringLength(tb);
                ContentControlWidthStep = lastControlSelected.ActualWidth / TextBoxLastLongestLength;
                ContentControlHeightStep = lastControlSelected.ActualHeight / tb.LineCount;
                // The new-text handler is swapped for the one that also resizes the wrapper.
                tb.TextChanged -= Tb_TextChanged;
                tb.TextChanged += TbDC_TextChanged;

                // The Viewbox is detached before going into a new Grid, because an element can
                // have only one parent.
                if (!(lastControlSelected.Content is Grid))
                {
                    lastControlSelected.Content = null;
                    Grid g = new Grid();
                    lastControlSelected.Content = g;
                    g.Children.Add(vb);
                }

                vb.IsHitTestVisible = true;
                vb.Stretch = Stretch.Fill;
                tb.IsHitTestVisible = true;
                tb.IsReadOnly = false;

                tb.Focus();
                tb.SelectAll();
                drawCanvas.Cursor = vb.Cursor = tb.Cursor = System.Windows.Input.Cursors.IBeam;
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
            // Drawing handlers are attached even if opening the edit failed.
            initDrawCanvasToDraw();

        }

        /// <summary>
        /// Double-click on a text wrapper opens it for editing and publishes the wrapper and text
        /// box so the other screen opens the same one by name.
        /// </summary>
        private void textBoxStartEdit(object sender, MouseButtonEventArgs e)
        {
            StartEditText(sender as ContentControl);
            Viewbox vb;
            if (lastControlSelected.Content is Grid)
                vb = (lastControlSelected.Content as Grid).Children[0] as Viewbox;
            else
                vb = lastControlSelected.Content as Viewbox;
            TextBox tb = vb.Child as TextBox;
            dataContext.ccForTb = lastControlSelected;
            dataContext.tb = tb;
            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("StartTextEdit");
        }

        /// <summary>
        /// Closes a text edit. Returns false for the named text boxes "H1Text", "H2Text",
        /// "tbPresentationScreenSearch" and "PSText" so they are never turned into drawing items.
        /// fromContext marks a replay from the other screen, which skips the designer style and the
        /// selection-mode switch.
        /// </summary>
        private bool EndTextEdit(TextBox tb, bool fromContext)
        {
            try

            {
                if (tb.Name == "H1Text" || tb.Name == "H2Text" || tb.Name == "tbPresentationScreenSearch" || tb.Name == "PSText") return false;
                Keyboard.ClearFocus();
                drawCanvas.Focus();
                if (!fromContext)
                    initObjectsSelection();
                // A re-edited text goes back to its plain form: the Grid is emptied, the Viewbox
                // becomes the wrapper's content again and the wrapper gets the designer style.
                if (tb.Parent is Viewbox && !fromContext)
                {

                    tb.TextChanged -= TbDC_TextChanged;
                    Viewbox parent = tb.Parent as Viewbox;
                    tb.IsHitTestVisible = false;
                    parent.IsHitTestVisible = false;
                    tb.Cursor = (lastSelectedBrush.Name != "drwSelect") ? Cursors.Arrow : Cursors.SizeAll;
                    tb.IsReadOnly = true;
                    parent.Focus();
                    ContentControl cc;
                    if (parent.Parent is Grid)
                    {
                        Grid g = parent.Parent as Grid;
                        cc = g.Parent as ContentControl;
                        cc.Content = null;
                        g.Children.Clear();
                        cc.Content = parent;
                    }
                    else
                        cc = parent.Parent as ContentControl;

                    cc.Style = (Style)FindResource("DesignerItemStyle");
                    // Detached before attached so the key handler stays subscribed once.
                    this.PreviewKeyUp -= this.Window_PreviewKeyUp;
                    this.PreviewKeyUp += this.Window_PreviewKeyUp;
                    initObjectsSelection();
                    return true;
                }
                // New text is wrapped in a ContentControl holding a stretching Viewbox, sized to
                // the text box's rendered size, so later resizes scale the text.
                tb.Cursor = (lastSelectedBrush.Name != "drwSelect") ? Cursors.Arrow : Cursors.SizeAll;
                tb.IsReadOnly = true;

                ContentControl c = new ContentControl();
                if (!fromContext)
                    c.Style = (Style)FindResource("DesignerItemStyle");

                Canvas.SetTop(c, Canvas.GetTop(tb));
                Canvas.SetLeft(c, Canvas.GetLeft(tb));
                c.Width = tb.ActualWidth;
                c.Height = tb.ActualHeight;

                drawCanvas.Children.Remove(tb);

                Viewbox v = new Viewbox();

                v.Margin = new Thickness(0);
                v.Stretch = Stretch.Fill;
                v.Width = double.NaN;
                v.Height = double.NaN;
                v.Child = null;
                v.Child = tb;

                tb.IsHitTestVisible = false;
                v.IsHitTestVisible = false;

                c.Name = "uc_" + tb.Name;
                c.Content = v;

                drawCanvas.Children.Add(c);
                // Clicking the wrapper selects it and enables the eraser; double-clicking reopens
                // editing.
                c.PreviewMouseLeftButtonDown += (cc, args) =>
                 {
                     deselectAllContentControls();
                     Selector.SetIsSelected((Control)cc, true);
                     lastControlSelected = (ContentControl)cc; drwErase.IsDisabled = false;
                 };
                c.PreviewMouseDoubleClick += textBoxStartEdit;
                lastControlSelected = c; drwErase.IsDisabled = false;
                // Text that is empty after trimming is removed again, so a blank text box leaves
                // nothing behind.
                if (tb.Text.Trim() == "") drawCanvas.Children.Remove(c);
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
            if (!fromContext)
                initObjectsSelection();
            
            return true;
        }

        /// <summary>
        /// Ends the edit of whichever text box has keyboard focus. Returns true and publishes
        /// TextDone only when a drawing text was ended; false when nothing was being edited or the
        /// focus is one of the excluded boxes.
        /// </summary>
        private bool textBoxEndEdit()
        {
            IInputElement element = Keyboard.FocusedElement;
            if (element is TextBox)
            {
                if (!EndTextEdit((TextBox)element, false)) return false;
                dataContext.signalOwner = "second";
                dataContext.NotifyPropertyChanged("TextDone");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Publishes each change to a new text box being typed.
        /// </summary>
        private void Tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("DrawText");
        }


        /// <summary>
        /// Handles every drawing tool button. It first publishes this canvas size, ignores disabled
        /// buttons, resolves the active card's id for the per-card drawing file, and closes any
        /// text edit before acting on the button's name.
        /// </summary>
        private void ucTristateButtonWithIcon_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                dataContext.miSecondScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
                ucTristateButtonWithIcon b = (ucTristateButtonWithIcon)sender;
                if (b.IsDisabled)
                    return;

                var selCardBorder = (CardList.Children[cardCurrentActiveIndex]);
                string cardID = selCardBorder.GetType() == typeof(ucMyBorder) ? (selCardBorder as ucMyBorder).cardID : (selCardBorder as PresentationCard).cardID;

                string dbCache = Globals.cachePath + "dbcache\\" + Globals.teacherID + "\\saved";

                textBoxEndEdit();
                isCanvasActivated = true;


                // Save writes the drawing to the card's file, creating the folder if needed. In
                // white-screen mode it opens the image save dialog instead. The previous tool's
                // highlight is restored, since save is not a tool.
                if (b.Name == "drwSave")
                {
                    if (!WhiteScreen.isActive)
                    {
                        if (!Directory.Exists(dbCache))
                        {
                            Directory.CreateDirectory(dbCache);
                        }
                        bSaveCanvas(dbCache + "/" + cardID + ".xml");
                    }
                    else
                    {
                        SaveMainImage.Visibility = Visibility.Visible;
                    }
                    b.IsActive = false;
                    lastSelectedBrush.IsActive = true;
                    return;
                }
                // Load reads the card's file here and asks the other screen to load the same file.
                if (b.Name == "drwLoad")
                {
                    bLoadCanvas(dbCache + "/" + cardID + ".xml");
                    dataContext.signalOwner = "second";
                    dataContext.NotifyPropertyChanged("LoadCanvas");
                    return;
                }

                // Trash clears the canvas, drops any shape in progress and restarts every name
                // counter at 0, so new items are numbered from 0 again.
                if (b.Name == "drwTrash")
                {
                    drawCanvas.Children.Clear();
                    drwErase.IsDisabled = true;
                    rect = null;
                    elip = null;
                    brush = null;
                    arrow = null;
                    tb = null;
                    Globals.rectID = 0;
                    Globals.elipID = 0;
                    Globals.arrowID = 0;
                    Globals.brushID = 0;
                    Globals.textboxID = 0;
                    dataContext.signalOwner = "second";
                    dataContext.NotifyPropertyChanged("ClearAll");
                    if (lastSelectedBrush.Name == "drwSelect")
                        initObjectsSelection();
                    return;
                }
                // Erase removes the selected wrapper and publishes its name so the other screen
                // removes the same one.
                if (b.Name == "drwErase")
                {
                    drawCanvas.Children.Remove(lastControlSelected);
                    b.IsDisabled = true;
                    dataContext.signalOwner = "second";
                    dataContext.lastControlName = lastControlSelected.Name;
                    dataContext.NotifyPropertyChanged("EraseLast");
                    if (lastSelectedBrush.Name == "drwSelect")
                        initObjectsSelection();
                    return;
                }


                if (b.Name == "drwBrush")
                    drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;
                else
                    drawCanvas.Cursor = System.Windows.Input.Cursors.Arrow;
                // The font tool places a new editable text box at left 200, top 100, sized at
                // twice the slider value and named from the text counter, then moves on to the
                // select tool.
                if (b.Name == "drwFont")
                {
                    initDrawCanvasToDraw();
                    b.IsActive = true;
                    TextBox tb = new System.Windows.Controls.TextBox();
                    tb.FontSize = BrushSize.Value * 2;
                    tb.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    tb.Foreground = new SolidColorBrush(lastSelectedColor);
                    tb.FontWeight = System.Windows.FontWeights.Bold;
                    tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderThickness = new Thickness(0);
                    tb.AcceptsReturn = true;
                    tb.IsReadOnly = false;
                    tb.Name = "textbox_" + Globals.textboxID.ToString();
                    drawCanvas.Children.Add(tb);
                    Globals.textboxID++;
                    tb.Focus();
                    tb.LostFocus += textBox_LostFocus;
                    tb.TextChanged += Tb_TextChanged;
                    Canvas.SetTop(tb, 100);
                    Canvas.SetLeft(tb, 200);

                    b.IsActive = false;
                    disactivateAllBrushButtons();
                    drwSelect.IsActive = true;
                    lastSelectedBrush = drwSelect;
                    dataContext.signalOwner = "second";
                    dataContext.textBoxID = Globals.textboxID;
                    dataContext.tb = tb;
                    initObjectsSelection();
                    return;
                }

                // Clicking the active tool again, unless it is select, falls back to select mode.
                if (b.IsActive && b.Name != "drwSelect")
                {
                    b.IsActive = false;
                    drwSelect.IsActive = true;
                    lastSelectedBrush = drwSelect;
                    initObjectsSelection();
                    return;
                }
                disactivateAllBrushButtons();
                b.IsActive = true;
                // Moving from select to a drawing tool attaches the drawing handlers again.
                if (lastSelectedBrush.Name == "drwSelect" && b.Name != "drwSelect")

                    initDrawCanvasToDraw();

                lastSelectedBrush = b;
                if (b.Name == "drwSelect")
                    initObjectsSelection();
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

        }

        /// <summary>
        /// Clears the selected flag on every wrapper on the canvas.
        /// </summary>
        private void deselectAllContentControls()
        {
            foreach (UIElement uie in drawCanvas.Children)
            {
                if (uie is ContentControl)
                {
                    Selector.SetIsSelected(uie, false);
                }

            }
        }
        /// <summary>
        /// Switches the canvas to drawing: wrappers get CCNullStyle in place of DesignerItemStyle,
        /// mouse handlers are attached once, and the activated flag is set.
        /// </summary>
        private void initDrawCanvasToDraw()
        {
            deselectAllContentControls();
            foreach (UIElement uie in drawCanvas.Children)
            {
                if (uie is ContentControl)
                {
                    ((ContentControl)uie).Style = (Style)FindResource("CCNullStyle");
                }

            }
            drawCanvas.MouseDown -= canvas_MouseDown;
            drawCanvas.MouseMove -= canvas_MouseMove;
            drawCanvas.MouseUp -= canvas_MouseUp;
            drawCanvas.MouseDown += canvas_MouseDown;
            drawCanvas.MouseMove += canvas_MouseMove;
            drawCanvas.MouseUp += canvas_MouseUp;
            isCanvasActivated = true;
        }

        /// <summary>
        /// Switches the canvas to selection: drawing handlers are detached, the flag is cleared and
        /// every wrapper gets DesignerItemStyle.
        /// </summary>
        private void initObjectsSelection()
        {
            drawCanvas.MouseDown -= canvas_MouseDown;
            drawCanvas.MouseMove -= canvas_MouseMove;
            drawCanvas.MouseUp -= canvas_MouseUp;
            isCanvasActivated = false;
            foreach (UIElement uie in drawCanvas.Children)
            {
                if (uie is ContentControl)
                {
                    ((ContentControl)uie).Style = (Style)FindResource("DesignerItemStyle");
                }
            }
        }

        /// <summary>
        /// Opens the colour dialog at the current swatch colour, placed at the bottom-left of the
        /// work area; only an OK result updates the swatch and drawing colour.
        /// </summary>
        private void bShowColorPicker_Click(object sender, MouseButtonEventArgs e)
        {
            byte a = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).A;
            byte g = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).G;
            byte r = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).R;
            byte b = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).B;
            ColorPickerDialog d = new ColorPickerDialog(System.Windows.Media.Color.FromArgb(a, r, g, b));
            d.Topmost = true;
            d.ShowInTaskbar = false;
            d.ResizeMode = ResizeMode.NoResize;
            d.WindowStyle = WindowStyle.ToolWindow;
            d.WindowStartupLocation = WindowStartupLocation.Manual;
            System.Windows.Rect WorkingArea = System.Windows.SystemParameters.WorkArea;
            d.Left = WorkingArea.Left;
            d.Top = WorkingArea.Bottom - d.Height;
            bool? dRes = d.ShowDialog();
            if (dRes.HasValue && dRes.Value)
            {
                System.Windows.Media.Color c = d.Color;
                BrushColor.Background = new SolidColorBrush(c);
                lastSelectedColor = c;
            }
        }
        /// <summary>
        /// Figure the freehand stroke adds points to; null between strokes.
        /// </summary>
        PathFigure currentFigure;

        /// <summary>
        /// Starts a stroke at the press point with the current colour and the slider as thickness,
        /// named from the brush counter, which then advances.
        /// </summary>
        private void StartFigure(System.Windows.Point start)
        {
            currentFigure =
             new PathFigure
             {
                 StartPoint = start,
             };

            currentPath = new Path
            {
                Stroke = new SolidColorBrush(lastSelectedColor),
                StrokeThickness = BrushSize.Value,
                Name = "brush_" + Globals.brushID.ToString(),
                Data =
                 new PathGeometry
                 {
                     Figures = { currentFigure },
                 }
            };

            drawCanvas.Children.Add(currentPath);
            Globals.brushID++;
        }
        /// <summary>
        /// Adds a smooth-joined segment to the current stroke; does nothing when no stroke is open.
        /// </summary>
        private void AddFigurePoint(System.Windows.Point point)
        {
            LineSegment ls = new LineSegment(point, isStroked: true);
            ls.IsSmoothJoin = true;
            if (currentFigure != null)
                currentFigure.Segments.Add(ls);
        }
        private void EndFigure()
        {
            currentFigure = null;
        }

        /// <summary>
        /// Publishes this canvas size before anything else so the other screen can scale what
        /// follows.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dataContext.miSecondScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
            // A press that closes an open text edit does nothing else and switches to the select
            // tool.
            if (textBoxEndEdit())
            {

                lastSelectedBrush = drwSelect;
                isCanvasActivated = false;
                return;
            }
            if (!isCanvasActivated || lastSelectedBrush == drwSelect)
                return;

            // Capturing the mouse keeps move and up events coming while the pointer leaves the
            // canvas.
            drawCanvas.CaptureMouse();
            if (lastSelectedBrush.Name == "drwBrush") StartFigure(e.GetPosition(drawCanvas));
            anchorPoint = e.MouseDevice.GetPosition(drawCanvas);


        }

        /// <summary>
        /// Updates the shape in progress while the mouse is captured, and publishes it to the
        /// context on every move.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!drawCanvas.IsMouseCaptured)
                return;

            try
            {
                System.Windows.Point mouseMovePoint = e.MouseDevice.GetPosition(drawCanvas);

                // Turns the anchor and the pointer into a box of non-negative size. Example:
                // anchor (100,100) and pointer (60,130) give left 60, top 100, width 40, height
                // 30.
                double top = Math.Min(mouseMovePoint.Y, anchorPoint.Y);
                double left = Math.Min(mouseMovePoint.X, anchorPoint.X);
                double right = Math.Max(mouseMovePoint.X, anchorPoint.X);
                double bottom = Math.Max(mouseMovePoint.Y, anchorPoint.Y);

                double height = bottom - top;
                double width = right - left;

                switch (lastSelectedBrush.Name)
                {
                    case "drwCircle":
                        // A shape is created only after the drag exceeds 6 in either direction, so
                        // a plain click leaves nothing.
                        if ((!drawCanvas.Children.Contains(elip)) && ((height > 6) || (width > 6)))
                        {
                            elip = new System.Windows.Shapes.Ellipse
                            {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                                Name = "elip_" + Globals.elipID.ToString()
                            };
                            drawCanvas.Children.Add(elip);
                            Globals.elipID++;
                        }
                        if ((elip != null) && ((height > 6) || (width > 6)))
                        {
                            Canvas.SetTop(elip, top);
                            Canvas.SetLeft(elip, left);

                            elip.Height = Math.Abs(height);
                            elip.Width = Math.Abs(width);
                            dataContext.signalOwner = "second";
                            dataContext.elip = elip;
                        }
                        break;

                    case "drwRectangle":
                        if ((!drawCanvas.Children.Contains(rect)) && ((height > 6) || (width > 6)))
                        {
                            rect = new System.Windows.Shapes.Rectangle
                            {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                                Name = "rect_" + Globals.rectID.ToString()
                            };
                            // The rectangle counter advances in canvas_MouseUp rather than here.
                            drawCanvas.Children.Add(rect);
                        }
                        if ((rect != null) && ((height > 6) || (width > 6)))
                        {
                            Canvas.SetTop(rect, top);
                            Canvas.SetLeft(rect, left);

                            rect.Height = Math.Abs(height);
                            rect.Width = Math.Abs(width);
                            dataContext.signalOwner = "second";
                            dataContext.rect = rect;
                        }
                        break;

                    case "drwArrow":
                        if ((!drawCanvas.Children.Contains(arrow)) && ((height > 6) || (width > 6)))
                        {
                            arrow = new ArrowLine
                            {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Name = "arrow_" + Globals.arrowID.ToString()
                            };

                            drawCanvas.Children.Add(arrow);
                            Globals.arrowID++;
                        }
                        if ((arrow != null) && ((height > 6) || (width > 6)))
                        {
                            // Arrows keep the true drag direction from anchor to pointer rather
                            // than the normalized box.
                            arrow.X1 = anchorPoint.X;
                            arrow.Y1 = anchorPoint.Y;
                            arrow.X2 = mouseMovePoint.X;
                            arrow.Y2 = mouseMovePoint.Y;
                            dataContext.signalOwner = "second";
                            dataContext.arrow = arrow;
                        }
                        break;

                    // Each move adds the pointer as a new point and publishes the figure and path.
                    case "drwBrush":
                        if ((!drawCanvas.Children.Contains(currentPath)) && ((height > 2) || (width > 2)))
                        {
                            AddFigurePoint(e.GetPosition(drawCanvas));
                            Globals.brushID++;
                        }
                        if (currentPath != null)
                        {
                            AddFigurePoint(e.GetPosition(drawCanvas));
                            dataContext.signalOwner = "second";
                            dataContext.brush = currentFigure;
                            dataContext.currentPath = currentPath;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

        }
        /// <summary>
        /// Finishes the shape for the current tool by wrapping it in a named ContentControl, then
        /// publishes the matching "...Done" message.
        /// </summary>
        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ContentControl cc = new ContentControl();
                switch (lastSelectedBrush.Name)
                {
                    case "drwRectangle":
                        // No shape was created (a click without a real drag), so only the capture
                        // is released.
                        if (rect == null) { drawCanvas.ReleaseMouseCapture(); return; }
                        Canvas.SetTop(cc, Canvas.GetTop(rect));
                        Canvas.SetLeft(cc, Canvas.GetLeft(rect));
                        cc.Width = rect.ActualWidth;
                        cc.Height = rect.ActualHeight;

                        drawCanvas.Children.Remove(rect);
                        rect.Width = double.NaN;
                        rect.Height = double.NaN;
                        rect.IsHitTestVisible = false;

                        cc.Content = rect;
                        cc.Name = "uc_" + rect.Name;
                        Globals.rectID++;
                        drawCanvas.Children.Add(cc);


                        dataContext.signalOwner = "second";

                        dataContext.NotifyPropertyChanged("RectangleDone");
                        break;

                    case "drwBrush":
                        if (currentPath == null) { drawCanvas.ReleaseMouseCapture(); return; }
                        if (currentPath.Data == null) break;
                        AddFigurePoint(e.GetPosition(drawCanvas));
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(currentPath);
                        // A stroke whose bounds have no width or height, such as a dot or a
                        // perfectly straight line along one axis, is discarded.
                        if (bounds.Width == 0 || bounds.Height == 0)
                        {
                            currentPath = null;
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }

                        Canvas.SetTop(cc, bounds.Top);
                        Canvas.SetLeft(cc, bounds.Left);

                        drawCanvas.Children.Remove(currentPath);
                        // The stroke is turned into a bitmap, and the wrapper takes the bitmap's
                        // size.
                        ConvertPathToImage cpi = new ConvertPathToImage(currentPath, currentFigure);
                        cpi.cnvs = drawCanvas;
                        BitmapImage bitmapImage = cpi.Convert();


                        EndFigure();

                        cc.Width = bitmapImage.Width;
                        cc.Height = bitmapImage.Height;



                        Image image = new Image();
                        image.Source = bitmapImage;

                        image.IsHitTestVisible = false;

                        image.Width = double.NaN;
                        image.Height = double.NaN;
                        image.Stretch = Stretch.Fill;

                        image.Name = currentPath.Name;

                        cc.Content = image;
                        cc.Name = "uc_" + currentPath.Name;

                        drawCanvas.Children.Add(cc);

                        dataContext.signalOwner = "second";
                        dataContext.NotifyPropertyChanged("BrushDone");

                        break;

                    case "drwCircle":
                        if (elip == null) { drawCanvas.ReleaseMouseCapture(); return; }
                        Canvas.SetTop(cc, Canvas.GetTop(elip));
                        Canvas.SetLeft(cc, Canvas.GetLeft(elip));
                        cc.Width = elip.ActualWidth;
                        cc.Height = elip.ActualHeight;

                        drawCanvas.Children.Remove(elip);
                        elip.Width = double.NaN;
                        elip.Height = double.NaN;
                        elip.IsHitTestVisible = false;

                        cc.Content = elip;
                        cc.Name = "uc_" + elip.Name;
                        drawCanvas.Children.Add(cc);
                        dataContext.signalOwner = "second";
                        dataContext.NotifyPropertyChanged("CircleDone");
                        break;

                    // Same padding and endpoint rebasing as the ArrowDone replay, so both screens
                    // wrap arrows the same way.
                    case "drwArrow":
                        if (arrow == null) { drawCanvas.ReleaseMouseCapture(); return; }
                        Canvas.SetTop(cc, Math.Min(arrow.Y1, arrow.Y2) - 3);
                        Canvas.SetLeft(cc, Math.Min(arrow.X1, arrow.X2) - 3);
                        cc.Width = Math.Max(arrow.X1, arrow.X2) - Math.Min(arrow.X1, arrow.X2) + 6;
                        cc.Height = Math.Max(arrow.Y1, arrow.Y2) - Math.Min(arrow.Y1, arrow.Y2) + 6;

                        drawCanvas.Children.Remove(arrow);
                        if (arrow.X1 < arrow.X2)
                        {
                            arrow.X1 = 0;
                            arrow.X2 = cc.Width - 6;
                        }
                        else
                        {
                            arrow.X1 = cc.Width;
                            arrow.X2 = 0;
                        }
                        if (arrow.Y1 < arrow.Y2)
                        {
                            arrow.Y1 = 0;
                            arrow.Y2 = cc.Height - 6;
                        }
                        else
                        {
                            arrow.Y1 = (cc.Height - 6);
                            arrow.Y2 = 0;
                        }

                        arrow.Stretch = Stretch.Fill;
                        arrow.IsHitTestVisible = false;

                        cc.Content = arrow;
                        cc.Name = "uc_" + arrow.Name;
                        drawCanvas.Children.Add(cc);
                        dataContext.signalOwner = "second";
                        dataContext.NotifyPropertyChanged("ArrowDone");
                        break;
                }
                cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;

                // With a tool that draws nothing, the wrapper stays empty and is dropped.
                if (cc.Content == null)
                {
                    drawCanvas.Children.Remove(cc);
                    return;
                }

                lastControlSelected = cc; drwErase.IsDisabled = false;

                // Clearing these makes the next drag start a new shape rather than extend this
                // one.
                rect = null;
                elip = null;
                brush = null;
                arrow = null;
                tb = null;
                currentPath = null;

            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
            drawCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Clears drawings, makes media transparent or opaque to match the white-screen button, and
        /// publishes the state.
        /// </summary>
        private void WhiteScreen_MouseClick(object sender, RoutedEventArgs e)
        {
            drawCanvas.Children.Clear();
            drwErase.IsDisabled = true;
            if (WhiteScreen.isActive)
            {
                MainImage.Opacity = 0;
                wbMainHTML.Opacity = 0;
                meVideoPlayer.Opacity = 0;
            }
            else
            {
                MainImage.Opacity = 1;
                wbMainHTML.Opacity = 1;
                meVideoPlayer.Opacity = 1;
            }

            dataContext.signalOwner = "second";
            dataContext.whiteScreen = WhiteScreen.isActive;
        }

        /// <summary>
        /// Shows a card in the main area. Sound and jump buttons appear only when the card has a
        /// sound file or jump target. Each type flag is checked in turn: images go to the image
        /// viewer and drawing canvas, video to the player, PDF and HTML to the browser.
        /// </summary>
        private void showViewZone(ref PresentationCard pc)
        {
            if (pc == null) return;
            try
            {
                bSound.Visibility = (pc.soundFileURI != "" ? Visibility.Visible : Visibility.Collapsed);
                bJump.Visibility = (pc.idToJump != "" ? Visibility.Visible : Visibility.Collapsed);
                VideoProgress.Visibility = Visibility.Collapsed;

                // Sound plays automatically only when the global autoplay setting is 1 and sound
                // is on.
                if (bSound.Visibility == Visibility.Visible && Globals.isAutoPlaySound == 1 && soundOn)
                {
                    SoundPlayer player = new SoundPlayer(System.AppDomain.CurrentDomain.BaseDirectory + pc.soundFileURI);
                    player.Play();
                }
                isClickToChangeActive = !pc.cardIsHTML && !pc.cardIsPdf;

                if (pc.cardIsImage)
                {
                    wbMainHTML.Visibility = Visibility.Collapsed;
                    bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Visible;
                    gridCanvas.Visibility = Visibility.Visible;

                    // Cards with an image collection show the entry at their pointer; others show
                    // their full image.
                    if (pc.imagesCollection.Count == 0)
                        MainImage.Source = new BitmapImage(new Uri(pc.fullImageURL));
                    else
                        MainImage.Source = new BitmapImage(new Uri(pc.imagesCollection[pc.imagesCollectionPointer].ToString()));

                    SyncCanvasSizeImage();

                    // Scrolling to top is queued at Background priority so it runs after layout of
                    // the new image.
                    svMainImage.Dispatcher.InvokeAsync(new Action(() => { svMainImage.ScrollToTop(); }), DispatcherPriority.Background);
                    if (pc.isScrollable == 1)
                        svMainImage.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    else
                        svMainImage.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }
                if (pc.cardIsVideo)
                {
                    wbMainHTML.Visibility = Visibility.Collapsed;
                    bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Visible;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Collapsed;
                    gridCanvas.Visibility = Visibility.Collapsed;
                    // Video plays at once only when the global autoplay setting is 1; otherwise it
                    // stays paused with the play icon.
                    meVideoPlayer.Source = new Uri(pc.fullImageURL);
                    meVideoPlayer.IsMuted = !soundOn;
                    if (Globals.isAutoPlayVideos == 1)
                    {
                        meVideoPlayer.Play();
                        isVideoPlaying = true;
                    }
                    else
                    {
                        bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                        isVideoPlaying = false;
                        meVideoPlayer.Pause();
                    }
                }

                if (pc.cardIsPdf)
                {
                    wbMainHTML.Visibility = Visibility.Visible;
                    bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Collapsed;
                    gridCanvas.Visibility = Visibility.Collapsed;

                    // Forward slashes become backslashes and newlines are removed before the path
                    // is given to the browser.
                    wbMainHTML.Address = pc.fullImageURL.Replace("/", @"\").Replace("\n", "");
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }

                if (pc.cardIsHTML)
                {
                    wbMainHTML.Visibility = Visibility.Visible;
                    bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Collapsed;
                    gridCanvas.Visibility = Visibility.Collapsed;
                    wbMainHTML.Address = pc.fullImageURL.Replace("/", @"\").Replace("\n", "");
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

        }
        /// <summary>
        /// Toggles playback and the button icon, then publishes the new state.
        /// </summary>
        private void videoPlayPause()
        {
            if (isVideoPlaying)
            {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                isVideoPlaying = false;
                meVideoPlayer.Pause();
            }
            else
            {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;
                isVideoPlaying = true;
                meVideoPlayer.Play();
            }
            dataContext.signalOwner = "second";
            dataContext.videoPlayPause = isVideoPlaying;
        }
        /// <summary>
        /// Forces pause and publishes it.
        /// </summary>
        private void videoPause()
        {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                isVideoPlaying = false;
                meVideoPlayer.Pause();

            dataContext.signalOwner = "second";
            dataContext.videoPlayPause = isVideoPlaying;
        }
        /// <summary>
        /// Forces play and publishes it.
        /// </summary>
        private void videoPlay()
        {
                bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;
                isVideoPlaying = true;
                meVideoPlayer.Play();

            dataContext.signalOwner = "second";
            dataContext.videoPlayPause = isVideoPlaying;
        }

        /// <summary>
        /// Fills the cheat-sheet box from the newest published version of the card (highest major,
        /// then minor). Single quotes in the id are doubled inside the SQL literal. An empty column
        /// shows a fixed fallback text. If no row comes back, indexing the first row throws after
        /// the box was cleared, so it stays empty and the error is logged.
        /// </summary>
        private void fillNotesAndCheatSheet(string cardID)
        {
            MyDatabase db = Globals.db;
            try
            {
                string safeCardID = (cardID ?? "").Replace("'", "''");
                string q = "SELECT * FROM media_element_versions WHERE media_element_id='" + safeCardID + "' AND is_published=1 ORDER BY major DESC, minor DESC LIMIT 0,1";
                var results = db.Execute(q);
                tbCheetSheet.Text = "";
                tbCheetSheet.Text = results[0]["cheat_sheet_short_de"] != "" ? results[0]["cheat_sheet_short_de"] : "Keine Spickzettel";
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }

        /// <summary>
        /// Builds a full strip card from stored card data. The preview bitmap is frozen before use;
        /// a bitmap that fails to load shows its path in a message box and the card is built
        /// without it.
        /// </summary>
        PresentationCard getPresentationCard(pCard card)
        {
            PresentationCard NewPC = new PresentationCard();
            NewPC.cardID = card.cardID;
            NewPC.soundFileURI = card.soundFilePath;
            NewPC.idToJump = card.idToJump;
            try
            {
                BitmapImage newImage = new BitmapImage(new Uri(card.imagePath));
                newImage.Freeze();
                NewPC.CardImage = newImage;
            }
            catch (Exception)
            {
                MessageBox.Show(card.imagePath);
            }
            NewPC.fullImageURL = card.fullImagePath;
            NewPC.imagesCollection = card.imagesCollection;
            NewPC.Margin = new Thickness(5, 12, 5, 10);
            NewPC.isCheckBoxVisible = Visibility.Collapsed;
            NewPC.isDownArrowVisible = Visibility.Collapsed;
            NewPC.isRedLineVisible = Visibility.Collapsed;
            NewPC.isImagesCircleVisible = card.isImagesCircleVisible;
            NewPC.isInfoButtonVisible = true;
            NewPC.isInfoButtonAlwaysVisible = true;
            NewPC.isDeleteFromPresentationVisible = Visibility.Visible;
            NewPC.isSmallRedLineVisible = card.isSmallRedLineVisible;
            NewPC.InfoButtonClick += PresentationCard_InfoButtonClick;
            // The type string sets the matching flag, which showViewZone reads.
            if (card.cardType == "image") NewPC.cardIsImage = true;
            if (card.cardType == "video") NewPC.cardIsVideo = true;
            if (card.cardType == "pdf") NewPC.cardIsPdf = true;
            if (card.cardType == "file") NewPC.cardIsFile = true;
            if (card.cardType == "html") NewPC.cardIsHTML = true;

            // Same height and aspect ratio as a placeholder, so swapping one for the other keeps
            // the strip layout.
            NewPC.Height = CardList.ActualHeight - 24;
            NewPC.Width = NewPC.Height * 1.759259259259259;
            NewPC.SwitchSeconds = card.SwitchSeconds;
            // Only cards with an automatic switch interval redraw the main area when their image
            // pointer advances.
            if (card.SwitchSeconds > 0)
                NewPC.CollectionPointerChanged += PresentationCard_CollectionPointerChanged;
            return NewPC;
        }

        /// <summary>
        /// Shows the card again whenever its image pointer moves.
        /// </summary>
        private void PresentationCard_CollectionPointerChanged(object sender, EventArgs e)
        {
            PresentationCard pc = (sender as PresentationCard);
            showViewZone(ref pc);
        }
        /// <summary>
        /// Scrolls the strip so the card's center meets the viewport's center. Layout is updated
        /// first so positions are current. Example: a card at x 1000, 190 wide, in an 800-wide
        /// viewport gives an offset of 1000 - (400 - 95) = 695.
        /// </summary>
        private void centerCardInCardList(ref PresentationCard pc)
        {
            CardList.UpdateLayout();
            System.Windows.Point p; p = new System.Windows.Point();
            p = pc.TranslatePoint(p, CardList);
            double pointOfElement = p.X;
            double pointOfCenterIE = pc.ActualWidth / 2;
            double pointOfCenterParent = this.svCardList.ActualWidth / 2;
            pointOfElement -= pointOfCenterParent - pointOfCenterIE;
            this.svCardList.ScrollToHorizontalOffset(pointOfElement);
        }
        /// <summary>
        /// Moves the active slot from prevIndex to newIndex, shows the result and publishes it.
        /// isClickCard marks a direct click on a card; otherwise a step of one either moves through
        /// the current card's image collection or on to the neighbour.
        /// </summary>
        void ChangeCurrentActiveCard(int prevIndex, int newIndex, bool isClickCard)
        {
            PresentationCard pcTmp;
            VideoProgress.Visibility = Visibility.Collapsed;
            if (meVideoPlayer.Visibility == Visibility.Visible) meVideoPlayer.Stop();
            // With the strip collapsed, the main window's card at newIndex is cloned and shown,
            // and nothing is published.
            if (rdBottomExpander.ActualHeight == 0)
            {
                try
                {

                    pcTmp = (Globals.windowMainScreen.showPresentation.CardList.Children[newIndex] as PresentationCard).Clone();
                    showViewZone(ref pcTmp);
                }
                catch
                { }
                return;
            }
            // A previous index past the end, as after a deletion, is pulled back by one.
            if (!(prevIndex < CardList.Children.Count))
                prevIndex--;
            pcTmp = CardList.Children[prevIndex] as PresentationCard;
            drawCanvas.Children.Clear();
            drwErase.IsDisabled = true;
            // A click always switches straight to the clicked slot and publishes it.
            if (isClickCard)
            {
                switchToNewCard();
                MainImage.Focus();

                showViewZone(ref pcTmp);

                dataContext.signalOwner = "second";
                dataContext.cardPrevIndex = prevIndex;

                dataContext.isCardClicked = isClickCard;

                dataContext.cardActiveIndex = newIndex;

                return;
            }
            callFromContext = false;

            // For a card with an image collection, a one-step move shifts the pointer and stays on
            // the card while the pointer is in range; past either end the next card is taken.
            // Example: three images, pointer 2, step right gives 3, out of range, so the next card
            // becomes active.
            if (pcTmp.imagesCollection.Count > 0)
            {
                if (Math.Abs(newIndex - prevIndex) == 1 && !isClickCard)
                {
                    if (!(newIndex < CardList.Children.Count))
                        return;

                    pcTmp.imagesCollectionPointer = pcTmp.imagesCollectionPointer + (newIndex - prevIndex);
                    if (pcTmp.imagesCollectionPointer >= 0 && pcTmp.imagesCollectionPointer <= pcTmp.imagesCollection.Count - 1)
                        newIndex = prevIndex;
                    else
                    {
                        switchToNewCard();
                    }
                }
                else
                {
                    switchToNewCard();
                }
            }
            else
            {
                // Without a collection, a target past the end of the strip is ignored.
                if (!(newIndex < CardList.Children.Count))
                    return;
                switchToNewCard();
            }

            showViewZone(ref pcTmp);
            publishCardChange();

            // Local helper that publishes the move; it shares prevIndex, newIndex and pcTmp with
            // the enclosing method.
            void publishCardChange()
            {
                dataContext.signalOwner = "second";
                dataContext.cardPrevIndex = prevIndex;
                dataContext.isCardClicked = false;
                dataContext.imagesCollectionPointer = pcTmp.imagesCollectionPointer;
                dataContext.cardActiveIndex = newIndex;
            }

            // Resets and deactivates the old card, makes the new slot active and current, fills
            // its notes and centers it. The load button turns green when a saved drawing file
            // exists for the new card.
            void switchToNewCard()
            {

                try
                {
                    pcTmp.imagesCollectionPointer = 0;
                    pcTmp.setInactive();
                    cardCurrentActiveIndex = newIndex;
                    pcTmp = CardList.Children[newIndex] as PresentationCard;
                    pcTmp.setActive();
                    pcTmp.imagesCollectionPointer = 0;
                    fillNotesAndCheatSheet(pcTmp.cardID);
                    centerCardInCardList(ref pcTmp);
                    if (File.Exists(Globals.cachePath + "dbcache\\" + Globals.teacherID + "\\saved\\" + pcTmp.cardID + ".xml"))
                    {
                        drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF21BA45"));
                    }
                    else
                    {
                        drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#99000000"));
                    }
                }
                catch (Exception ex)
                {
                    Globals.SaveErrorToFile(ex);
                }
            }
        }

        /// <summary>
        /// Steps one slot right or left; the left step stops at slot 0. With the strip hidden the
        /// main window's presentation does the move, otherwise this window does.
        /// </summary>
        void ChangeActiveCardByDirection(string direction)
        {
            if (direction == "right")
            {
                if (cardCurrentActiveIndex == CardList.Children.Count) return;
                if (rdBottomExpander.ActualHeight == 0)
                    Globals.windowMainScreen.showPresentation.ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex + 1, false);
                else
                    ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex + 1, false);
            }
            else
            {
                if (cardCurrentActiveIndex == 0) return;
                if (rdBottomExpander.ActualHeight == 0)
                    Globals.windowMainScreen.showPresentation.ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex - 1, false);
                else
                    ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex - 1, false);
            }

        }
        /// <summary>
        /// Handles the round buttons by name: sound, jump, play/pause, and right arrow; any other
        /// name steps left.
        /// </summary>
        private void Arrows_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucCircleButton currButton = sender as ucCircleButton;
            if (currButton.Name == "bSound")
            {
                try
                {
                    // The slot may be a placeholder, so the main window's card at the same index
                    // is cloned for its sound path. Playback errors are ignored.
                    PresentationCard pc = CardList.Children[cardCurrentActiveIndex] as PresentationCard;

                    if (pc == null)
                        pc = (Globals.windowMainScreen.showPresentation.CardList.Children[cardCurrentActiveIndex] as PresentationCard).Clone();

                    SoundPlayer player = new SoundPlayer(System.AppDomain.CurrentDomain.BaseDirectory + pc.soundFileURI);
                    player.Play();
                }
                catch
                {
                }
                return;
            }
            // Builds a card for the jump target from its media element and newest version, shows
            // it here and publishes a clone to the other screen.
            if (currButton.Name == "bJump")
            {
                PresentationCard pcVisible = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                string id = pcVisible.idToJump;

                media_elements me = Globals.dbcontext.media_elements.Where(mes => mes.id == id).FirstOrDefault();
                media_element_versions mev = Globals.dbcontext.media_element_versions.Where(mee => mee.media_element_id == id).OrderByDescending(x => x.major).ThenByDescending(x => x.minor).FirstOrDefault();


                PresentationCard pc = new PresentationCard();
                pc.cardID = me.id;
                pc.soundFileURI = mev.sound_file_de == null ? "" : mev.sound_file_de;
                pc.idToJump = mev.jump_to_media_element_id == null ? "" : mev.jump_to_media_element_id;

                // Paths starting with "modules" are relative to the application folder; others are
                // used as stored.
                if (mev.preview_image_de.StartsWith("modules"))
                {
                    pc.CardImage = new BitmapImage(new Uri(System.AppDomain.CurrentDomain.BaseDirectory + mev.preview_image_de));
                }
                else
                    pc.CardImage = new BitmapImage(new Uri(mev.preview_image_de));

                bool imagesCollectionCreated = false;
                // With no file path, the first entry of the serialized collection gives the full
                // image path.
                if (mev.file_path_de != "")
                {
                    if (mev.preview_image_de.StartsWith("modules"))
                        pc.fullImageURL = System.AppDomain.CurrentDomain.BaseDirectory + mev.file_path_de;
                    else
                        pc.fullImageURL = mev.file_path_de;
                }
                else
                {
                    var arSer = new Conversive.PHPSerializationLibrary.Serializer();
                    var dataList = (ArrayList)arSer.Deserialize(mev.collection_items_de);
                    Hashtable h = (Hashtable)dataList[0];
                    pc.fullImageURL = h["file_path"].ToString();
                }
                // The collection field holds a PHP-serialized array of tables whose "file_path"
                // entries become the card's image collection, resolved against the application
                // folder. A field that cannot be read leaves the collection empty and the images
                // indicator hidden.
                if (mev.collection_items_de != "")
                {
                    try
                    {
                        var ser = new Conversive.PHPSerializationLibrary.Serializer();
                        var dataList1 = (ArrayList)ser.Deserialize(mev.collection_items_de);
                        for (int i = 0; i < dataList1.Count; i++)
                        {
                            Hashtable h = (Hashtable)dataList1[i];
                            pc.imagesCollection.Add(System.AppDomain.CurrentDomain.BaseDirectory + "\\" + h["file_path"].ToString());
                        }
                        imagesCollectionCreated = true;
                    }
                    catch
                    {
                        //do nothing here
                    }
                }
                pc.Margin = new Thickness(5, 12, 5, 10);
                pc.Height = CardList.Height - 20;
                pc.Width = 190;
                pc.isCheckBoxVisible = Visibility.Collapsed;
                pc.isDownArrowVisible = Visibility.Collapsed;
                pc.isRedLineVisible = Visibility.Collapsed;
                pc.isImagesCircleVisible = imagesCollectionCreated ? Visibility.Visible : Visibility.Collapsed;
                pc.isInfoButtonVisible = true;
                pc.isInfoButtonAlwaysVisible = true;
                pc.isSmallRedLineVisible = Visibility.Collapsed;
                pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                media_types mt = Globals.dbcontext.media_types.AsNoTracking().Where(t => t.id == me.media_type_id).FirstOrDefault();

                if (mt.id.ToString() == "") pc.cardIsImage = true;
                else
                {
                    if (mt.type == "image") pc.cardIsImage = true;
                    if (mt.type == "video") pc.cardIsVideo = true;
                    if (mt.type == "pdf") pc.cardIsPdf = true;
                    if (mt.type == "file") pc.cardIsFile = true;
                    if (mt.type == "html") pc.cardIsHTML = true;
                }
                // Sound and jump buttons are hidden first; showViewZone then shows them again if
                // the target has its own sound or jump.
                bSound.Visibility = bJump.Visibility = Visibility.Collapsed;
                PresentationCard pcJumpTo = pc.Clone();
                showViewZone(ref pc);
                dataContext.signalOwner = "second";
                dataContext.jumpTo = pcJumpTo;
                return;
            }

            if (currButton.Name == "bVideoPlayPause")
            {
                videoPlayPause();
                return;
            }

            if (currButton.Name == "bRightSlideArrow")
            {
                ChangeActiveCardByDirection("right");
                return;
            }
            else
            {
                ChangeActiveCardByDirection("left");
            }


        }

        /// <summary>
        /// Opens the info popup for the clicked card. The visibility handler is detached before
        /// being attached so it stays subscribed once.
        /// </summary>
        void PresentationCard_InfoButtonClick(object sender, RoutedEventArgs e)
        {
            PresentationCard pc = (PresentationCard)sender;
            PopupWindow.TeacherID = Globals.teacherID;
            PopupWindow.pc = pc;
            PopupWindow.cardID = pc.cardID;
            PopupWindow.Visibility = Visibility.Visible;
            PopupWindow.IsVisibleChanged -= PopupWindow_IsVisibleChanged;
            PopupWindow.IsVisibleChanged += PopupWindow_IsVisibleChanged;
        }
        private void PopupWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Treats an element as visible when its top-left or bottom-right corner lies inside the
        /// container, so partly visible cards count. Example: in an 800-wide viewport a card
        /// spanning 750 to 940 counts, and so does one spanning -100 to 90.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect containerRect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return containerRect.Contains(bounds.TopLeft) || containerRect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Turns visible placeholders into real cards in the same slot, then turns real cards
        /// scrolled out of view back into placeholders. The active card is always kept real. Layout
        /// is updated after each pass so the visibility checks see current positions.
        /// </summary>
        void LazyLoadPresentationCard()
        {
            var placeholders = FindVisualChildren<ucMyBorder>(CardList);
            foreach (ucMyBorder umb in placeholders)
            {
                if (!IsUserVisible(umb, svCardList)) continue;
                int itemIndex = CardList.Children.IndexOf(umb);


                PresentationCard pc = getPresentationCard(Globals.windowMainScreen.showPresentation.dCardList[umb.cardID]);

                pc.MouseLeftButtonUp += PresentationCard_Click;

                CardList.Children.Remove(umb);
                CardList.Children.Insert(itemIndex, pc);
            }

            CardList.UpdateLayout();

            int firstVisibleIndex = -1;
            {
                var cards = FindVisualChildren<PresentationCard>(CardList);
                foreach (PresentationCard pc in cards)
                {
                    if (IsUserVisible(pc, svCardList))
                    {
                        if (firstVisibleIndex == -1)
                            firstVisibleIndex = CardList.Children.IndexOf(pc);
                        continue;
                    }

                    if (pc.isActive) continue;

                    pc.MouseLeftButtonUp -= PresentationCard_Click;
                    pc.InfoButtonClick -= PresentationCard_InfoButtonClick;
                    int itemIndex = CardList.Children.IndexOf(pc);

                    ucMyBorder ucmb = getFakeCard(pc.cardID);

                    CardList.Children.Remove(pc);
                    CardList.Children.Insert(itemIndex, ucmb);
                }

                CardList.UpdateLayout();

            }
        }
        /// <summary>
        /// Toggles the strip. When hidden it is reopened with a 15-high expander and the last strip
        /// height; when shown its height is remembered and both rows collapse to 0. Afterwards
        /// visible slots are loaded and the active slot is made a real, active card and centered.
        /// </summary>
        private void bShowSlideList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (rdBottomExpander.ActualHeight != 15)
            {
                rdBottomExpander.Height = new GridLength(15);
                rdBottomSlider.Height = new GridLength(lastCardListHeight);
                bAllowDragDrop.Visibility = Visibility.Visible;
            }
            else
            {
                lastCardListHeight = rdBottomSlider.ActualHeight;
                rdBottomExpander.Height = new GridLength(0);
                rdBottomSlider.Height = new GridLength(0);
                bAllowDragDrop.Visibility = Visibility.Hidden;
            }
            LazyLoadPresentationCard();
            CardList.Children.OfType<PresentationCard>().ToList().ForEach(b => b.setInactive());
            var activeSlot = CardList.Children[cardCurrentActiveIndex];
            if (activeSlot.GetType() == typeof(PresentationCard))
            {
                (activeSlot as PresentationCard).setActive();
            }
            else
            {
                ucMyBorder umb = activeSlot as ucMyBorder;
                PresentationCard pcb = getPresentationCard(Globals.windowMainScreen.showPresentation.dCardList[umb.cardID]);
                pcb.MouseLeftButtonUp += PresentationCard_Click;
                CardList.Children.Remove(umb);
                CardList.Children.Insert(cardCurrentActiveIndex, pcb);
                centerCardInCardList(ref pcb);
                pcb.setActive();
            }
        }

        /// <summary>
        /// Closes the drawing panel, clears the canvas and drops any shape in progress.
        /// </summary>
        private void HideDrawPanel()
        {
            isCanvasActivated = false;
            cdDrawPanel.Width = new GridLength(0);
            gridCanvas.Visibility = Visibility.Collapsed;
            drawCanvas.Children.Clear();
            rect = null;
            elip = null;
            brush = null;
            arrow = null;
            tb = null;
        }
        /// <summary>
        /// A zero-width panel opens at 150 in brush mode and the other screen is told to show its
        /// canvas. Otherwise drawing mode ends, the other screen is told to hide and clear, and the
        /// panel closes.
        /// </summary>
        private void bShowDrawPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cdDrawPanel.ActualWidth == 0)
            {
                isCanvasActivated = true;
                ActivateDisactivateCanvasForDraw();
                gridCanvas.Visibility = Visibility.Visible;
                SyncCanvasSizeImage();
                drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;

                if (lastSelectedBrush != drwBrush)
                {
                    lastSelectedBrush.IsActive = false;
                    lastSelectedBrush = drwBrush;
                    lastSelectedBrush.IsActive = true;
                }
                cdDrawPanel.Width = new GridLength(150);
                dataContext.signalOwner = "second";
                dataContext.ShowHideCanvas = true;
            }
            else
            {
                isCanvasActivated = false;
                ActivateDisactivateCanvasForDraw();
                dataContext.signalOwner = "second";
                dataContext.ShowHideCanvas = false;
                dataContext.NotifyPropertyChanged("ClearAll");
                HideDrawPanel();
            }
        }

        /// <summary>
        /// Selects the clicked wrapper alone, makes it the erase target and enables the eraser.
        /// </summary>
        private void uc_PreviewMouseLeftButtonDown(object cc, MouseButtonEventArgs e)
        {
            deselectAllContentControls();
            isCanvasActivated = false;
            Selector.SetIsSelected((Control)cc, true);
            lastControlSelected = (ContentControl)cc;
            drwErase.IsDisabled = false;
        }

        /// <summary>
        /// The mouse wheel scrolls the strip sideways: a positive delta of 120 moves the offset 120
        /// to the left.
        /// </summary>
        private void SvCardList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        #region cardsInCardListMove
        /// <summary>
        /// A press on a card, not the strip background, arms a possible drag.
        /// </summary>
        private void sp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source == CardList || e.Source == svCardList)
                return;
            _isDown = true;
            _startPoint = e.GetPosition(CardList);
        }
        /// <summary>
        /// Ends a drag and releases the card's capture.
        /// </summary>
        private void sp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_realDragSource == null)
                return;
            _isDown = false;
            _isDragging = false;
            _realDragSource.ReleaseMouseCapture();
        }
        private void sp_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                try
                {
                    if ((_isDragging == false) && ((Math.Abs(e.GetPosition(CardList).X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance)
                        || (Math.Abs(e.GetPosition(CardList).Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)))
                    {
                        _isDragging = true;
                        _realDragSource = e.Source as PresentationCard;
                        _realDragSource.CaptureMouse();
                        _startIndexOfDragElement = CardList.Children.IndexOf(_realDragSource);
                        _dummyDragSource = new PresentationCard();
                        _dummyDragSource.CardImage = _realDragSource.CardImage;
                        _dummyDragSource.isRedLineVisible = _realDragSource.isRedLineVisible;
                        _dummyDragSource.isCheckBoxVisible = Visibility.Hidden;
                        _dummyDragSource.isDownArrowVisible = Visibility.Hidden;
                        _dummyDragSource.isDeleteButtonVisible = true;
                        _dummyDragSource.isImagesCircleVisible = _realDragSource.isImagesCircleVisible;
                        DragDrop.DoDragDrop(_dummyDragSource, new System.Windows.DataObject("PresentationCard", _realDragSource, true), System.Windows.DragDropEffects.Copy);
                    }
                }
                catch (Exception ex)
                {
                    Globals.SaveErrorToFile(ex);
                }
            }
        }
        /// <summary>
        /// Reorders live during the drag: when the cursor enters a different card, the real card
        /// moves into that slot, [from, to] is published, and the active index follows if the moved
        /// card is active.
        /// </summary>
        private void sp_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("PresentationCard"))
                {
                    e.Effects = DragDropEffects.Copy;
                    PresentationCard pcUnderCursor = e.Source as PresentationCard;
                    int idxTarget = -1, idx = 0;
                    foreach (object child in CardList.Children)
                    {
                        if (child.Equals(pcUnderCursor))
                        {
                            idxTarget = idx;
                            break;
                        }
                        idx++;
                    }
                    if (idxTarget != -1 && idxTarget != _startIndexOfDragElement)
                    {
                        _startIndexOfDragElement = idxTarget;
                        dataContext.signalOwner = "second";
                        dataContext.reorderIndexes = new int[] { CardList.Children.IndexOf(_realDragSource), idxTarget };
                        CardList.Children.Remove(_realDragSource);
                        CardList.Children.Insert(idxTarget, _realDragSource);
                        if (_realDragSource.isActive)
                            cardCurrentActiveIndex = idxTarget;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }
        private void PresentationContent_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {

        }
        /// <summary>
        /// Ends the drag state when a card is dropped.
        /// </summary>
        private void sp_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("PresentationCard"))
            {
                _isDown = false;
                _isDragging = false;
                _realDragSource.ReleaseMouseCapture();
            }
        }
        #endregion
        /// <summary>
        /// Shows or hides the notes panel.
        /// </summary>
        private void bShowNotes_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (NotesTopPanel.Visibility == Visibility.Collapsed)
                NotesTopPanel.Visibility = Visibility.Visible;
            else
                NotesTopPanel.Visibility = Visibility.Collapsed;
        }

        DispatcherTimer videoTimer;

        /// <summary>
        /// Every half second while playing and not being dragged, writes the position in seconds
        /// into the bar, whose maximum is the clip length in seconds, and stops at the end.
        /// </summary>
        void videoTimer_Tick(object sender, EventArgs e)
        {
            if (!pbIsDragging && isVideoPlaying)
            {
                VideoProgress.Value = meVideoPlayer.Position.TotalSeconds;
                if (VideoProgress.Value == VideoProgress.Maximum)
                {
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }
            }
        }

        /// <summary>
        /// Converts a click position into a bar value. Example: x 150 on a 600-wide bar with a
        /// maximum of 120 gives 30.
        /// </summary>
        private void setVideoProgressPosition(double MousePosition)
        {
            double widthPerc = MousePosition / VideoProgress.ActualWidth;

            VideoProgress.Value = widthPerc * VideoProgress.Maximum;
        }
        private void VideoProgress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double mouseX = e.GetPosition(VideoProgress).X;
            setVideoProgressPosition(mouseX);
            pbIsDragging = true;

        }
        private void VideoProgress_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                double mouseX = e.GetPosition(VideoProgress).X;
                setVideoProgressPosition(mouseX);
            }
        }
        /// <summary>
        /// Seeks to the same fraction of the clip, in ticks, and publishes that tick position for
        /// the other screen.
        /// </summary>
        private void VideoProgress_MouseUp(object sender, MouseButtonEventArgs e)
        {
            long toSeek = (long)(meVideoPlayer.NaturalDuration.TimeSpan.Ticks * (VideoProgress.Value / VideoProgress.Maximum));
            meVideoPlayer.Position = TimeSpan.FromTicks(toSeek);
            pbIsDragging = false;
            dataContext.signalOwner = "second";
            dataContext.videoPosition = toSeek;
        }

        

        /// <summary>
        /// Sets the bar to the clip length in seconds, shows it from zero, and starts the hide
        /// timer; the tick handler is detached before being attached so it runs once per tick.
        /// </summary>
        private void MeVideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            VideoProgress.Maximum = meVideoPlayer.NaturalDuration.TimeSpan.TotalSeconds;
            VideoProgress.Visibility = Visibility.Visible;
            VideoProgress.Value = 0;
            isVideoPlaying = Globals.isAutoPlayVideos == 1 ? true : false;
            VideoProgressHider.Start();
            VideoProgressHider.Tick -= VideoProgressHider_Tick;
            VideoProgressHider.Tick += VideoProgressHider_Tick;
        }

        /// <summary>
        /// Stops the timer and hides the progress bar.
        /// </summary>
        private void VideoProgressHider_Tick(object sender, EventArgs e)
        {
            try
            {
                VideoProgressHider.Stop();
                VideoProgress.Visibility = Visibility.Collapsed;
            }
            catch { }
        }

        /// <summary>
        /// Any mouse move during playback shows the bar and restarts the three-second hide timer.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isVideoPlaying)
            {
                VideoProgress.Visibility = Visibility.Visible;
                VideoProgressHider.Stop();
                VideoProgressHider.Tick -= VideoProgressHider_Tick;
                VideoProgressHider.Tick += VideoProgressHider_Tick;
                VideoProgressHider.Start();
            }
        }

        /// <summary>
        /// Writes the canvas as XAML to the per-card file, with the canvas's current Width and
        /// Height added to the root so loading can rescale. An empty canvas deletes any saved file
        /// and greys out the load button. A failure is logged and shown in a message, and
        /// CanvasSaved is not published.
        /// </summary>
        private void bSaveCanvas(string filePath)
        {
            try
            {
                if (drawCanvas.Children.Count > 0)
                {
                    for (int i = 0; i < drawCanvas.Children.Count; i++)
                    {
                        ContentControl cc = drawCanvas.Children[i] as ContentControl;
                        // Strokes loaded as vector paths are written as they are.
                        if (cc != null && cc.Name.Contains("brush") && cc.Content is Image img)
                        {
                            BitmapImage imgsource = img.Source as BitmapImage;
                            string fn = Guid.NewGuid().ToString() + ".png";
                            Globals.SaveImageToFile(imgsource, Globals.cachePath + "Temp\\" + fn);
                            img.Source = new BitmapImage(new Uri(Globals.cachePath + "\\Temp\\" + fn));
                        }
                    }
                    string stringContentCanvas = System.Windows.Markup.XamlWriter.Save(drawCanvas);
                    XmlDocument originalCanvas = new XmlDocument();
                    originalCanvas.LoadXml(stringContentCanvas);
                    XmlElement root = originalCanvas.DocumentElement;
                    double canvasWidth = drawCanvas.ActualWidth;
                    double canvasHeight = drawCanvas.ActualHeight;
                    var xw = originalCanvas.CreateAttribute("Width");
                    xw.Value = canvasWidth.ToString();
                    var xh = originalCanvas.CreateAttribute("Height");
                    xh.Value = canvasHeight.ToString();
                    root.Attributes.Append(xw);
                    root.Attributes.Append(xh);
                    stringContentCanvas = originalCanvas.OuterXml;
                    FileStream fs = System.IO.File.Create(filePath);
                    StreamWriter sWriter = new StreamWriter(fs);
                    sWriter.Write(stringContentCanvas);
                    sWriter.Close();
                    fs.Close();
                    drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF21BA45"));
                    drwLoad.IsDisabled = false;
                }
                else
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                    drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#99000000"));
                    drwLoad.IsDisabled = true;
                }



            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
                MessageBox.Show("Die Zeichnung konnte nicht gespeichert werden.", "Fehler");
                return;
            }
            dataContext.signalOwner = "second";
            dataContext.NotifyPropertyChanged("CanvasSaved");
        }
        /// <summary>
        /// Restores a saved drawing. A missing file does nothing. The canvas is cleared and the
        /// name counters reset, so restored items are renumbered from 0. Each item type is read in
        /// turn and placed by the ratio of the saved size to this canvas. Example: saved 1600 wide
        /// and loaded at 800 gives 2, so a left of 400 becomes 200.
        /// </summary>
        private void bLoadCanvas(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
                return;
            drawCanvas.Children.Clear();
            Globals.rectID = 0;
            Globals.elipID = 0;
            Globals.arrowID = 0;
            Globals.brushID = 0;
            Globals.textboxID = 0;

            dataContext = this.DataContext as DC_Canvas;

            try
            {
                XmlDocument originalCanvas = new XmlDocument();
                originalCanvas.Load(filePath);
                XmlNamespaceManager nsMgr = new XmlNamespaceManager(originalCanvas.NameTable);
                // Prefixes for the XPath queries: "smc" for WPF presentation elements and "st" for
                // this program's own shape types.
                nsMgr.AddNamespace("st", "clr-namespace:PrivaZo;assembly=PrivaZo");
                nsMgr.AddNamespace("s", "clr-namespace:System;assembly=mscorlib");
                nsMgr.AddNamespace("smc", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                XmlElement root = originalCanvas.DocumentElement;
                double oldResolutionX = Convert.ToDouble(root.Attributes["Width"].Value) / drawCanvas.ActualWidth;
                double oldResolutionY = Convert.ToDouble(root.Attributes["Height"].Value) / drawCanvas.ActualHeight;

                XmlNodeList nodeList = root.SelectNodes("//smc:ContentControl/smc:Rectangle", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    rect = new Rectangle
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(nodeList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(nodeList[i].Attributes["StrokeThickness"].Value, System.Globalization.CultureInfo.InvariantCulture),
                        Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                        Name = "rect_" + Globals.rectID.ToString()
                    };

                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();
                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;

                    rect.Width = double.NaN;
                    rect.Height = double.NaN;
                    rect.IsHitTestVisible = false;

                    cc.Content = rect;
                    cc.Name = "uc_" + rect.Name;
                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;
                    Globals.rectID++;
                }

                nodeList = root.SelectNodes("//smc:ContentControl/smc:Ellipse", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    elip = new Ellipse
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(nodeList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(nodeList[i].Attributes["StrokeThickness"].Value, System.Globalization.CultureInfo.InvariantCulture),
                        Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                        Name = "elip_" + Globals.elipID.ToString()
                    };

                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();
                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;
                    elip.Width = double.NaN;
                    elip.Height = double.NaN;
                    elip.IsHitTestVisible = false;

                    cc.Content = elip;
                    cc.Name = "uc_" + elip.Name;
                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;
                    Globals.elipID++;
                }

                // Arrow endpoints are kept as saved; the fill stretch maps them into the rescaled
                // wrapper.
                nodeList = root.SelectNodes("//smc:ContentControl/st:ArrowLine", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    arrow = new ArrowLine
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(nodeList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(nodeList[i].Attributes["StrokeThickness"].Value, System.Globalization.CultureInfo.InvariantCulture),
                        Name = "arrow_" + Globals.arrowID.ToString()
                    };

                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();
                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;

                    arrow.Stretch = Stretch.Fill;
                    arrow.IsHitTestVisible = false;
                    arrow.X1 = Convert.ToDouble(nodeList[i].Attributes["X1"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    arrow.X2 = Convert.ToDouble(nodeList[i].Attributes["X2"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    arrow.Y1 = Convert.ToDouble(nodeList[i].Attributes["Y1"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    arrow.Y2 = Convert.ToDouble(nodeList[i].Attributes["Y2"].Value, System.Globalization.CultureInfo.InvariantCulture);

                    cc.Content = arrow;
                    cc.Name = "uc_" + arrow.Name;
                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;
                    Globals.arrowID++;
                }

                nodeList = root.SelectNodes("//smc:ContentControl/smc:Path", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();
                    anchorPoint = new System.Windows.Point(Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture));
                    brush = new PathFigure
                    {
                        StartPoint = anchorPoint
                    };

                    // Stroke geometry comes from the Data attribute, or from the nested geometry's
                    // Figures when written as a child element.
                    string pathData = nodeList[i].Attributes["Data"] != null ? nodeList[i].Attributes["Data"].Value : nodeList[i].FirstChild.FirstChild.Attributes["Figures"].Value;
                    currentPath = new Path
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(nodeList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(nodeList[i].Attributes["StrokeThickness"].Value, System.Globalization.CultureInfo.InvariantCulture),
                        Data = System.Windows.Media.Geometry.Parse(pathData),
                        Name = "brush_" + Globals.brushID.ToString()
                    };

                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;

                    currentPath.IsHitTestVisible = false;
                    currentPath.Stretch = Stretch.Fill;

                    cc.Content = currentPath;
                    cc.Name = "uc_" + currentPath.Name;

                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;
                    Globals.brushID++;
                }
                // Bitmap strokes load from the file URI in their Source attribute and take brush
                // names.
                nodeList = root.SelectNodes("//smc:ContentControl/smc:Image", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();

                    anchorPoint = new System.Windows.Point(Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture));
                    Image img = new Image();
                    img.Source = new BitmapImage(new Uri(nodeList[i].Attributes["Source"].Value));
                    img.Name = "brush_" + Globals.brushID.ToString();

                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;

                    img.IsHitTestVisible = false;
                    img.Stretch = Stretch.Fill;

                    cc.Content = img;
                    cc.Name = "uc_brush_" + Globals.brushID.ToString();

                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += (clicked, args) =>
                    {
                        deselectAllContentControls();
                        Selector.SetIsSelected((Control)clicked, true);
                        lastControlSelected = (ContentControl)clicked; drwErase.IsDisabled = false;
                    };
                    Globals.brushID++;
                }

                // Text items keep their saved names and become read-only Viewbox wrappers that
                // reopen for editing on double-click.
                nodeList = root.SelectNodes("//smc:ContentControl/smc:Viewbox", nsMgr);
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode node = nodeList[i].ParentNode;
                    ContentControl cc = new ContentControl();

                    XmlNode tbNode = nodeList[i].FirstChild;
                    TextBox tb = new TextBox();
                    tb.FontSize = Convert.ToDouble(tbNode.Attributes["FontSize"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    tb.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    tb.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(tbNode.Attributes["Foreground"].Value));
                    tb.FontWeight = System.Windows.FontWeights.Bold;
                    tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderThickness = new Thickness(0);
                    tb.AcceptsReturn = true;
                    tb.IsReadOnly = false;
                    tb.Name = tbNode.Attributes["Name"].Value;
                    tb.Text = tbNode.InnerText;
                    tb.LostFocus += textBox_LostFocus;

                    Canvas.SetTop(cc, Convert.ToDouble(node.Attributes["Canvas.Top"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY);
                    Canvas.SetLeft(cc, Convert.ToDouble(node.Attributes["Canvas.Left"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX);
                    cc.Width = Convert.ToDouble(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionX;
                    cc.Height = Convert.ToDouble(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture) / oldResolutionY;

                    Viewbox vb = new Viewbox();
                    vb.Margin = new Thickness(0);
                    vb.Stretch = Stretch.Fill;
                    vb.Width = double.NaN;
                    vb.Height = double.NaN;

                    vb.Child = null;
                    vb.Child = tb;
                    tb.IsHitTestVisible = false;
                    vb.IsHitTestVisible = false;

                    cc.Content = vb;
                    cc.Name = "uc_" + tb.Name;

                    drawCanvas.Children.Add(cc);
                    cc.PreviewMouseLeftButtonDown += uc_PreviewMouseLeftButtonDown;
                    cc.PreviewMouseDoubleClick += textBoxStartEdit;
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
            // Ends in select mode by running the select button's handler with a made-up mouse
            // event, which also closes text edits and applies selection styles.
            lastSelectedBrush = drwSelect;
            this.ucTristateButtonWithIcon_PreviewMouseLeftButtonUp(lastSelectedBrush, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
        }

        /// <summary>
        /// Leaving the window closes any open text edit.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            textBoxEndEdit();
        }

        /// <summary>
        /// Space, F5 and period toggle, play and pause the video when it is visible. While a
        /// re-edited text has focus, the keys stay with it and card navigation is skipped.
        /// Otherwise left and right step through cards, and the key is marked handled.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space && meVideoPlayer.Visibility == Visibility.Visible)
            {
                this.videoPlayPause();
            }
            if (e.Key == Key.F5 && meVideoPlayer.Visibility == Visibility.Visible && !isVideoPlaying)
            {
                this.videoPlay();
            }
            if (e.Key == Key.OemPeriod && meVideoPlayer.Visibility == Visibility.Visible && isVideoPlaying)
            {
                this.videoPause();
            }

            IInputElement element = Keyboard.FocusedElement;
            if (element is TextBox)
            {
                TextBox focusedTextBox = element as TextBox;
                if (focusedTextBox.Parent is Viewbox)
                {
                    Viewbox parent = focusedTextBox.Parent as Viewbox;
                    if (parent.Parent is Grid)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.Right)
            {
                this.ChangeActiveCardByDirection("right");
            }
            if (e.Key == System.Windows.Input.Key.Left)
            {
                this.ChangeActiveCardByDirection("left");
            }
            e.Handled = true;
        }

        /// <summary>
        /// Detaches from the shared context and releases the strip, image, browser, progress timer
        /// and video source.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            dataContext.PropertyChanged -= dcc_PropertyChanged;
            CardList.Children.Clear();

            MainImage.Source = null;
            wbMainHTML.Dispose();
            videoTimer.Stop();
            videoTimer.Tick -= videoTimer_Tick;
            meVideoPlayer.Source = null;
        }


        /// <summary>
        /// A click in the left half of the main area steps back, in the right half forward, unless
        /// drawing is active or a browser card is shown. Example: in a 1000-wide area, x 300 steps
        /// left.
        /// </summary>
        private void MainZone_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isCanvasActivated || !isClickToChangeActive) return;
            double halfWidth = MainZone.ActualWidth / 2;
            double xMousePos = e.GetPosition(MainZone).X;
            if (xMousePos < halfWidth)
                ChangeActiveCardByDirection("left");
            else
                ChangeActiveCardByDirection("right");
        }

        /// <summary>
        /// A sideways scroll during touch marks the next mouse-up to be swallowed, so a touch pan
        /// does not also act as a click. Each sideways scroll also reloads visible slots.
        /// </summary>
        private void SvCardList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange == 0) return;

            if (_isTouchDown)
                _isScrolled = true;
            else
                _isScrolled = false;
            LazyLoadPresentationCard();
        }

        /// <summary>
        /// Flips the button between red and green. Green turns touch panning off; red allows
        /// horizontal touch panning with fixed deceleration and ratio.
        /// </summary>
        private void BAllowDragDrop_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragButtonGreen)
            {
                bAllowDragDrop.NormalBackground = bAllowDragDrop.NormalBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(174, 3, 40));
                bAllowDragDrop.MouseOverBackground = bAllowDragDrop.MouseOverBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(182, 11, 48));
            }
            else
            {
                bAllowDragDrop.NormalBackground = bAllowDragDrop.NormalBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(33, 186, 69));
                bAllowDragDrop.MouseOverBackground = bAllowDragDrop.MouseOverBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 171, 57));
            }
            dragButtonGreen = !dragButtonGreen;
            if (dragButtonGreen)
            {
                svCardList.PanningMode = System.Windows.Controls.PanningMode.None;
            }
            else
            {
                svCardList.PanningMode = System.Windows.Controls.PanningMode.HorizontalOnly;
                svCardList.PanningDeceleration = 0.5;
                svCardList.PanningRatio = 1;
            }
        }

        /// <summary>
        /// Tracks touch contact so SvCardList_ScrollChanged can tell a touch pan from other
        /// scrolling.
        /// </summary>
        private void SvCardList_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            _isTouchDown = true;
        }

        private void SvCardList_PreviewTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            _isTouchDown = false;
        }

        /// <summary>
        /// Swallows the mouse-up that follows a touch pan of the strip, then clears the flag.
        /// </summary>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isScrolled)
            {
                _isScrolled = false;
                e.Handled = true;
            }
        }
    }
}
