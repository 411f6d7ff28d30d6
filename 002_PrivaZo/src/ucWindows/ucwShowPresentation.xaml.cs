/*
 * Presentation view control: a scrollable list of slide cards, a drawing overlay on the main
 * image, an embedded browser and an optional lesson clock. To keep the list light, a 200 ms timer
 * runs LazyLoadPresentationCard. It swaps placeholder ucMyBorder elements that have scrolled into
 * view for real PresentationCard objects, looked up in dCardList by cardID, and turns off-screen,
 * inactive cards back into placeholders. Touch handlers tell a tap from a scroll before they reuse
 * the mouse click handler. startInit sets up the DataContext, brushes, clock timer, browser hook
 * and media types. Size changes reach the cards and slides only after a 500 ms delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
using TheArtOfDev.HtmlRenderer.WPF;
using CefSharp.Wpf;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Runtime.InteropServices.ComTypes;
using PrivaZo.Classes;
using PrivaZo.UserControls;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaction logic for ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// True only while Globals.windowShowPresentation2 holds a window; no state of this control
        /// is involved.
        /// </summary>
        public bool isWindow2Opened
        {
            get
            {
                return Globals.windowShowPresentation2 != null;
            }
        }

        /// <summary>
        /// Cast with "as", so it is null until startInit assigns a DC_Canvas, or if something else
        /// is set; WbMainHTML_AddressChanged returns early in that case.
        /// </summary>
        public DC_Canvas dataContext
        {
            get
            {
                return this.DataContext as DC_Canvas;
            }
        }

        WindowState mWindowState;
        WindowStyle mWindowStyle;
        ResizeMode mResizeMode;

        DispatcherTimer dTimeout;

        /** 
        * returns descendent elements of the depObj which are of type T
        * @param depObj - dependency object having descendent elements
        */
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first walk: a matching child is yielded before its own descendants, and a null
            // root yields nothing. The walk is lazy, so the tree is read while the caller
            // iterates.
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

        Brush soundOnBrush;
        Brush soundOffBrush;

        long totalSeconds = 0;

        PresentationCard newPC;

        private bool _isDown;
        private bool _isDragging;
        private Point _startPoint;
        bool isVideoPlaying;
        bool isPresentationChanged;

        PresentationCard _realDragSource;
        int _startIndexOfDragElement;
        PresentationCard _smallCardDragSource;

        ucTristateButtonWithIcon lastSelectedBrush;
        Color lastSelectedColor;

        /// <summary>
        /// Exchanges the two referenced values through a temporary.
        /// </summary>
        static void Swap<T>(ref T x, ref T y)
        {
            T t = y;
            y = x;
            x = t;
        }
        /// <summary>
        /// Deep copy by a XAML round trip: the element is written to XAML text, parsed as XML and
        /// read back, so event handlers attached in code are not carried to the copy.
        /// </summary>
        FrameworkElement Clone(FrameworkElement e)
        {
            XmlDocument output = new XmlDocument();
            output.LoadXml(XamlWriter.Save(e));
            return (FrameworkElement)XamlReader.Load(new XmlNodeReader(output));
        }

        // for manipulation drawing indents
        double ContentControlWidthStep;
        double ContentControlHeightStep;

        int TextBoxLastLongestLength;

        teacher_settings teacher_settings;

        private EzSockets.EzSocketListener ezSocketServer = new EzSockets.EzSocketListener();

        DispatcherTimer showLessonTimeTimer;
        DispatcherTimer videoTimer;
        DispatcherTimer fillTimer;

        /// <summary>
        /// Only creates and configures the timer; it does not start it. Each tick re-runs
        /// LazyLoadPresentationCard, so visible placeholders are realised within about 200 ms of
        /// scrolling.
        /// </summary>
        private void createFillTimer()
        {
            fillTimer = new DispatcherTimer();
            fillTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            fillTimer.Tick += (_, args) =>
            {
                LazyLoadPresentationCard();
            };
        }

        List<Dictionary<string, string>> lMediaTypes;
        #region Zeichnungsvariabelen
        /// <summary>
        /// Packs the channels as 0xAARRGGBB; opaque red (A=255, R=255) gives 0xFFFF0000. 255
        /// &lt;&lt; 24 overflows int to a negative value, but the cast to uint keeps the same bits.
        /// </summary>
        static uint ColorToUInt(Color color)
        {
            return (uint)((color.A << 24) | (color.R << 16) |
                          (color.G << 8) | (color.B << 0));
        }

        /** calculate shape size given explicit and actual size */
        static double ShapeSize(double explicitSize, double actualSize)
        {
            if (!double.IsNaN(actualSize) && actualSize > 0)
                return actualSize;
            if (!double.IsNaN(explicitSize) && explicitSize > 0)
                return explicitSize;
            return 0;
        }

        PathFigure currentFigure; /** currently drawn figure */

        /** sync MainImage1 (draw overlay) with MainImage (main source) */
        void SyncCanvasSizeImage()
        {
            // Copies the source only when the main image has one and it differs; a null main
            // source leaves the overlay unchanged.
            if (MainImage1 == null || MainImage == null)
                return;

            if (MainImage.Source != null && MainImage1.Source != MainImage.Source)
                MainImage1.Source = MainImage.Source;
        }

        /// <summary>
        /// A numeric string becomes a hex colour: "255" gives "#FF", and "-1" gives "#FFFFFFFF"
        /// because negative ints format as two's complement. Any other string, such as "Red", is
        /// returned as is.
        /// </summary>
        private string getColorAttribute(string color)
        {
            if (int.TryParse(color, out int intColor))
            {
                return "#" + intColor.ToString("X");
            }

            return color;
        }
        #endregion

        private SoundPlayer sp;

        #region touch support
        /** Touch Support */
        private void SvCardList_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true; // Blockiert die Standard-ScrollViewer-Key-Handler
        }

        /// <summary>
        /// Maps the element's bounds into container coordinates. The element counts as visible if
        /// its top-left or bottom-right corner lies inside the container, so an element larger than
        /// the container on both ends counts as hidden.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Moves a card from mouse clicks to touch handling; removeTouchEvents undoes this exactly.
        /// </summary>
        void setTouchEvents(ref PresentationCard pc)
        {
            pc.MouseLeftButtonUp -= PresentationCard_Click;

            pc.TouchDown += PresentationCard_TouchDown;
            pc.TouchMove += PresentationCard_TouchMove;
            pc.TouchUp += PresentationCard_TouchUp;
        }

        void removeTouchEvents(ref PresentationCard pc)
        {
            pc.TouchDown -= PresentationCard_TouchDown;
            pc.TouchMove -= PresentationCard_TouchMove;
            pc.TouchUp -= PresentationCard_TouchUp;

            pc.MouseLeftButtonUp += PresentationCard_Click;
        }

        /// <summary>
        /// A touch counts as a click only if no TouchMove fired since TouchDown. The click handler
        /// receives synthesized mouse arguments with timestamp 0.
        /// </summary>
        void PresentationCard_TouchUp(object sender, TouchEventArgs e)
        {
            if (!isScrollGesture)
            {
                PresentationCard_Click(sender, new System.Windows.Input.MouseEventArgs(Mouse.PrimaryDevice, 0));
            }
        }

        void PresentationCard_TouchMove(object sender, TouchEventArgs e)
        {
            // Any move, however small, marks the gesture as a scroll and cancels the click on
            // TouchUp.
            isScrollGesture = true;
        }

        void PresentationCard_TouchDown(object sender, TouchEventArgs e)
        {
            isScrollGesture = false;
        }

        Point _touchStartPoint;
        PresentationCard _touchDragSource;
        int _startIndexOfTouchDragElement;

        /// <summary>
        /// Runs in two passes over CardList. The first realises visible placeholders; the second
        /// turns realised cards that are off-screen and inactive back into placeholders, unhooking
        /// their handlers first.
        /// </summary>
        private void LazyLoadPresentationCard()
        {
            foreach (ucMyBorder ucFakeCard in FindVisualChildren<ucMyBorder>(CardList))
            {
                if (!IsUserVisible(ucFakeCard, svCardList))
                {
                    continue;
                }

                // The replacement goes in at the same index, so card order is kept.
                int index = CardList.Children.IndexOf(ucFakeCard);

                PresentationCard realPresentationCard = getPresentationCard(dCardList[ucFakeCard.cardID]);
                // PresentationCard events:
                realPresentationCard.AllowDrop = true;
                realPresentationCard.MouseLeftButtonUp += PresentationCard_Click;

                CardList.Children.Remove(ucFakeCard);
                CardList.Children.Insert(index, realPresentationCard);
            }

            // Forces a layout so the new cards have real sizes and positions before the second
            // pass tests their visibility.
            CardList.UpdateLayout();

            // remove unused pScreen
            int firstActiveCard = -1;
            foreach (PresentationCard realCard in FindVisualChildren<PresentationCard>(CardList))
            {
                if (IsUserVisible(realCard, svCardList))
                {
                    if (firstActiveCard == -1)
                        firstActiveCard = CardList.Children.IndexOf(realCard);
                    continue;
                }

                // The active card stays realised even when it is scrolled out of view.
                if (realCard.isActive)
                {
                    continue;
                }

                // change realCard to fake card
                
                realCard.MouseLeftButtonUp -= PresentationCard_Click;
                realCard.InfoButtonClick -= PresentationCard_InfoButtonClick;
                realCard.DeleteFromShowPresentation -= PresentationCard_DefFromButtonClick;

                int index = CardList.Children.IndexOf(realCard);
                ucMyBorder fakeCard = getFakeCard(realCard.cardID);

                CardList.Children.Remove(realCard);
                CardList.Children.Insert(index, fakeCard);
            }
            CardList.UpdateLayout();
        }
        #endregion

        void startInit()
        {
            // Each call replaces any previous DataContext with a fresh DC_Canvas.
            this.DataContext = new DC_Canvas();

            soundOnBrush = new SolidColorBrush(Color.FromArgb(255, 33, 186, 69)); // 21BA45
            soundOffBrush = new SolidColorBrush(Color.FromArgb(255, 197, 21, 59)); // Red

            blTimer.Visibility = Globals.isShowClock == 1 ? Visibility.Visible : Visibility.Collapsed;

            // The clock timer is created only once, so a repeated call adds no second Tick
            // handler. With isShowClock not 1, no timer is created.
            if (showLessonTimeTimer == null && Globals.isShowClock == 1)
            {
                showLessonTimeTimer = new DispatcherTimer();
                showLessonTimeTimer.Interval = new TimeSpan(0, 0, 1);
                showLessonTimeTimer.Tick += dispatcherTimer_Tick;
                showLessonTimeTimer.Start();
            }

            totalSeconds = 0;

            lastSelectedBrush = drwBrush;

            // Reads the current BrushColor background colour channel by channel and stores it as
            // the starting drawing colour, with drwBrush as the starting tool.
            byte a = ((Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).A;
            byte g = ((Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).G;
            byte r = ((Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).R;
            byte b = ((Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).B;

            lastSelectedColor = Color.FromArgb(a, r, g, b);

            wbMainHTML.AddressChanged += WbMainHTML_AddressChanged;

            string query = @"SELECT * FROM media_types WHERE type is not null";
            // Keeps the media_types rows with a non-null type as a list of string dictionaries.
            lMediaTypes = db.Execute(query);
        }

        /// <summary>
        /// Marks "main" as the source of the change before it publishes the new URL, so listeners
        /// can tell where the navigation came from.
        /// </summary>
        private void WbMainHTML_AddressChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (dataContext == null)
                return;

            dataContext.signalOwner = "main";
            dataContext.browserURL = e.NewValue.ToString();
            dataContext.NotifyPropertyChanged("browserURLChanged");
        }

        /// <summary>
        /// Null or empty data gives null. CacheOption.OnLoad decodes during EndInit, which lets the
        /// using block dispose the stream while the bitmap stays usable.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new System.IO.MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            return image;
        }

        Point anchorPoint;

        /// <summary>
        /// Waits 500 ms on a pool thread, then marshals back to the UI thread. Each size change
        /// schedules its own delayed update. The side panels are capped at half the control width,
        /// for example 800 for 1600.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            base.OnRenderSizeChanged(info);

            // Changing Card Heights only right after windowsize changes
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(500);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    changeCardsHeight();
                    PanelsContainer.MaxWidth = this.ActualWidth / 2;
                    changeSizeSlides();
                }));
            });
        }


        /// <summary>
        /// Renders drawCanvas to a PNG in the cache Temp folder, named by windowValue. The media
        /// window is switched to folder2 while the image is saved, then set back to folder1.
        /// Finally the button is hidden and its value cleared.
        /// </summary>
        private void SaveMainImageClick(object sender, RoutedEventArgs e)
        {
            string tempImagePath = Globals.cachePath + @"Temp\" + SaveMainImage.windowValue + ".png";
            RenderVisualService.RenderToPNGFile(drawCanvas, tempImagePath);

            Globals.windowMainScreen.mainMediaWindow.setSelectedFolder = "folder2";
            Globals.windowMainScreen.mainMediaWindow.saveExternalImage(tempImagePath);
            Globals.windowMainScreen.mainMediaWindow.setSelectedFolder = "folder1";

            SaveMainImage.Visibility = Visibility.Collapsed;
            SaveMainImage.windowValue = "";
        }
    }
}
