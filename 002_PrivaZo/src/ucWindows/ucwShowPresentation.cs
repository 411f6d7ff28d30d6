/*
 * A WPF user control that shows a presentation: a horizontal strip of cards loaded from the local
 * database, a view zone for the active card, a slide search panel, a drawing canvas and video
 * controls. fillCardList turns a list of media element IDs into pCard records, using the newest
 * published version of each. It fills the strip with PresentationCard controls, or with lighter
 * ucMyBorder placeholders after the first 21, then activates the card at the selected index and
 * defers centering it. Typing in the search box waits 750 ms after the last key, runs
 * getFindedCards on a worker thread and builds draggable result cards from the rows. The video
 * helpers keep the play/pause icon, the isVideoPlaying flag and the data context's signals in
 * step. Globals supplies the database, teacher ID and a one-shot selected card index, which
 * fillCardList consumes and resets.
 */
using PrivaZo;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using FontAwesome.WPF;
using Conversive.PHPSerializationLibrary;
using System.Windows.Threading;
using System.Collections;
using System.Xml;
using System.Security.RightsManagement;
using System.Security.Cryptography;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaction logic for ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// Also reassigned from Globals.windowMainScreen in both constructors after
        /// InitializeComponent.
        /// </summary>
        private MainScreen parent = Globals.windowMainScreen;
        /// <summary>
        /// Keyed by media element ID; fillCardList clears it and keeps the first pCard per ID. It
        /// is the source for building a full PresentationCard when a placeholder has to become the
        /// active card.
        /// </summary>
        public Dictionary<string, pCard> dCardList = new Dictionary<string, pCard>();
        /// <summary>
        /// Set to true only at the end of fillCardList, after the strip is filled and a card is
        /// activated.
        /// </summary>
        public bool isFullLoaded = false;
        private bool isFullScreen = false;
        private bool soundOn = false;
        private bool dragButtonGreen = true;
        private bool isScrollGesture = false;
        private string soundOnIcon = "M215.03 71.05L126.06 160H24c-13.26 0-24 10.74-24 24v144c0 13.25 10.74 24 24 24h102.06l88.97 88.95c15.03 15.03 40.97 4.47 40.97-16.97V88.02c0-21.46-25.960-31.98-40.97-16.97zm233.32-51.08c-11.17-7.33-26.18-4.24-33.51 6.95-7.34 11.17-4.22 26.18 6.95 33.51 66.27 43.49 105.82 116.6 105.82 195.58 0 78.98-39.55 152.09-105.82 195.58-11.17 7.32-14.29 22.34-6.95 33.5 7.04 10.71 21.93 14.56 33.51 6.95C528.27 439.58 576 351.33 576 256S528.27 72.43 448.35 19.97zM480 256c0-63.53-32.06-121.94-85.77-156.24-11.19-7.14-26.03-3.82-33.12 7.46s-3.78 26.21 7.41 33.36C408.27 165.97 432 209.11 432 256s-23.73 90.03-63.48 115.42c-11.19 7.14-14.5 22.07-7.41 33.36 6.51 10.36 21.12 15.14 33.12 7.46C447.94 377.94 480 319.54 480 256zm-141.77-76.87c-11.58-6.33-26.19-2.16-32.61 9.45-6.39 11.61-2.16 26.2 9.45 32.61C327.98 228.28 336 241.63 336 256c0 14.38-8.02 27.72-20.92 34.81-11.61 6.41-15.84 21-9.45 32.61 6.43 11.66 21.05 15.8 32.61 9.45 28.23-15.55 45.77-45 45.77-76.88s-17.54-61.32-45.78-76.86z";
        private string soundOffIcon = "M215.03,71.05L126.06,160 24,160C10.74,160,0,170.74,0,184L0,328C0,341.25,10.74,352,24,352L126.06,352 215.03,440.95C230.06,455.98,256,445.42,256,423.98L256,88.02C256,66.56,230.04,56.04,215.03,71.05z M461.64,256L507.28,210.36C513.58,204.06,513.58,193.84,507.28,187.54L484.46,164.72C478.16,158.42,467.94,158.42,461.64,164.72L416,210.36 370.36,164.72C364.06,158.42,353.84,158.42,347.54,164.72L324.72,187.54C318.42,193.84,318.42,204.06,324.72,210.36L370.36,256 324.73,301.63C318.43,307.93,318.43,318.15,324.73,324.45L347.55,347.27C353.85,353.57,364.07,353.57,370.37,347.27L416,301.64 461.64,347.28C467.94,353.58,478.16,353.58,484.46,347.28L507.28,324.46C513.58,318.16,513.58,307.94,507.28,301.64L461.64,256z";
        private StackPanel lastExpandedObject = null;
        /// <summary>
        /// Index into CardList.Children, not into the ID list, of the card to activate.
        /// fillCardList resets it to 0 unless Globals.lCardsSelectedID holds a value other than -1.
        /// </summary>
        private int cardCurrentActiveIndex = 0;
        private bool _isScrolled = false;
        private PresentationCard _dummyDragSource = new PresentationCard();
        private int lastBorderIndex = -1;
        private bool isCardDropAreaDropEnter = false;
        private bool isSmallCardDropped = false;
        private bool isCanvasActivated = false;
        string teacherID = Globals.teacherID;
        MyDatabase db = Globals.db;
        /// <summary>
        /// After fillCardList this is the same List instance as its argument, so the comma trimming
        /// done there also changes this list.
        /// </summary>
        List<string> lCardsIDS = new List<string>();
        List<Dictionary<string, string>> selectedChapters = new List<Dictionary<string, string>>();
        List<Dictionary<string, string>> allThemeCards = new List<Dictionary<string, string>>();
        int mainMediaCounter = 0;
        bool DrawingOnOff_FromContext = false;
        bool callFromContext = false;
        RoutedEventHandler savePresentationOkClick, savePresentationCancelClick, deleteDrawingPositiveClick, deleteDrawingNegativeClick;

        private Alert exitAlert = null;

        private bool isTextEditedNow = false;

        private string selectedThemeChapterID = "";
        // Das ist die Startbreite des leftTreeView (wird gebraucht wenn man zB schon einmal
        // die Breite manuell verändert hat und wieder nach links expanden möchte)
        private double leftPanelStartWidth = 306;
        private bool bNeedToClearUI = true;

        private bool isClosingFromButton = false;

        private XmlDocument themeSelectedChapter = new XmlDocument();
        private string txtH2Text = "";
        private int iH2TextFontSize = 13;
        private bool _isTouchDown = false;
        private bool _isTouchDragging = false;
        private PresentationCard lastDropTarget = null;
        private int indexOfCard = -1;
        private bool FromCardDropArea = false;
        public bool afterFragen = false;
        private System.Windows.Shapes.Ellipse elip = null;
        private System.Windows.Shapes.Rectangle rect = null;
        private ArrowLine arrow = null;
        private PathFigure brush = null;
        private System.Windows.Shapes.Path currentPath = null;
        private TextBox tb = null;
        private ContentControl lastControlSelected = null;
        private bool pbIsDragging = false;
        /// <summary>
        /// A DispatcherTimer is created stopped; once started it ticks every three seconds.
        /// </summary>
        private DispatcherTimer VideoProgressHider = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
        private bool isLeftExpanderDragged = false;

        #region Constructor
        /// <summary>
        /// Loads the given cards right away. The parameterless constructor goes through startInit
        /// instead. Both end with createFillTimer.
        /// </summary>
        public ucwShowPresentation(List<string> lCards)
        {
            InitializeComponent();
            parent = Globals.windowMainScreen;
            Globals.PreviousPart = "wShowPresentation";
            // Turns on WPF's pointer-based stylus input switch through AppContext.
            System.AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
            this.fillCardList(lCards);
            createFillTimer();
        }
        /// <summary>
        /// Same setup as the list constructor, but startInit runs instead of fillCardList.
        /// </summary>
        public ucwShowPresentation()
        {
            InitializeComponent();
            parent = Globals.windowMainScreen;
            Globals.PreviousPart = "wShowPresentation";
            System.AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
            this.startInit();
            createFillTimer();
        }
        #endregion Constructor

        #region Präsentation ausfüllen
        // Ruft einfachen getPresentationCard-Button, die Vorschaubilder holt...:
        public void fillCardList(List<string> lCards)
        {
            // Flow: look up each ID's newest published version, build a pCard and a strip control
            // for it, then activate the selected card, set the save icon, wire click handlers and
            // schedule centering.
            lCardsIDS = lCards;
            cardCurrentActiveIndex = 0;
            // wenn Fragen aktiv sind PresentationCard setzen:
            if (Globals.lCardsSelectedID != -1)
                cardCurrentActiveIndex = Globals.lCardsSelectedID;

            string carIDs = "'" + string.Join("','", lCardsIDS.ToArray()) + "'";
            // Clearing the strip, its scroll offset and dCardList makes a repeated call start from
            // an empty state.
            CardList.Children.Clear();
            svCardList.ScrollToHorizontalOffset(0);

            dCardList.Clear();
            string query = "";

            for (int i = 0; i < lCards.Count; i++)
            {
                // An entry such as "123,4" becomes "123". Only the text before the first comma is
                // kept, and it is written back into the list.
                if (lCards[i].Contains(","))
                {
                    lCards[i] = lCards[i].Split(new Char[] { ',' })[0];
                }
                // At most one row comes back: the published version sorted highest by major, then
                // minor. Single quotes in the ID are doubled before it goes into the SQL text.
                query = "SELECT mev.*, me.chapter_id FROM media_element_versions AS mev LEFT JOIN media_elements AS me ON me.id=mev.media_element_id WHERE media_element_id='" + lCards[i].Replace("'", "''") + "' AND is_published = 1 order by major DESC, minor DESC LIMIT 1";

                List<Dictionary<string, string>> dCards = db.Execute(query);
                var prevID = "0";
                // An ID with no published row adds nothing to the strip. Later controls then sit
                // at lower child indices than their position in lCards.
                foreach (Dictionary<string, string> card in dCards)
                {
                    // A row whose media_element_id equals the previous row's is skipped.
                    if (prevID == card["media_element_id"])
                    {
                        continue;
                    }
                    prevID = card["media_element_id"];
                    bool[] bPrimary = new bool[2] { (card["is_primary"] != "" && card["is_primary"] == "1") ? true : false, false };
                    
                    pCard plocalCard = new pCard();
                    plocalCard.cardID = card["media_element_id"];
                    plocalCard.soundFilePath = card["sound_file_" + Globals.langID];
                    plocalCard.idToJump = card["jump_to_media_element_id"];
                    // Convert.ToInt16 throws on an empty string, so an empty is_scrollable is
                    // stored as "0" first.
                    if (card["is_scrollable"] == "")
                        card["is_scrollable"] = "0";
                    plocalCard.isScrollable = Convert.ToInt16(card["is_scrollable"]);
                    plocalCard.imagesCollection = new ArrayList();

                    // Paths that start with "modules" are relative to the application folder; any
                    // other path is used as it is.
                    if (card["preview_image_de"].StartsWith("modules"))
                        plocalCard.imagePath = AppDomain.CurrentDomain.BaseDirectory + card["preview_image_de"];
                    else
                        plocalCard.imagePath = card["preview_image_de"];
                    bool isMultyPictureCard = false;
                    string fullImagePath = "";
                    // The preview_image_de prefix also decides whether file_path_de gets the base
                    // directory. A card without a file path falls back to the first entry of its
                    // serialized collection.
                    if (card["file_path_de"] != "")
                    {
                        if (card["preview_image_de"].StartsWith("modules"))
                            fullImagePath = AppDomain.CurrentDomain.BaseDirectory + card["file_path_de"];
                        else
                            fullImagePath = card["file_path_de"];
                    }
                    else
                    {
                        Serializer serializer = new Serializer();
                        ArrayList items;
                        // If the PHP-serialized text fails to parse, it is repaired, written back
                        // to that version row, and parsed again. A second failure is not caught
                        // here.
                        try
                        {
                            items = (ArrayList)serializer.Deserialize(card["collection_items_de"]);
                        }
                        catch
                        {
                            card["collection_items_de"] = Globals.repairSerializedString(card["collection_items_de"]);
                            query = "UPDATE media_element_versions SET collection_items_de='" + card["collection_items_de"].Replace("'", "''") + "' WHERE id='" + card["id"] + "'";
                            db.Execute(query);
                            items = (ArrayList)serializer.Deserialize(card["collection_items_de"]);
                        }

                        // Only the first collection item is used for the full image. Its path is
                        // taken as stored, without the base directory.
                        Hashtable elements = (Hashtable)items[0];
                        fullImagePath = elements["file_path"].ToString();
                    }
                    plocalCard.fullImagePath = fullImagePath;
                    // Every collection item path becomes base directory + "\\" + file_path. Two
                    // items give two entries, which makes the image circles visible.
                    if (card["collection_items_de"] != "")
                    {
                        ArrayList items;
                        Serializer serializer = new Serializer();
                        try
                        {
                            items = (ArrayList)serializer.Deserialize(card["collection_items_de"]);
                        }
                        catch
                        {
                            card["collection_items_de"] = Globals.repairSerializedString(card["collection_items_de"]);
                            query = "UPDATE media_element_versions SET collection_items_de='" + card["collection_items_de"].Replace("'", "''") + "' WHERE id='" + card["id"] + "'";
                            db.Execute(query);
                            items = (ArrayList)serializer.Deserialize(card["collection_items_de"]);
                        }
                        for (int j = 0; j < items.Count; j++)
                        {
                            Hashtable elements = (Hashtable)items[j];
                            plocalCard.imagesCollection.Add(AppDomain.CurrentDomain.BaseDirectory + "\\" + elements["file_path"].ToString());
                        }

                        isMultyPictureCard = true;
                    }
                    plocalCard.isImagesCircleVisible = (plocalCard.imagesCollection.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
                    // The media type is resolved through lMediaTypes by id. An unknown type id
                    // falls back to "image".
                    Dictionary<string, string> dResult = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                    if (dResult == null)
                        plocalCard.cardType = "image";
                    else
                        plocalCard.cardType = dResult["type"];  // image, pdf, video, file, html
                    // An empty switch_seconds is read as 0 instead of throwing.
                    plocalCard.SwitchSeconds = Convert.ToInt16(card["switch_seconds"] == "" ? "0" : card["switch_seconds"]);

                    // A duplicate ID in lCards still gets its own strip control, but both controls
                    // share the first pCard in the dictionary.
                    if (!dCardList.ContainsKey(plocalCard.cardID))
                        dCardList.Add(plocalCard.cardID, plocalCard);
                    if (Globals.lCardsSelectedID != -1)
                        cardCurrentActiveIndex = Globals.lCardsSelectedID;

                    // i counts lCards entries. Entries 0 to 20 (21 cards) get a full
                    // PresentationCard; from index 21 on, only a ucMyBorder placeholder built from
                    // the ID is added.
                    if (i > 20)
                    {
                        ucMyBorder pc = getFakeCard(lCards[i]);
                        CardList.Children.Add(pc);
                    }
                    else
                    {
                        PresentationCard pc = getPresentationCard(plocalCard);
                        CardList.Children.Add(pc);
                    }


                }
            }

            // Setting a fixed width and then NaN (auto) invalidates the strip's measure.
            // UpdateLayout then runs layout at once, before the active card is looked up.
            CardList.Width = 100;
            CardList.Width = double.NaN;
            CardList.UpdateLayout();
            gProgress.Visibility = Visibility.Collapsed;
            // The cross-screen selection is consumed here: resetting lCardsSelectedID to -1 means
            // a later call starts at index 0 unless it is set again.
            Globals.lCards.Clear();
            Globals.lCardsSelectedID = -1;
            fillCategoryCardContainer();

            // With no card in the list there is none to activate.
            if (CardList.Children.Count == 0)
                return;

            // activate PresentationCard:
            UIElement controlAtIndex = CardList.Children[cardCurrentActiveIndex];
            // The active index must be below the child count, or the indexer throws. If a
            // placeholder sits there, it is swapped in place for a full PresentationCard built
            // from its dCardList entry.
            PresentationCard activeCard;
            if (controlAtIndex.GetType() == typeof(ucMyBorder))
            {
                ucMyBorder fakeCard = controlAtIndex as ucMyBorder;
                activeCard = getPresentationCard(dCardList[fakeCard.cardID]);
                CardList.Children.Remove(controlAtIndex);
                CardList.Children.Insert(cardCurrentActiveIndex, activeCard);
            }
            // Read again from the collection so that activeCard is the control now at that index,
            // whether or not it was just swapped.
            activeCard = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
            activeCard.setActive();
            this.showViewZone(ref activeCard);
            this.fillNotesAndCheatSheet(activeCard.cardID);

            // Save! Icon handling:
            String fileSaved = Globals.cachePath + "dbcache\\" + Globals.teacherID + "\\saved\\" + activeCard.cardID + ".xml";
            // The load icon uses one color when a saved XML exists under
            // cachePath\dbcache\<teacherID>\saved\<cardID>.xml, and the other color when it does
            // not.
            if (File.Exists(fileSaved))
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF21BA45"));
            }
            else
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));
            }
            // mAbove all setting ClickEvents:
            setSlidesClick();
            // Only PresentationCard controls get these handlers. Placeholders are ucMyBorder, so
            // they are not found by this search.
            foreach (PresentationCard card in FindVisualChildren<PresentationCard>(CardList))
            {
                card.InfoButtonClick += PresentationCard_InfoButtonClick;
                card.MouseLeftButtonUp += PresentationCard_Click;
            }

            // When dataContext is null, a new DC_Canvas becomes the control's DataContext before
            // the strip is assigned to dataContext.stackPanel.
            if (dataContext == null)
                this.DataContext = new DC_Canvas();
            dataContext.stackPanel = CardList;

            // The strip was just rebuilt from the IDs, so the presentation counts as unchanged and
            // fully loaded.
            isPresentationChanged = false;
            isFullLoaded = true;
            gProgress.Visibility = Visibility.Collapsed;
            // Centering is handed to setTimeout with 10 instead of running now. The delegate goes
            // through Dispatcher.Invoke because it touches UI elements.
            Action action = delegate ()
            {
                this.Dispatcher.Invoke(delegate ()
                {
                    centerCardInCardList(ref activeCard);
                    gProgress.Visibility = Visibility.Collapsed;
                });
            };
            setTimeout(action, 10);
        }

        #endregion Präsentation ausfüllen

        /// <summary>
        /// Leaves drawing mode: collapses the canvas grid and the right toolbox and resets the
        /// expander arrow. It clears all drawn children and nulls the in-progress shape references,
        /// so the next stroke starts a new shape.
        /// </summary>
        private void HideDrawPanel()
        {
            isCanvasActivated = false;
            gridCanvas.Visibility = Visibility.Collapsed;
            RightToolBox.Width = new GridLength(0);
            RightExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToLeft"];
            drawCanvas.Children.Clear();
            rect = null;
            elip = null;
            brush = null;
            arrow = null;
            tb = null;
        }

        /// <summary>
        /// Toggles playback from the isVideoPlaying flag. The local MediaElement is only driven
        /// when isVideoPlayOnlyInSecondScreen is 0, but in every case the data context gets
        /// signalOwner "main" and the new state.
        /// </summary>
        private void videoPlayPause()
        {
            if (isVideoPlaying)
            {
                bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PlayCircle;
                isVideoPlaying = false;
                if (Globals.isVideoPlayOnlyInSecondScreen == 0)
                    meVideoPlayer.Pause();
            }
            else
            {
                bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PauseCircle;
                isVideoPlaying = true;
                if (Globals.isVideoPlayOnlyInSecondScreen == 0)
                    meVideoPlayer.Play();
            }
            dataContext.signalOwner = "main";
            dataContext.videoPlayPause = isVideoPlaying;
        }

        /// <summary>
        /// Unconditional form of the pause branch, with the same icon, flag and data context
        /// updates.
        /// </summary>
        private void videoPause()
        {
            bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PlayCircle;
            isVideoPlaying = false;
            if (Globals.isVideoPlayOnlyInSecondScreen == 0)
                meVideoPlayer.Pause();
            dataContext.signalOwner = "main";
            dataContext.videoPlayPause = isVideoPlaying;
        }
        /// <summary>
        /// Unconditional form of the play branch, with the same icon, flag and data context
        /// updates.
        /// </summary>
        private void videoPlay()
        {
            bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PauseCircle;
            isVideoPlaying = true;
            if (Globals.isVideoPlayOnlyInSecondScreen == 0)
                meVideoPlayer.Play();
            dataContext.signalOwner = "main";
            dataContext.videoPlayPause = isVideoPlaying;
        }
        /// <summary>
        /// Restores the window-level key-up handler when the search box loses focus. With
        /// handledEventsToo true, it also sees key events already marked handled.
        /// </summary>
        private void TbPresentationScreenSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window?.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(this.Window_PreviewKeyUp), true);
        }

        /// <summary>
        /// While the box has focus, typed keys do not reach Window_PreviewKeyUp. Removing with a
        /// new delegate works because delegates compare equal by target and method.
        /// </summary>
        private void TbPresentationScreenSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window?.RemoveHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(this.Window_PreviewKeyUp));
        }

        /// <summary>
        /// Called through Task.Run, so the box text is read on the UI thread through
        /// Dispatcher.Invoke. Single quotes are doubled before the text goes into both LIKE
        /// clauses.
        /// </summary>
        private List<Dictionary<string, string>> getFindedCards()
        {
            string searchstring = "";
            this.Dispatcher.Invoke(() => searchstring = tbPresentationScreenSearch.Text);
            searchstring = searchstring.Replace("'", "''");

            // Only accessible, published, visible and active elements match by barcode or cheat
            // sheet text, grouped to one row per element and capped at 60. The newest version is
            // the one with the highest major, then minor, compared as numbers.
            var cardsQuery = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE  me.chapter_id IN (SELECT chapter_id FROM modules WHERE id IN (" + Globals.sAccessedIDS + ")) AND is_published=1 AND me.is_queued_for_deletion=0 AND (me.is_deactivated=0 OR me.is_deactivated IS NULL) AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0 AND (me.barcode LIKE '%" + searchstring + "%' OR mev.cheat_sheet_de LIKE '%" + searchstring + "%' )  GROUP BY media_element_id  order by me.sort LIMIT 0, 60";
            return db.Execute(cardsQuery);
        }
        private void TbPresentationScreenSearch_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Arrow keys leave the text and the pending search as they are.
                if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Up)
                    return;

                // Each other key press cancels the pending search, so the query only runs 750 ms
                // after the last keystroke.
                if (dTimeout != null)
                    dTimeout.Stop();

                // Results from the previous search are removed on every non-arrow key.
                wpSearchSlides.Children.Clear();
                // Fewer than four characters shows the hint and hides the spinner and results
                // without scheduling a query. For example, "abc" stops here, while "abcd"
                // schedules a search.
                if (tbPresentationScreenSearch.Text.Length < 4)
                {
                    psSearchText.Visibility = Visibility.Visible;
                    gSearchLoading.Visibility = Visibility.Collapsed;
                    gSearchSlides.Visibility = Visibility.Collapsed;
                    return;
                }
                psSearchText.Visibility = Visibility.Collapsed;
                gSearchLoading.Visibility = Visibility.Visible;
                gSearchSlides.Visibility = Visibility.Visible;
                // A new timer is made on each qualifying key. Its tick handler removes itself and
                // stops the timer, so each timer fires at most once.
                dTimeout = new DispatcherTimer();
                dTimeout.Interval = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 750);
                EventHandler dTimeout_Tick = null;
                dTimeout_Tick = async delegate (object sender1, EventArgs args)
                {
                    dTimeout.Tick -= dTimeout_Tick;
                    dTimeout.Stop();
                    string searchstring = this.tbPresentationScreenSearch.Text;
                    gSearchLoading.Visibility = Visibility.Visible;
                    // The database query runs off the UI thread. The await resumes on the
                    // dispatcher thread, so the UI updates below are allowed.
                    List<Dictionary<string, string>> mediaEls = await Task.Run(() => this.getFindedCards());

                    // With no rows, the spinner is hidden and the result panel stays empty but
                    // visible.
                    if (mediaEls.Count == 0)
                    {
                        wpSearchSlides.Children.Clear();
                        gSearchLoading.Visibility = Visibility.Collapsed;
                        return;
                    }

                    // Three cards fit across the slide area. Example: ActualWidth 931 gives 900,
                    // so each card is 300 wide and 300 / 1.759… ≈ 170.5 high.
                    double realWidth = gSlides.ActualWidth - 31;
                    double cardWidth = realWidth / 3;
                    double cardHeight = cardWidth / (1.7592592592592592592592592592593);
                    for (int i = 0; i < mediaEls.Count; i++)
                    {
                        Dictionary<string, string> elm = mediaEls[i];
                        List<Dictionary<string, string>> card = new List<Dictionary<string, string>>();
                        card.Add(elm);

                        // Paths that do not contain "ProgramData" are prefixed with the base
                        // directory. A row whose preview file is missing is skipped, so fewer
                        // cards than rows can be shown.
                        string filePath = !card[0]["preview_image_de"].Contains("ProgramData") ? AppDomain.CurrentDomain.BaseDirectory + card[0]["preview_image_de"] : card[0]["preview_image_de"];
                        if (!File.Exists(filePath))
                        {
                            continue;
                        }
                        PresentationCard pc = new PresentationCard();
                        BitmapImage bi = new BitmapImage(new Uri(filePath));
                        pc.CardImage = bi;
                        pc.Width = cardWidth;
                        pc.Height = cardHeight;
                        bool[] bPrimary = elementIsPrimary(card[0]["is_primary"], card[0]["media_element_id"]);
                        pc.isRedLineVisible = Visibility.Collapsed;
                        pc.isDownArrowVisible = Visibility.Collapsed;
                        pc.isCheckBoxVisible = Visibility.Collapsed;
                        pc.isImagesCircleVisible = Visibility.Collapsed;
                        // The full image URL comes from file_path_de, or else from the first
                        // collection item. A repaired string here is only parsed again and not
                        // stored.
                        if (card[0]["file_path_de"] != "")
                            pc.fullImageURL = AppDomain.CurrentDomain.BaseDirectory + card[0]["file_path_de"];
                        else
                        {
                            Serializer serializer = new Serializer();
                            ArrayList items;
                            try
                            {
                                items = (ArrayList)serializer.Deserialize(card[0]["collection_items_de"]);
                            }
                            catch
                            {
                                card[0]["collection_items_de"] = Globals.repairSerializedString(card[0]["collection_items_de"]);
                                items = (ArrayList)serializer.Deserialize(card[0]["collection_items_de"]);
                            }

                            Hashtable oneElement = (Hashtable)items[0];
                            pc.fullImageURL = AppDomain.CurrentDomain.BaseDirectory + "\\" + oneElement["file_path"].ToString();
                        }

                        // Collection paths are prefixed the same way as in fillCardList. Here a
                        // failed parse is repaired and written back to the database before parsing
                        // again.
                        if (card[0]["collection_items_de"] != "")
                        {
                            Serializer serializer = new Serializer();
                            ArrayList items = new ArrayList();
                            try
                            {
                                items = (ArrayList)serializer.Deserialize(card[0]["collection_items_de"]);
                            }
                            catch
                            {
                                card[0]["collection_items_de"] = Globals.repairSerializedString(card[0]["collection_items_de"]);
                                string query = "UPDATE media_element_versions SET collection_items_de='" + card[0]["collection_items_de"].Replace("'", "''") + "' WHERE id='" + card[0]["id"] + "'";
                                db.Execute(query);
                                items = (ArrayList)serializer.Deserialize(card[0]["collection_items_de"]);
                            }

                            for (int zz = 0; zz < items.Count; zz++)
                            {
                                Hashtable oneElement = (Hashtable)items[zz];
                                pc.imagesCollection.Add(AppDomain.CurrentDomain.BaseDirectory + "\\" + oneElement["file_path"].ToString());
                            }
                        }
                        pc.cardID = card[0]["media_element_id"];
                        pc.soundFileURI = card[0]["sound_file_" + Globals.langID];
                        pc.idToJump = card[0]["jump_to_media_element_id"];
                        pc.CardCaption = card[0]["title_" + Globals.langID];

                        // Each matching type sets its own flag. An unknown type id marks the card
                        // as an image.
                        Dictionary<string, string> dResult = lMediaTypes.Find(d => d["id"] == elm["media_type_id"]);
                        if (dResult == null)
                            pc.cardIsImage = true;
                        else
                        {
                            if (dResult["type"] == "image")
                                pc.cardIsImage = true;
                            if (dResult["type"] == "video")
                                pc.cardIsVideo = true;
                            if (dResult["type"] == "pdf")
                                pc.cardIsPdf = true;
                            if (dResult["type"] == "file")
                                pc.cardIsFile = true;
                            if (dResult["type"] == "html")
                                pc.cardIsHTML = true;
                        }
                        // Result cards act as drag sources. MouseMove starts a drag,
                        // QueryContinueDrag follows it, and the info button opens details.
                        pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                        pc.MouseMove += PresentationCard_MouseMove;
                        pc.QueryContinueDrag += PresentationContent_QueryContinueDrag;
                        wpSearchSlides.Children.Add(pc);
                    }
                    // Shown after the loop, once every readable result is in the panel.
                    ShowHideSearchResults(true);
                    gSearchLoading.Visibility = Visibility.Collapsed;
                };
                dTimeout.Tick += dTimeout_Tick;
                dTimeout.Start();
            }
            catch (Exception ex)
            {
                // Errors while setting up the search are logged to file instead of being thrown.
                Globals.SaveErrorToFile(ex);
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription per card. removeSlidesClick undoes the same set.
        /// </summary>
        private void setSlidesClick()
        {
            foreach (TextWithColorBox card in FindVisualChildren<TextWithColorBox>(CategoryContainer))
            {
                card.PreviewMouseLeftButtonUp -= TextWithColorBox_PreviewMouseLeftButtonUp;
                card.PreviewMouseLeftButtonUp += TextWithColorBox_PreviewMouseLeftButtonUp;
            }
            foreach (PresentationCard card in FindVisualChildren<PresentationCard>(gSlides))
            {
                card.InfoButtonClick -= new RoutedEventHandler(PresentationCard_InfoButtonClick);
                card.InfoButtonClick += new RoutedEventHandler(PresentationCard_InfoButtonClick);
                card.MouseMove -= PresentationCard_MouseMove;
                card.MouseMove += PresentationCard_MouseMove;
                card.QueryContinueDrag -= PresentationContent_QueryContinueDrag;
                card.QueryContinueDrag += PresentationContent_QueryContinueDrag;
            }
        }

        /// <summary>
        /// Marks the touch as handled so it stops routing here, then hands it to the shared
        /// sp_TouchDown logic.
        /// </summary>
        private void OnTouchDownHandler(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            sp_TouchDown(sender, e);
        }

        /// <summary>
        /// Same pattern for touch moves, passed on to sp_TouchMove.
        /// </summary>
        private void OnTouchMoveHandler(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            sp_TouchMove(sender, e);
        }

        /// <summary>
        /// Same pattern for touch release, passed on to sp_TouchUp.
        /// </summary>
        private void OnTouchUpHandler(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            sp_TouchUp(sender, e);
        }

        /// <summary>
        /// Counterpart of setSlidesClick: it detaches the same handlers from the category boxes and
        /// slide cards.
        /// </summary>
        private void removeSlidesClick()
        {
            foreach (TextWithColorBox card in FindVisualChildren<TextWithColorBox>(CategoryContainer))
            {
                card.PreviewMouseLeftButtonUp -= TextWithColorBox_PreviewMouseLeftButtonUp;
            }
            foreach (PresentationCard card in FindVisualChildren<PresentationCard>(gSlides))
            {
                card.InfoButtonClick -= new RoutedEventHandler(PresentationCard_InfoButtonClick);
                card.MouseMove -= PresentationCard_MouseMove;
                card.QueryContinueDrag -= PresentationContent_QueryContinueDrag;
            }
        }
    }
}
