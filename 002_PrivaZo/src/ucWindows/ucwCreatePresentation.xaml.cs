/*
 * Builds a presentation from media cards. The left list shows the media of a chosen chapter tree
 * or of the teacher's folders under the MainMedia category. The right panel holds the ordered
 * cards of the presentation being composed, which is saved to, loaded from, copied within or
 * deleted from the presentations and presentation_media tables. Two combo boxes drive the left
 * list: the first picks a module's root chapter or the MainMedia entry, the second a sub-chapter
 * or folder, and that selection clears and refills the list through FillPresentationSource or
 * fillMainMedia after a short delay. Both panels keep only on-screen cards as full
 * PresentationCard controls; off-screen ones are ucMyBorder placeholders holding just a card id,
 * swapped back and forth on scroll and on timers from the rows cached in allCards and
 * allContentCards. lPreparedCards holds the checked state per card id in play order, and its
 * checked keys are what the play buttons hand to the show-presentation screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrivaZo.UserControls;
using PrivaZo.Classes;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Data.Entity;
using System.Data.SQLite;
using System.Threading;
using Conversive.PHPSerializationLibrary;
using System.Diagnostics;
using System.Data.SqlClient;

namespace PrivaZo.ucWindows
{
    public partial class ucwCreatePresentation : UserControl, IActivatablePage
    {
        private static Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Debounce timer for the search box: each key press replaces it, so a search only starts
        /// 750 ms after the last key.
        /// </summary>
        private DispatcherTimer dTimeout = null;
        /// <summary>
        /// Once a fill method starts it, it re-runs LazyLoadPresentationCard every 200 ms, so the
        /// left list keeps swapping placeholders and full cards even without scroll events; the
        /// play button and OnDeactivate stop it.
        /// </summary>
        private DispatcherTimer fillTimer = null;
        /// <summary>
        /// The same 200 ms lazy-load tick for the right-hand presentation panel, running
        /// LazyLoadPresentationContent.
        /// </summary>
        private DispatcherTimer fillContentTimer = null;        
        /// <summary>
        /// Maps a primary card's media_element_id to the ids of the versions whose
        /// related_primary_id points at it. FillPresentationSource builds it, and it decides the
        /// down arrow, the red line, check cascading and which cards the check/uncheck menu treats
        /// as children.
        /// </summary>
        private Dictionary<string, List<string>> relatedCards;
        /// <summary>
        /// True while mouse dragging is on: moving a pressed card starts a drag and the list does
        /// not pan. False switches the list to touch panning.
        /// </summary>
        private bool dragButtonGreen = true;
        
        /// <summary>
        /// Pointer position relative to spPresentationSource at left button down; _delta is the
        /// vector from it to the pressed item's position.
        /// </summary>
        private Point _startPosition;
        private Vector _delta;
        /// <summary>
        /// Whether the last expand/collapse-all click left every chapter expander open; it starts
        /// true because the fill methods create their expanders expanded.
        /// </summary>
        private bool listIsExpanded = true;
        /// <summary>
        /// Module id to preselect in the first combo box: "MainMedia" selects the MainMedia entry,
        /// and an empty string selects the first item.
        /// </summary>
        private string TopicID = "";
        /// <summary>
        /// Written into lPresentationName when setPresentationID loads a presentation; it is read
        /// at that moment, 400 ms after the set.
        /// </summary>
        public string presentationName;
        private HwndSource _hwndSource;
        /// <summary>
        /// Write-only: loads the given presentation into the right panel. The load waits 400 ms on
        /// a separate thread and then runs synchronously on the UI thread through
        /// Dispatcher.Invoke, because loadPresentation touches controls.
        /// </summary>
        public String setPresentationID
        {
            set {
                Action act = () => {
                    Dispatcher.Invoke(new System.Action(() => {
                        loadPresentation(value);
                        lPresentationName.Content = presentationName;
                    }));
                };
                setTimeout(act, 400);
            }
        }
        /// <summary>
        /// Entity Framework context shared through Globals, used for the module/chapter join and
        /// for the teacher_folders and teacher_checked tables.
        /// </summary>
        private DBContext context;
        /// <summary>
        /// Raw SQL access; Execute returns rows as lists of dictionaries that the code indexes by
        /// column name.
        /// </summary>
        private MyDatabase db = Globals.db;
        /// <summary>
        /// Check state that the last check/uncheck-all menu click gave to cards that are children
        /// of another card.
        /// </summary>
        private bool isChildChecked = true;
        private List<pCard> selectedCards = new List<pCard>();
        /// <summary>
        /// Set when the play button is pressed on a presentation that was never saved;
        /// WSavePresentation_OkClick then opens the show screen right after saving and resets the
        /// flag.
        /// </summary>
        private bool goToNextScreen = false;
        /// <summary>
        /// Top-level item under the pointer, found on left button down.
        /// </summary>
        private PresentationCard _draggingCard = null;
        private bool _mouseButtonpressed = false;
        /// <summary>
        /// Set when the left list scrolls while a touch is down. The next left button up on
        /// dragOnOff or on the window is then swallowed and the flag cleared, so a swipe does not
        /// act as a tap.
        /// </summary>
        private bool _isScrolled = false;
        /// <summary>
        /// True between touch down and touch up on the left list.
        /// </summary>
        private bool _isTouchDown = false;
        /// <summary>
        /// Id of the presentation in the right panel, null for a new one that was never saved;
        /// save, rename, copy, delete and play all branch on it.
        /// </summary>
        private string loadedPresentationID = null;
        /// <summary>
        /// Per-card child check state, overwritten wholesale by the check/uncheck-all menu.
        /// </summary>
        private IDictionary<string, bool> childCardState = new Dictionary<string, bool>();
        /// <summary>
        /// Chapter rows shown in the left list: the chosen chapter followed by its descendants in
        /// depth-first order, each getting its own expander.
        /// </summary>
        private List<Dictionary<string, string>> selectedChapters = new List<Dictionary<string, string>>();        
        /// <summary>
        /// Row offset of the next search page. It grows by 60 after each page that returned rows
        /// and is reset to 0 on a new search.
        /// </summary>
        private int StartRecordForSearch = 0;
        private Alert exitAlert = null;
        /// <summary>
        /// Rows of media_types with a non-null type, loaded once on Loaded. A card's media_type_id
        /// is matched against a row's id column to find image, video, pdf, file or html.
        /// </summary>
        private List<Dictionary<string, string>> lMediaTypes;
        private List<string> lSelectedCards = new List<string>();
        /// <summary>
        /// Check state per card id for the left list. Its key order is the play order:
        /// openNextScreen takes the checked keys in enumeration order, which is why
        /// FillPresentationSource and the right-panel play branch rebuild it in the order they
        /// want.
        /// </summary>
        private Dictionary<string, bool> lPreparedCards = new Dictionary<string, bool>();
        /// <summary>
        /// When true, the next FillPresentationSource call only empties the list and its state,
        /// resets the flag and returns without querying.
        /// </summary>
        public bool clearSource = false;
        /// <summary>
        /// Rows behind the cards of the left list; lazy loading and copying rebuild full cards from
        /// these rows by media_element_id.
        /// </summary>
        private List<Dictionary<string, string>> allCards;
        /// <summary>
        /// Rows of the loaded saved presentation, the second place LazyLoadPresentationContent
        /// looks for a placeholder's data.
        /// </summary>
        private List<Dictionary<string, string>> allContentCards;
        private int startPositionForMainMedia = 0;
        /// <summary>
        /// Number of full cards built so far in one MainMedia fill. Only the three root folders
        /// reset it, so it counts across the recursive calls for subfolders, and past 30 only
        /// placeholders are added.
        /// </summary>
        private int mainMediaCounter = 0;
        /// <summary>
        /// Most recently built card copy; the drag, right-click and content-card builders all
        /// assign it.
        /// </summary>
        private PresentationCard newPC;
        /// <summary>
        /// Read by GetPosition as a Rect.
        /// </summary>
        private DependencyProperty PositionProperty;
        /// <summary>
        /// Opens on a given module. Rendering is forced to software for the whole process and
        /// stylus pointer support is switched on. The category handler is detached while the first
        /// combo is filled, so preselecting an item does not fill the sub-categories. They are
        /// filled once explicitly afterwards, falling back to the first item when TopicID matched
        /// no entry.
        /// </summary>
        public ucwCreatePresentation(string TopicID)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
            context = Globals.dbcontext;
            this.TopicID = TopicID;
            ComboCategories.SelectionChanged -= ComboCategories_SelectionChanged;
            fillFirstCombo();
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboCategories.SelectedItem;
            if (cbi?.Tag == null) {
                ComboCategories.SelectedIndex = 0;
                cbi = (UserControls.ucComboBoxItem)ComboCategories.Items[0];
            }
            fillSecondCombo(cbi.Tag.ToString());                
            ComboCategories.SelectionChanged += ComboCategories_SelectionChanged;            
            createFillTimer();
            createFillContentTimer();
        }
        /// <summary>
        /// Opens with no topic: fillFirstCombo selects the first item, the MainMedia entry. The
        /// handler is attached only after filling, so the sub-category combo stays empty until the
        /// user picks a category.
        /// </summary>
        public ucwCreatePresentation()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport", true);
            context = Globals.dbcontext;
            TopicID = "";
            fillFirstCombo();            
            ComboCategories.SelectionChanged += ComboCategories_SelectionChanged;
            createFillTimer();
            createFillContentTimer();
        }
        /// <summary>
        /// Rebuilds the category combo: a fixed entry tagged MainMedia first, then one entry per
        /// module root chapter the user may access. Items carry the root chapter id as Tag, which
        /// fillSecondCombo uses as the parent id.
        /// </summary>
        private void fillFirstCombo()
        {
            ComboCategories.Items.Clear();

            ucComboBoxItem cbi1 = new ucComboBoxItem();
            var sp0 = new StackPanel { Orientation = Orientation.Horizontal };            
            var ucImage0 = new Image();
            ucImage0.Source = new BitmapImage(new Uri("pack://application:,,,/images/licensed/klassenicon_folder_i.png"));
            ucImage0.Width = 22;
            ucImage0.Height = 22;            
            RenderOptions.SetBitmapScalingMode(ucImage0, BitmapScalingMode.HighQuality);
            var label0 = new Label();
            label0.Content = "Eigene Medieninhalte";
            label0.FontWeight = FontWeights.Medium;

            sp0.Children.Add(ucImage0);
            sp0.Children.Add(label0);

            cbi1.Content = sp0;
            cbi1.Tag = "MainMedia";
            // Preselects the MainMedia entry when the page was opened on it.
            if (this.TopicID == "MainMedia") cbi1.IsSelected = true;

            ComboCategories.Items.Add(cbi1);

            // Root chapters (parent_id null) joined with their module and ordered by chapter sort.
            // mid is the module id, used for the access check and for matching TopicID; id is the
            // chapter id.
            var items = context.modules
                .Join(context.chapters, // the source table of the inner join
                    m => m.id,        // Select the primary key (the first part of the "on" clause in an sql "join" statement)
                    c => c.module_id,   // Select the foreign key (the second part of the "on" clause)
                    (m, c) => new { m, c }) // selection, takes the things you've picked and creates an anonymous type out of it
                .Where(h => h.c.parent_id == null).OrderBy(h => h.c.sort)
                .Select(h => new { image = h.m.image, caption = h.m.caption, id = h.c.id, mid = h.m.id }) // selects specific fields to project
                .ToList();
            foreach (var module in items)
            {
                // An exception while building one entry, for instance from its icon, drops only
                // that entry.
                try
                {
                    // Only modules whose id appears in one of the lists in Globals.accessedIDS are
                    // offered.
                    if (Globals.accessedIDS.Any(kvp => kvp.Value.Contains(module.mid)))
                    {
                        ucComboBoxItem cbi = new ucComboBoxItem();
                        var sp = new StackPanel { Orientation = Orientation.Horizontal };

                        var ucImage = new Image();
                        // The icon resource is named after the module's image field with an _i
                        // suffix.
                        ucImage.Source = new BitmapImage(new Uri("pack://application:,,,/images/licensed/" + module.image + "_i.png"));
                        ucImage.Width = 22;
                        ucImage.Height = 22;
                        RenderOptions.SetBitmapScalingMode(ucImage, BitmapScalingMode.HighQuality);

                        var label = new Label();
                        label.Content = module.caption;
                        label.FontWeight = FontWeights.Medium;

                        sp.Children.Add(ucImage);
                        sp.Children.Add(label);

                        cbi.Content = sp;
                        cbi.Tag = module.id;
                        // Preselects the entry of the module passed as TopicID.
                        if (module.mid == TopicID && TopicID != "") cbi.IsSelected = true;

                        ComboCategories.Items.Add(cbi);
                    }
                }
                catch (Exception)
                {
                }
            }
            // With no topic, the first item, the MainMedia entry, is selected.
            if (TopicID == "") ComboCategories.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the sub-category combo for a category tag and selects its first item. Because the
        /// handler is re-attached just before that, the selection triggers
        /// ComboSubCategories_SelectionChanged and so fills the left list. MainMedia yields three
        /// fixed folders tagged folder1 to folder3; the number after "folder" is later used as a
        /// teacher_folders id.
        /// </summary>
        private void fillSecondCombo(string chapterID)
        {
            // Detached so that clearing the items does not raise a selection change that would
            // refill the list.
            ComboSubCategories.SelectionChanged -= ComboSubCategories_SelectionChanged;
            ComboSubCategories.Items.Clear();
            if (chapterID == "MainMedia")
            {
                ucComboBoxItem cbi1 = new ucComboBoxItem();
                cbi1.Content = "1. Eigene Medieninhalte";                
                cbi1.Tag = "folder1";
                ComboSubCategories.Items.Add(cbi1);

                ucComboBoxItem cbi2 = new ucComboBoxItem();
                cbi2.Content = "2. Weißwand";
                cbi2.Tag = "folder2";
                ComboSubCategories.Items.Add(cbi2);

                ucComboBoxItem cbi3 = new ucComboBoxItem();
                cbi3.Content = "3. Magnettafel";
                cbi3.Tag = "folder3";

                ComboSubCategories.Items.Add(cbi3);

                ComboSubCategories.SelectionChanged += ComboSubCategories_SelectionChanged;
                ComboSubCategories.SelectedIndex = 0;
            }
            else
            {                
                // Visible, active, non-user-created child chapters of the chosen root, ordered by
                // sort; the title column is picked by the current language id.
                List<Dictionary<string, string>> items = db.Execute("SELECT id, sort_long, title_" + Globals.langID + " FROM chapters WHERE parent_id='" + chapterID + "' AND is_hidden=0 AND (is_deactivated=0 OR is_deactivated IS NULL) AND is_created_by_user=0 ORDER BY sort");
                ComboSubCategories.SelectionChanged -= ComboSubCategories_SelectionChanged;
                ComboSubCategories.Items.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    Dictionary<string, string> item = items[i];
                    ucComboBoxItem cbi = new ucComboBoxItem();
                    // Shown as sort_long, a dot and the title: sort_long 2.3 and title "Title"
                    // give "2.3. Title".
                    cbi.Content = item["sort_long"] + ". " + item["title_" + Globals.langID];
                    cbi.Tag = item["id"];
                    ComboSubCategories.Items.Add(cbi);
                }
                // Re-attached before selecting index 0, so that this selection fills the left
                // list.
                ComboSubCategories.SelectionChanged += ComboSubCategories_SelectionChanged;
                ComboSubCategories.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Public re-entry for switching module on an existing page. It runs the same sequence as
        /// the topic constructor and also publishes the selected chapter id in
        /// Globals.selectedChapterID.
        /// </summary>
        public void setTopicID(string TopicID)
        {
            this.TopicID = TopicID;
            ComboCategories.SelectionChanged -= ComboCategories_SelectionChanged;
            fillFirstCombo();            
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboCategories.SelectedItem;
            if (cbi?.Tag == null)
            {
                ComboCategories.SelectedIndex = 0;
                cbi = (UserControls.ucComboBoxItem)ComboCategories.Items[0];
            }
            Globals.selectedChapterID = cbi.Tag.ToString();
            fillSecondCombo(cbi.Tag.ToString());
            ComboCategories.SelectionChanged += ComboCategories_SelectionChanged;
        }

        /// <summary>
        /// Creates, but does not start, the 200 ms left-list lazy-load timer; the fill methods
        /// start it.
        /// </summary>
        private void createFillTimer()
        {
            fillTimer = new DispatcherTimer();

            fillTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            EventHandler eh = null;
            eh = (object timerSender, EventArgs args) => {
                LazyLoadPresentationCard();
            };
            fillTimer.Tick += eh;
        }

        /// <summary>
        /// Creates the 200 ms right-panel lazy-load timer, which the play button stops.
        /// </summary>
        private void createFillContentTimer()
        {
            fillContentTimer = new DispatcherTimer();

            fillContentTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            EventHandler eh = null;
            eh = (object timerSender, EventArgs args) => {
                LazyLoadPresentationContent();
            };
            fillContentTimer.Tick += eh;
        }

        /// <summary>
        /// Yields every descendant of type T in depth-first pre-order, a parent before its
        /// children. Results are produced lazily, so the visual tree is read while the caller
        /// iterates; a null root yields nothing.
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
        /// Runs once, because the handler removes itself. It loads the media types before any card
        /// can be typed, fills the saved-presentation menu, and turns off press-and-hold, flicks
        /// and touch feedback on the category combo.
        /// </summary>
        private void CreatePresentation_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= CreatePresentation_Loaded;
            string q = "SELECT * FROM media_types WHERE type is not null";
            lMediaTypes = db.Execute(q);
            fillLoadMenuItemSubitems();
            Stylus.SetIsPressAndHoldEnabled(ComboCategories, false);
            Stylus.SetIsFlicksEnabled(ComboCategories, false);
            Stylus.SetIsTouchFeedbackEnabled(ComboCategories, false);
        }

        /// <summary>
        /// Toggles the right panel between zero width and one star of width, switching the arrow
        /// icon to match.
        /// </summary>
        private void bCollapseRightPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cdRightPanel.ActualWidth != 0)
            {
                cdRightPanel.Width = new GridLength(0);
                bCollapseRightPanelIcon.Data = (Geometry)Application.Current.Resources["eCarretLeft"];
            }
            else
            {
                cdRightPanel.Width = new GridLength(1, GridUnitType.Star);
                bCollapseRightPanelIcon.Data = (Geometry)Application.Current.Resources["eArrowAltRight"];
            }
        }

        /// <summary>
        /// Opens the sender's context menu below it on left button up.
        /// </summary>
        private void ContextMenuButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the search filter's context menu to the left of the button.
        /// </summary>
        private void bSearchBoxFilter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                button.ContextMenu.Placement = PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Toggles the left list between drag mode and touch-panning mode; a button up that ends a
        /// touch scroll is eaten instead of toggling.
        /// </summary>
        private void dragOnOff_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isScrolled)
            {
                _isScrolled = false;
                e.Handled = true;
                return;
            }
            // The colour shows the mode the click switches to: red once panning is on, green once
            // dragging is back.
            if (dragButtonGreen)
                dragOnOff.Background = new SolidColorBrush(Color.FromRgb(174, 3, 40));
            else dragOnOff.Background = new SolidColorBrush(Color.FromRgb(19, 174, 56));
            dragButtonGreen = !dragButtonGreen;
            // In drag mode panning is off, so the list does not scroll under a pressed finger and
            // PresentationCard_MouseMove can start a drag instead.
            if (dragButtonGreen)
            {
                PresentationSource.PanningMode = PanningMode.None;
                return;
            }
            // Panning mode: vertical touch scrolling with one-to-one tracking and a deceleration
            // of 0.5.
            PresentationSource.PanningMode = PanningMode.VerticalOnly;
            PresentationSource.PanningDeceleration = 0.5;
            PresentationSource.PanningRatio = 1.0;
        }

        /// <summary>
        /// Opens or closes every chapter expander in the left list and changes the button
        /// background to match the new state.
        /// </summary>
        private void ExpandCollapsCardList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (listIsExpanded)
                ExpandCollapsCardList.Background = new SolidColorBrush(Color.FromRgb(202, 203, 205));
            else ExpandCollapsCardList.Background = new SolidColorBrush(Color.FromRgb(224, 225, 226));
            listIsExpanded = !listIsExpanded;
            foreach (var exp in FindVisualChildren<Expander>(PresentationSource))
            {
                exp.IsExpanded = listIsExpanded;
            }
        }

        /// <summary>
        /// Shows the search results box when the search text box first gets focus: a 0.2 s fade
        /// from 0 to 1 combined with a slide from 30 px above into place.
        /// </summary>
        private void tbPresentationScreenSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (SearchBox.Visibility == Visibility.Visible) return;
            // Fade in animation
            SearchBox.Visibility = Visibility.Visible;
            var fadeInAnimation = new DoubleAnimation();
            fadeInAnimation.From = 0;
            fadeInAnimation.To = 1;
            fadeInAnimation.Duration = TimeSpan.FromSeconds(0.2);

            // Slide up animation
            var slideUpAnimation = new DoubleAnimation();
            slideUpAnimation.From = -30;
            slideUpAnimation.To = 0;
            slideUpAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            // A fresh TranslateTransform starting at -30 is assigned here. The close animation
            // animates Y on this same RenderTransform, so it relies on the box having been opened
            // this way first.
            var translateTransform = new TranslateTransform()
            {
                X = 0,
                Y = -30
            };
            SearchBox.RenderTransform = translateTransform;
            SearchBox.BeginAnimation(OpacityProperty, fadeInAnimation);
            SearchBox.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideUpAnimation);
        }

        /// <summary>
        /// Virtualises the left list. Visible ucMyBorder placeholders become full cards rebuilt
        /// from allCards, then full cards that have left the viewport turn back into placeholders.
        /// Each swap keeps the child index in its WrapPanel and the expanded flag, so order and
        /// layout stay the same. UpdateLayout runs before each pass so that the visibility test
        /// sees current positions.
        /// </summary>
        private void LazyLoadPresentationCard()
        {
            this.spPresentationSource.UpdateLayout();

            foreach (ucMyBorder border in FindVisualChildren<ucMyBorder>(this.spPresentationSource))
            {
                if (!IsUserVisible(border, PresentationSource))
                {
                    continue;
                }
                // A placeholder without an id has no row to build from and is left alone.
                if (border.cardID == null)
                {
                    continue;
                }
                // The row is found by media_element_id. getPresentationCard reads the check state
                // from lPreparedCards, so a rebuilt card comes back in the state the user left it.
                var card = allCards.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == border.cardID);
                PresentationCard pc = getPresentationCard(card);
                pc.isExpanded = border.isExpanded;
                WrapPanel wp = border.Parent as WrapPanel;
                int index = wp.Children.IndexOf(border);
                wp.Children.Remove(border);
                wp.Children.Insert(index, pc);
            }
            this.spPresentationSource.UpdateLayout();
            // Second pass, run after layout has taken in the new cards: anything now off-screen is
            // reduced to a placeholder holding its id and expanded flag.
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(this.spPresentationSource))
            {
                if (IsUserVisible(pc, PresentationSource))
                {
                    continue;
                }
                WrapPanel wp = pc.Parent as WrapPanel;
                var myBorder = new ucMyBorder();
                myBorder.cardID = pc.cardID;
                myBorder.isExpanded = pc.isExpanded;
                int index = wp.Children.IndexOf(pc);
                wp.Children.Remove(pc);
                wp.Children.Insert(index, myBorder);
            }
            this.spPresentationSource.UpdateLayout();
        }

        /// <summary>
        /// Shared scroll handler for the left list (named PresentationSource) and the right panel.
        /// It ignores events before layout (zero viewport height) and the event at the top position
        /// without movement. It then notes whether the scroll came from touch and runs the matching
        /// lazy-load pass.
        /// </summary>
        private void PresentationViewSV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var ScrollViewer = (ScrollViewer)sender;
            if (e.ViewportHeight == 0 || (e.VerticalOffset == 0 && e.VerticalChange == 0))
            {
                return;
            }
            if (_isTouchDown)
                _isScrolled = true;
            else _isScrolled = false;

            if (ScrollViewer.Name == "PresentationSource") LazyLoadPresentationCard();
            else LazyLoadPresentationContent();
        }

        /// <summary>
        /// Loads the next page of search results when the results view is scrolled to within 20 px
        /// of its end. The thread only posts the work, because fillSearchResults hands everything
        /// back to the UI thread.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ViewportHeight == 0 || e.VerticalOffset == 0)
            {
                return;
            }
            // Example: ScrollableHeight 1000 and offset 985 give 1005 ≥ 1000, so the next 60 rows
            // are requested from StartRecordForSearch.
            if (ScrollViewerForSearchBox.VerticalOffset + 20 >= ScrollViewerForSearchBox.ScrollableHeight)
            {
                Thread thread = new Thread(() =>
                {
                    fillSearchResults(StartRecordForSearch, 60);
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Debounced search. Each key stops the pending timer, and texts shorter than 4 characters
        /// just clear the results. Otherwise a new 750 ms timer starts, and only if no further key
        /// arrives in that time does its single tick clear the results, reset the offset to 0 and
        /// request the first 60 rows. Typing five characters quickly therefore runs one search.
        /// </summary>
        private void tbPresentationScreenSearch_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (dTimeout != null) dTimeout.Stop();
            if (tbPresentationScreenSearch.Text.Length < 4)
            {
                SearchBoxContent.Children.Clear();
                return;
            }
            dTimeout = new DispatcherTimer();

            dTimeout.Interval = new TimeSpan(0, 0, 0, 0, 750);
            EventHandler eh = null;
            // The handler unsubscribes itself and stops the timer, so each timer fires at most
            // once.
            eh = (object timerSender, EventArgs args) => {
                dTimeout.Tick -= eh;
                dTimeout.Stop();
                gProgress.Visibility = Visibility.Visible;
                SearchBoxContent.Children.Clear();
                StartRecordForSearch = 0;
                Thread thread = new Thread(() => {
                    fillSearchResults(0, 60);
                });
                thread.IsBackground = true;
                thread.Start();
            };
            dTimeout.Tick += eh;
            dTimeout.Start();
        }

        /// <summary>
        /// Appends one page of search results. Everything runs on the UI thread through
        /// BeginInvoke, because it reads the text box and adds controls. from is the row offset and
        /// to the row count of SQLite's LIMIT offset,count, so fillSearchResults(60, 60) returns
        /// rows 61 to 120.
        /// </summary>
        private void fillSearchResults(int from, int to)
        {
            this.Dispatcher.BeginInvoke((Action)(() => {
                // Several scroll events near the bottom ask for the same page; only the first adds it.
                if (from != StartRecordForSearch) return;
                gProgress.Visibility = Visibility.Visible;
                // Single quotes are doubled so the text can sit inside the SQL string literals.
                string sSearch = tbPresentationScreenSearch.Text.Replace("'", "''");

                string q = "SELECT me.*, mev.* FROM media_elements as me JOIN media_element_versions as mev ON me.id = mev.media_element_id JOIN" +
                        "(SELECT v.major, MAX(v.minor) as minor, v.media_element_id FROM media_element_versions AS v WHERE v.is_published=1 AND v.major = (SELECT MAX(major) FROM media_element_versions WHERE is_published=1 AND media_element_id = v.media_element_id) GROUP BY v.media_element_id) AS c" +
                        " ON me.id = c.media_element_id AND mev. major = c.major AND mev.minor = c.minor WHERE me.chapter_id IN (SELECT chapter_id FROM modules WHERE id IN (" + Globals.sAccessedIDS + ")) AND (me.barcode LIKE '%" + sSearch + "%' OR mev.cheat_sheet_de LIKE '%" + sSearch + "%' ) AND me.chapter_id IS NOT NULL" +
                        " AND me.is_deactivated=0 AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0 AND me.is_queued_for_deletion=0 AND mev.is_published=1" +
                        " ORDER BY me.sort LIMIT " + from + "," + to;
                
                // Newest published version of each media element in the accessible modules whose
                // barcode or German cheat sheet contains the text. SQLite takes the bare mev
                // columns from the row holding the MAX, and major*1000000+minor ranks versions by
                // major first: 2.5 gives 2000005, which beats 1.999 with 1000999.
                q = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE " +
                    " me.chapter_id IN (SELECT chapter_id FROM modules WHERE id IN (" + Globals.sAccessedIDS + ")) AND is_published=1 AND me.is_queued_for_deletion=0" +
                    " AND (me.is_deactivated=0 OR me.is_deactivated IS NULL) AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0 AND" +
                    " (me.barcode LIKE '%" + sSearch + "%' OR mev.cheat_sheet_de LIKE '%" + sSearch + "%' ) " +
                    " GROUP BY media_element_id  order by me.sort " +
                    " LIMIT " + from + "," + to;

                List<Dictionary<string, string>> rows = db.Execute(q);
                // An empty first page means no hits and clears the box. An empty later page only
                // ends the progress indicator and leaves the offset where it is.
                if (rows.Count == 0 && from == 0)
                {
                    SearchBoxContent.Children.Clear();                    
                    gProgress.Visibility = Visibility.Hidden;
                }
                else if (rows.Count == 0 && from > 0)
                {
                    gProgress.Visibility = Visibility.Hidden;
                } else
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        Dictionary<string, string> card = rows[i];
                        var pc = new PresentationCard();
                        try
                        {
                            // Stored preview paths that contain ProgramData are used as they are;
                            // all others are taken as relative to the application folder.
                            if (!card["preview_image_de"].Contains("ProgramData"))
                                pc.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + card["preview_image_de"]));
                            else pc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
                        }
                        catch
                        {
                            // A preview that cannot be loaded shows the error icon instead of
                            // dropping the result.
                            pc.CardImage = new BitmapImage(new Uri("pack://application:,,,/images/icon_error.png"));
                        }
                        // Search results are plain cards: no primary line, expand arrow,
                        // collection badge or checkbox.
                        pc.isRedLineVisible = Visibility.Collapsed;
                        pc.isDownArrowVisible = Visibility.Collapsed;
                        pc.isImagesCircleVisible = Visibility.Collapsed;
                        pc.isCheckBoxVisible = Visibility.Collapsed;
                        pc.cardID = card["media_element_id"];
                        pc.CardCaption = card["title_de"];
                        // Type flags come from media_types; an unknown media_type_id is shown as
                        // an image.
                        Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                        if (media_type == null) pc.cardIsImage = true;
                        else
                        {
                            if (media_type["type"] == "image") pc.cardIsImage = true;
                            if (media_type["type"] == "video") pc.cardIsVideo = true;
                            if (media_type["type"] == "pdf") pc.cardIsPdf = true;
                            if (media_type["type"] == "file") pc.cardIsFile = true;
                            if (media_type["type"] == "html") pc.cardIsHTML = true;
                        }

                        // Search hits can be dragged or right-clicked into the presentation and
                        // opened through the info button, like list cards.
                        pc.MouseMove += PresentationCard_MouseMove;
                        pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                        pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                        SearchBoxContent.Children.Add(pc);
                        this.UpdateLayout();
                    }
                    gProgress.Visibility = Visibility.Hidden;
                    // Only a page that returned rows advances the offset, so the guard at the top
                    // lets the next scroll fetch the following page.
                    StartRecordForSearch += 60;
                }
            }));
        }

        /// <summary>
        /// Hides the search box with the reverse animation, a fade to 0 and a slide up of 30 px
        /// over 0.2 s. The box is collapsed when the fade completes, so the next focus plays the
        /// opening animation again.
        /// </summary>
        private void bCloseSearchBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var fadeOutAnimation = new DoubleAnimation();
            fadeOutAnimation.From = 1;
            fadeOutAnimation.To = 0;
            fadeOutAnimation.Duration = TimeSpan.FromSeconds(0.2);
            fadeOutAnimation.Completed += (_, __) => SearchBox.Visibility = Visibility.Collapsed;

            // Slide up animation when fading out
            var slideUpAnimation = new DoubleAnimation();
            slideUpAnimation.From = 0;
            slideUpAnimation.To = -30;
            slideUpAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.2));

            SearchBox.BeginAnimation(OpacityProperty, fadeOutAnimation);
            SearchBox.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideUpAnimation);
        }

        /// <summary>
        /// A right click adds a copy of the card to the end of the presentation panel. The copy
        /// carries the image, primary line, collection badge and id, hides checkbox, arrow and info
        /// button, and shows a delete button wired to remove it.
        /// </summary>
        private void PresentationCard_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var pc = (PresentationCard)sender;

            this.newPC = new PresentationCard();
            this.newPC.CardImage = pc.CardImage;
            newPC.isRedLineVisible = pc.isRedLineVisible;
            newPC.isCheckBoxVisible = Visibility.Hidden;
            newPC.isDownArrowVisible = Visibility.Hidden;
            newPC.isInfoButtonAlwaysVisible = false;
            newPC.isInfoButtonVisible = false;
            newPC.isDeleteButtonVisible = true;
            newPC.isImagesCircleVisible = pc.isImagesCircleVisible;
            newPC.DeleteButtonClick += newPC_DeleteButtonClick;
            newPC.cardID = pc.cardID;
            this.PresentationContent.Children.Add(newPC);
        }

        /// <summary>
        /// While the left button is held in drag mode, a moving pointer starts a copy drag of a
        /// fresh card built from this one, type flags included. The card itself is the drag data
        /// that PresentationContent_Drop and TrashBox_Drop read back. DoDragDrop blocks until the
        /// drop ends, and exceptions during the drag are ignored.
        /// </summary>
        private void PresentationCard_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && dragButtonGreen)
            {
                var pc = (PresentationCard)sender;

                this.newPC = new PresentationCard();
                this.newPC.CardImage = pc.CardImage;                
                newPC.isRedLineVisible = pc.isRedLineVisible;
                newPC.isCheckBoxVisible = Visibility.Hidden;
                newPC.isDownArrowVisible = Visibility.Hidden;
                newPC.isDeleteButtonVisible = true;
                newPC.isImagesCircleVisible = pc.isImagesCircleVisible;
                newPC.DeleteButtonClick += newPC_DeleteButtonClick;
                newPC.InfoButtonClick += PresentationCard_InfoButtonClick;
                newPC.cardIsImage = pc.cardIsImage;
                newPC.cardIsFile = pc.cardIsFile;
                newPC.cardIsHTML = pc.cardIsHTML;
                newPC.cardIsPdf = pc.cardIsPdf;
                newPC.cardIsVideo = pc.cardIsVideo;
                newPC.cardID = pc.cardID;
                // The source image is handed to the panel for its drag visuals.
                PresentationContent.dragPCImage = pc.CardImage;

                try
                {
                    DragDrop.DoDragDrop(newPC, newPC, DragDropEffects.Copy);
                }catch(Exception)
                {
                }
            }
        }

        private void checkPCAdded(PresentationCard ucPC)
        {
            Rect position = new Rect(double.NaN, double.NaN, double.NaN, double.NaN);
            while (double.IsNaN(position.Top))
            {
                this.Dispatcher.Invoke(() => position = ArrangePanel.GetPosition(ucPC));
            }
        }

        /// <summary>
        /// Adds a dropped card to the presentation panel; a dropped card that is hidden is only
        /// made visible again. With no drop slot (dragOverIndex -1) the card is appended. Otherwise
        /// every Image and Border that is a direct child of the panel is removed first, then the
        /// card is added with its ArrangePanel order set to the slot index. Exceptions are ignored.
        /// </summary>
        private void PresentationContent_Drop(object sender, DragEventArgs e)
        {
            PresentationCard pc = (PresentationCard)e.Data.GetData(typeof(PresentationCard));
            if (pc.Visibility != Visibility.Hidden)
            {
                try
                {
                    if (PresentationContent.dragOverIndex == -1) PresentationContent.Children.Add(pc);
                    else
                    {
                        PresentationContent.Children.Cast<UIElement>().OfType<Image>().ToList()
                            .ForEach(b => PresentationContent.Children.Remove(b));
                        PresentationContent.Children.Cast<UIElement>().OfType<Border>().ToList()
                            .ForEach(b => PresentationContent.Children.Remove(b));                        
                        PresentationContent.Children.Add(pc);
                        ArrangePanel.SetOrder(pc, PresentationContent.dragOverIndex);
                        PresentationContent.secondDraggingObject = null;
                    }
                }
                catch (Exception) { }
            }
            else pc.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// When a drag ends with no keys or mouse buttons down and the dragged card is still
        /// hidden, it is made visible again.
        /// </summary>
        private void PresentationContent_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            PresentationCard pc = (PresentationCard)e.Source;
            if (e.KeyStates == DragDropKeyStates.None && pc.Visibility == Visibility.Hidden)
            {
                if (pc.Visibility == Visibility.Hidden) pc.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Delete button of a presentation card: removes the card from the panel.
        /// </summary>
        private void newPC_DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            PresentationContent.Children.Remove((PresentationCard)sender);
        }

        /// <summary>
        /// Shows the trash drop target while cards are being reordered; it is hidden again when
        /// reordering stops.
        /// </summary>
        private void PresentationContent_onStartReordering()
        {
            TrashBox.Visibility = Visibility.Visible;
        }

        private void PresentationContent_onStopReordering()
        {
            TrashBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dropping a card on the trash removes it from the presentation panel.
        /// </summary>
        private void TrashBox_Drop(object sender, DragEventArgs e)
        {
            PresentationCard pc = (PresentationCard)e.Data.GetData(typeof(PresentationCard));
            PresentationContent.Children.Remove(pc);
        }

        /// <summary>
        /// Opens the info popup for the card, passing the teacher id, the card and its id.
        /// </summary>
        private void PresentationCard_InfoButtonClick(object sender, RoutedEventArgs e)
        {
            PresentationCard pc = (PresentationCard)sender;
            PopupWindow.TeacherID = Globals.teacherID;
            PopupWindow.pc = pc;
            PopupWindow.cardID = pc.cardID;
            PopupWindow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Check/uncheck-all menu. miUncheckAll unchecks everything, miCheckFirst checks top-level
        /// cards and unchecks child cards, and any other item checks everything. A card counts as a
        /// child when it appears in any list of relatedCards. The states go into lPreparedCards and
        /// childCardState, and the full cards now in the left list are updated; placeholders pick
        /// up the state when they are rebuilt.
        /// </summary>
        private void miCheckUncheckAll_Click(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            bool isFirstLevelChecked = true;
            if (mi.Name == "miUncheckAll") isFirstLevelChecked = false;
            if (mi.Name == "miCheckFirst") isChildChecked = false;
            else isChildChecked = isFirstLevelChecked;
            // The keys are copied first because the dictionary is written while looping.
            foreach (string key in lPreparedCards.Keys.ToList<string>())
            {
                if (relatedCards.Values.Any(list => list.Contains(key)))
                    lPreparedCards[key] = isChildChecked;
                else lPreparedCards[key] = isFirstLevelChecked;
            }

            try
            {
                foreach (string card in childCardState.Keys)
                {
                    childCardState[card] = isChildChecked;
                }
            }
            catch { }

            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(this.PresentationSource))
            {
                pc.isChecked = lPreparedCards[pc.cardID];
            }
        }

        /// <summary>
        /// Hands the checked cards of the left list to the show-presentation screen, and shows an
        /// error when nothing is checked. Otherwise it navigates first and does the rest at Loaded
        /// priority, after pending layout work. The checked keys are collected in lPreparedCards
        /// order and the show screen is filled. When a second screen is open and the show screen is
        /// fully loaded, its second-screen button is clicked in code. Finally the left list and its
        /// state are emptied.
        /// </summary>
        private void openNextScreen()
        {
            bool isAnythingChecked = lPreparedCards.Any(item => item.Value);
            if (!isAnythingChecked)
            {
                MessageBox.Show("Kein Element ausgewählt!", "Fehler");
            }
            else
            {
                gProgress.Visibility = Visibility.Visible;
                Globals.PreviousPart = "wShowPresentation";
                this.RaiseEvent(new NavigateEventArgs("ShowPresentation"));

                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate () {
                    // Taken before lPreparedCards is cleared below; the order of this list is the
                    // play order.
                    List<string> lSelectedCards = lPreparedCards.Where(item => item.Value).Select(item => item.Key).ToList<string>();
                    Globals.windowMainScreen.showPresentation.fillCardList(lSelectedCards);
                    if (Globals.isSecondScreenOpen == 1 && Globals.windowMainScreen.showPresentation.isFullLoaded)
                    {
                        Globals.windowMainScreen.showPresentation.bOpenSecondScreen.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                        {
                            RoutedEvent = PreviewMouseLeftButtonUpEvent
                        });
                    }
                    // With clearSource set, FillPresentationSource only clears the list and
                    // returns, so the id "999" is never queried.
                    clearSource = true;
                    this.relatedCards.Clear();
                    this.selectedCards.Clear();                    
                    lPreparedCards.Clear();
                    clearPresentationSource();
                    FillPresentationSource("999");
                });
            }
        }

        /// <summary>
        /// Empties the left list and drops the children collection's spare capacity. It then runs a
        /// full collection, waits for finalizers and collects again, so objects freed by finalizers
        /// are reclaimed in the same call.
        /// </summary>
        public void clearPresentationSource()
        {
            this.spPresentationSource.Children.Clear();
            spPresentationSource.Children.Capacity = 0;
            this.spPresentationSource.Children.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Play button of either panel; both lazy-load timers are stopped first. The left button
        /// plays the checked list cards. The right button plays the presentation panel in display
        /// order, saving it first when it has never been saved.
        /// </summary>
        private void playButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.lSelectedCards.Clear();
            Button playButton = sender as Button;
            fillTimer.Stop();
            fillContentTimer.Stop();
            if (playButton.Name == "playLeftPanel")
            {
                Globals.loadedPresentationID = null;
                this.openNextScreen();
                selectedChapters.Clear();
            }
            else
            {
                // Maps ArrangePanel order to card id for every child of the panel, full card or
                // placeholder, so the play order follows the displayed order rather than the child
                // index. Two children with the same order would make Add throw.
                var cardIDsByOrder = new Dictionary<int, string>();
                for (int i = 0; i < this.PresentationContent.Children.Count; i++)
                {
                    string cardID = "";
                    UIElement nextElement = this.PresentationContent.Children[i];
                    if (nextElement.GetType() == typeof(PresentationCard))
                        cardID = ((PresentationCard)nextElement).cardID;
                    else cardID = ((ucMyBorder)nextElement).cardID;
                    cardIDsByOrder.Add(ArrangePanel.GetOrder(nextElement), cardID);
                }
                lPreparedCards.Clear();
                foreach (var entry in cardIDsByOrder.OrderBy(key => key.Key))
                {
                    string key = entry.Value;
                    // Ids may carry extra comma-separated parts; only the first is kept, so "12,3"
                    // gives "12".
                    if (key.Contains(","))
                    {
                        key = entry.Value.Split(',')[0];
                    }
                    // lPreparedCards now lists the presentation's cards, all checked, in display
                    // order, and a card that appears twice keeps its first position.
                    // openNextScreen relies on this after an unsaved presentation has been saved.
                    lPreparedCards[key] = true;                    
                }
                // Saved presentation: the list passed on keeps duplicates. The show screen is
                // cleared now and filled at Loaded priority, after the navigation raised below.
                if (this.loadedPresentationID != null)
                {
                    Globals.loadedPresentationID = loadedPresentationID;
                    List<string> lSelectedCards = new List<string>();
                    foreach (var entry in cardIDsByOrder.OrderBy(key => key.Key))
                    {
                        string key = entry.Value;
                        if (key.Contains(","))
                        {
                            key = entry.Value.Split(',')[0];
                        }
                        lSelectedCards.Add(key);
                    }
                    gProgress.Visibility = Visibility.Visible;
                    Globals.PreviousPart = "wShowPresentation";
                    Globals.windowMainScreen.showPresentation.clearInterface();
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate () {
                        Globals.windowMainScreen.showPresentation.fillCardList(lSelectedCards);
                        if (Globals.isSecondScreenOpen == 1 && Globals.windowMainScreen.showPresentation.isFullLoaded)
                        {
                            Globals.windowMainScreen.showPresentation.bOpenSecondScreen.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                            {
                                RoutedEvent = PreviewMouseLeftButtonUpEvent
                            });
                        }
                        clearSource = true;
                        this.relatedCards.Clear();
                        this.selectedCards.Clear();
                        lPreparedCards.Clear();
                        clearPresentationSource();
                        FillPresentationSource("999");
                    });                    
                    this.RaiseEvent(new NavigateEventArgs("ShowPresentation"));                    
                }
                else
                {
                    // Unsaved: the save menu handler is called in code and opens the name dialog;
                    // its OK handler sees goToNextScreen and opens the show screen after saving.
                    goToNextScreen = true;
                    MenuItem_PreviewMouseUp(miSavePresentation, new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
                }
            }
        }

        /// <summary>
        /// True when a PHP-serialized collection string deserializes to a non-empty array; an empty
        /// string gives false without parsing.
        /// </summary>
        private bool isCardSerialized(string sArray)
        {
            if (sArray == "") return false;
            Serializer serializer = new Serializer();
            ArrayList ar = (ArrayList)serializer.Deserialize(sArray);
            if (ar.Count > 0) return true; else return false;
        }

        /// <summary>
        /// The same test with a fallback: if the first string fails to deserialize, the second is
        /// tried. An empty first string, or an empty fallback after a failure, gives false.
        /// </summary>
        private bool isCardSerialized(string sArray, string sAltArray)
        {
            if (sArray == "") return false;
            Serializer serializer = new Serializer();
            ArrayList ar;
            try
            {
                ar = (ArrayList)serializer.Deserialize(sArray);
            }
            catch
            {
                if (sAltArray == "") return false;
                ar = (ArrayList)serializer.Deserialize(sAltArray);
            }
            if (ar.Count > 0) return true; else return false;
        }
        /// <summary>
        /// Rows of the newest published, active version of each media element whose
        /// related_primary_id is the given card, in element sort order. These are the cards shown
        /// when a primary card is expanded.
        /// </summary>
        private List<Dictionary<string, string>> getChildCards(string cardID)
        {            
            string q = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE " +
                    " mev.related_primary_id = '" + cardID + "' AND is_published=1 AND me.is_queued_for_deletion=0" +
                    " AND (me.is_deactivated=0 OR me.is_deactivated IS NULL) AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0 " +
                    " GROUP BY media_element_id  order by me.sort";
            return db.Execute(q);
        }
        /// <summary>
        /// Toggles a primary card between a single card and an expanded group. Expanding replaces
        /// the card in its WrapPanel with a two-row Grid: a 35 px caption button on top, and below
        /// it a new WrapPanel holding the card followed by its child cards, underlined by a 2 px
        /// dark red border. Collapsing reverses this and puts the card back at the grid's index.
        /// </summary>
        private void cardArrowDown_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            var pc = (PresentationCard)sender;
            if (!pc.isExpanded)
            {
                var newWP = new WrapPanel();
                var wp = (WrapPanel)pc.Parent;
                int index = wp.Children.IndexOf(pc);
                // Remembers where the card sat in the chapter panel.
                pc.PanelIndex = index;
                // The inner panel takes the full width of the enclosing ScrollViewer, so the group
                // occupies its own lines in the chapter's WrapPanel instead of flowing between
                // cards.
                var bind = new System.Windows.Data.Binding("ActualWidth");
                bind.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(ScrollViewer), 1);
                newWP.SetBinding(WidthProperty, bind);

                var rlCardBorder = new Border();
                rlCardBorder.BorderBrush = Brushes.DarkRed;
                rlCardBorder.Background = Brushes.Transparent;
                rlCardBorder.BorderThickness = new Thickness(0, 0, 0, 2);                

                var myGrid = new Grid();
                myGrid.Margin = new Thickness(0, 10, 0, 10);
                myGrid.Children.Add(rlCardBorder);                
                var cardTitleRow = new RowDefinition();
                cardTitleRow.Height = new GridLength(35);
                var cardRow = new RowDefinition();
                myGrid.RowDefinitions.Add(cardTitleRow);
                myGrid.RowDefinitions.Add(cardRow);

                var cardNameButton = new Button();
                cardNameButton.Height = 31;
                cardNameButton.Content = pc.CardCaption;
                cardNameButton.HorizontalAlignment = HorizontalAlignment.Left;
                cardNameButton.Style = this.FindResource("FlaggedButton") as Style;
                
                // The card has to leave its chapter panel before it can be added to the group
                // panel, since an element can have only one visual parent.
                wp.Children.Remove(pc);
                newWP.Children.Add(pc);

                Grid.SetRow(cardNameButton, 0);
                Grid.SetRow(newWP, 1);
                Grid.SetRow(rlCardBorder, 1);

                myGrid.Children.Add(cardNameButton);

                // Children are built through getPresentationCard, so each needs an entry in
                // lPreparedCards. Their check box changes only their own entry, because the group
                // shows them individually.
                List<Dictionary<string,string>> childCards = getChildCards(pc.cardID);
                for (int i = 0; i < childCards.Count; i++)
                {
                    Dictionary<string, string> card = childCards[i];
                    PresentationCard presentationCard = getPresentationCard(card);
                    presentationCard.InfoButtonClick += PresentationCard_InfoButtonClick;
                    presentationCard.CheckedChanged += (ev, d) =>
                    {
                        PresentationCard p = (PresentationCard)ev;
                        CheckBox f = p.CBox;
                        lPreparedCards[p.cardID] = f.IsChecked.Value;
                    };
                    presentationCard.MouseMove += PresentationCard_MouseMove;
                    presentationCard.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                    newWP.Children.Add(presentationCard);
                }
                pc.isExpanded = true;
                myGrid.Children.Add(newWP);

                // The group takes the card's former slot, so the chapter's card order is
                // unchanged.
                wp.Children.Insert(index, myGrid);
            }
            else
            {
                // Collapsing walks up from the card: its group WrapPanel, the Grid, then the
                // chapter WrapPanel, whose parent is the chapter Expander.
                WrapPanel panelToRemove = (WrapPanel)pc.Parent;
                Grid grid = (Grid)panelToRemove.Parent;
                WrapPanel panel = (WrapPanel)grid.Parent;
                int index = panel.Children.IndexOf(grid);
                panelToRemove.Children.Remove(pc);
                panel.Children.Remove(grid);
                panel.Children.Insert(index, pc);
                Expander exp = new Expander();
                exp.UpdateDefaultStyle();
                // The chapter Expander's layout and default style are refreshed after the swap.
                var expander = (Expander)panel.Parent;
                expander.UpdateLayout();
                expander.UpdateDefaultStyle();
                pc.isExpanded = false;                                
            }
        }

        private void showHideExpander()
        {
            foreach (Expander exp in FindVisualChildren<Expander>(this.PresentationSource))
            {
                int count = 0;
                foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(exp))
                {
                    if (pc.Visibility == Visibility.Visible) count++;
                }
                if (count == 0) exp.Visibility = Visibility.Collapsed;
                else exp.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Type filter of the left list. The list is cleared and the progress shown at once, and
        /// the fill runs 100 ms later on the UI thread, giving the dispatcher time to render the
        /// progress indicator first. Type items rebuild the list from cached rows through
        /// fillPresentationSourceByType, while fmiShowAll refills the selected sub-category from
        /// the database. Exceptions are ignored and the progress is hidden either way.
        /// </summary>
        private void FilterMenuItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            gProgress.Visibility = Visibility.Visible;
            spPresentationSource.Children.Clear();
            if (mi.Name != "fmiShowAll")
            {
                Action act = () => {
                    this.Dispatcher.Invoke(new System.Action(() => {
                        try
                        {
                            switch (mi.Name)
                            {
                                case "fmiImagesOnly":
                                    fillPresentationSourceByType("image");
                                    break;
                                case "fmiVideosOnly":
                                    fillPresentationSourceByType("video");
                                    break;
                                case "fmiHTMLOnly":
                                    fillPresentationSourceByType("html");
                                    break;
                                case "fmiPDFOnly":
                                    fillPresentationSourceByType("pdf");
                                    break;
                                case "fmiFileOnly":
                                    fillPresentationSourceByType("file");
                                    break;
                            }
                        }
                        catch (Exception) { }
                        
                        gProgress.Visibility = Visibility.Hidden;
                    }));
                };
                setTimeout(act, 100);
            }
            else
            {
                Action act = () => {
                    this.Dispatcher.Invoke(new System.Action(() => {
                        try
                        {
                            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboSubCategories.SelectedItem;
                            FillPresentationSource(cbi.Tag.ToString());
                        }
                        catch (Exception) { }
                        
                        gProgress.Visibility = Visibility.Hidden;
                    }));
                };
                setTimeout(act, 100);
            }
        }

        /// <summary>
        /// Filters the search results in place by collapsing cards of other types. No new query is
        /// made, and fmiSearchShowAll makes every result visible again.
        /// </summary>
        private void SearchFilter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(this.SearchBoxContent))
            {
                switch (mi.Name)
                {
                    case "fmiSearchImagesOnly":
                        if (pc.cardIsImage) pc.Visibility = Visibility.Visible;
                        else pc.Visibility = Visibility.Collapsed;
                        break;
                    case "fmiSearchShowAll":
                        pc.Visibility = Visibility.Visible;
                        break;
                    case "fmiSearchVideosOnly":
                        if (pc.cardIsVideo) pc.Visibility = Visibility.Visible;
                        else pc.Visibility = Visibility.Collapsed;
                        break;
                    case "fmiSearchHTMLOnly":
                        if (pc.cardIsHTML) pc.Visibility = Visibility.Visible;
                        else pc.Visibility = Visibility.Collapsed;
                        break;
                    case "fmiSearchPDFOnly":
                        if (pc.cardIsPdf) pc.Visibility = Visibility.Visible;
                        else pc.Visibility = Visibility.Collapsed;
                        break;
                    case "fmiSearchFileOnly":
                        if (pc.cardIsFile) pc.Visibility = Visibility.Visible;
                        else pc.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Publishes the chosen root chapter id in Globals.selectedChapterID and refills the
        /// sub-category combo, whose first-item selection then refills the left list.
        /// </summary>
        private void ComboCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboCategories.SelectedItem;
            Globals.selectedChapterID = cbi.Tag.ToString();
            fillSecondCombo(cbi.Tag.ToString());
        }

        private void SubWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Hides the progress indicator when the background worker finishes.
        /// </summary>
        private void SubWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            gProgress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Refills the left list for the chosen sub-category or folder. The list is cleared and the
        /// check states, relations and cached rows are replaced with new collections at once. The
        /// fill runs 100 ms later on the UI thread and reads the selection again then, so the
        /// latest choice wins if it changed meanwhile. Tags starting with "folder" go to
        /// fillMainMedia; others are chapter ids for FillPresentationSource.
        /// </summary>
        private void ComboSubCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            spPresentationSource.Children.Clear();
            ucComboBox cb = (ucComboBox)sender;

            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)cb.SelectedItem;
            // Without a selected item there is nothing to fill, but the list has already been
            // cleared.
            if (cbi == null) return;
            gProgress.Visibility = Visibility.Visible;
            lPreparedCards = new Dictionary<string, bool>();
            relatedCards = new Dictionary<string, List<string>>();
            allCards = new List<Dictionary<string, string>>();
            Action act = () => {
                this.Dispatcher.Invoke(new System.Action(() => {
                    cbi = (UserControls.ucComboBoxItem)cb.SelectedItem;
                    try
                    {
                        if (cbi.Tag.ToString().Substring(0, 6) == "folder")
                        {
                            lPreparedCards.Clear();
                            fillMainMedia(cbi.Tag.ToString());
                        }
                        else FillPresentationSource(cbi.Tag.ToString());
                    }
                    catch (Exception) { }
                    gProgress.Visibility = Visibility.Hidden;
                }));
            };
            setTimeout(act, 100);
        }

        /// <summary>
        /// Public refill of the left list for the current sub-category. It uses the same delayed
        /// pattern but does not clear the list or replace the state collections here first.
        /// </summary>
        public void refillPresentationSource()
        {
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboSubCategories.SelectedItem;
            gProgress.Visibility = Visibility.Visible;            
            Action act = () => {
                this.Dispatcher.Invoke(new System.Action(() => {
                    cbi = (UserControls.ucComboBoxItem)ComboSubCategories.SelectedItem;
                    try
                    {
                        if (cbi.Tag.ToString().Substring(0, 6) == "folder")
                            fillMainMedia(cbi.Tag.ToString());
                        else FillPresentationSource(cbi.Tag.ToString());
                    }
                    catch (Exception) { }
                    gProgress.Visibility = Visibility.Hidden;
                }));
            };
            setTimeout(act, 100);
        }
        
        /// <summary>
        /// Chapter colours may be stored as a decimal number. Those become "#" plus uppercase hex
        /// without padding, so 16711680 gives #FF0000 and 255 gives #FF; any other value is
        /// returned unchanged.
        /// </summary>
        private string getColorAttribute(string color)
        {
            int dec;
            if (int.TryParse(color, out dec))
            {
                return "#" + dec.ToString("X");
            }
            return color;
        }

        /// <summary>
        /// Fills the left list with the teacher's media of one folder, then recursively with its
        /// subfolders, each folder with cards getting its own expander after its parent's. folder1
        /// to folder3 are the roots: they scroll to the top, re-register the scroll handler and
        /// reset the cached rows and check states. The folder id comes from the tag, so folder12
        /// gives teacher_folders id 12. A missing modules folder beside the application shows a
        /// message and ends the process.
        /// </summary>
        private void fillMainMedia(string id)
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\modules"))
            {
                MessageBox.Show("Directory \"modules\" does not exists. Copy directory \"modules\" folder into " + AppDomain.CurrentDomain.BaseDirectory + " and try again", "Media not found",
                MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
                return;
            }
            int teacherID = Convert.ToInt16(Globals.teacherID);
            int parentID = Convert.ToInt16(id.Replace("folder", ""));
            // Subfolders of this folder for this teacher; the query runs when it is enumerated
            // below.
            var allfolders = from folders in Globals.dbcontext.teacher_folders
                             where folders.parent_id == parentID && folders.teacher_id == teacherID
                             select folders;
            // Saved check states of this teacher; cards without a saved state start checked.
            List<teacher_checked> lChecked = Globals.dbcontext.teacher_checked.Where(tc => tc.teacher_id == teacherID).ToList<teacher_checked>();
            if (id == "folder1" || id == "folder2" || id == "folder3")
            {
                PresentationSource.ScrollToTop();
                // Removing before adding keeps exactly one subscription however often this runs.
                this.PresentationSource.ScrollChanged -= PresentationViewSV_ScrollChanged;
                this.PresentationSource.ScrollChanged += PresentationViewSV_ScrollChanged;
                allCards = new List<Dictionary<string, string>>();                
                lPreparedCards.Clear();
            }
            string folderColor = "";
            string expTitle = "";
            // The root folders get a fixed caption and colour and reset the card counter; any
            // other folder takes its name from teacher_folders and a white header colour.
            switch (id)
            {
                case "folder1":
                    expTitle = "Eigene Medieninhalte";
                    folderColor = "#FFf2a639";
                    mainMediaCounter = 0;
                    break;
                case "folder2":
                    expTitle = "Weißwand";
                    folderColor = "#FF007cc6";
                    mainMediaCounter = 0;
                    break;
                case "folder3":
                    expTitle = "Magnettafel";
                    folderColor = "#FF30842f";
                    mainMediaCounter = 0;
                    break;
                default:
                    int FolderID = Convert.ToInt16(id.Replace("folder", ""));
                    var newFolder = Globals.dbcontext.teacher_folders.Where(f => f.id == FolderID && f.teacher_id == teacherID).First();
                    expTitle = newFolder.folder_name;
                    folderColor = "#FFFFFFFF";
                    break;
            }
            Expander exp = new Expander();
            exp.Tag = folderColor;
            exp.Header = expTitle;
            exp.Margin = new Thickness(0);
            exp.IsExpanded = true;
            exp.Template = this.Resources["RevealExpander"] as ControlTemplate;
            var wp = new WrapPanel();
            wp.Margin = new Thickness(0, 10, 1, 10);

            // Newest published version of each element the teacher stored in this folder; these
            // elements carry the folder tag as chapter_id. Their preview path is used as an
            // absolute URI below.
            string q = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE " +
                    " me.chapter_id = '" + id + "' AND is_published=1 AND me.teacher_id=" + Globals.teacherID +
                    " GROUP BY media_element_id  order by me.sort";
            List<Dictionary<string, string>> rows = db.Execute(q);
            // A folder without elements of its own gets no expander, but its subfolders are still
            // filled.
            if (rows.Count == 0)
            {
                if (allfolders.Count() > 0)
                {
                    foreach (teacher_folders folder in allfolders)
                    {
                        fillMainMedia("folder" + folder.id);
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    Dictionary<string, string> card = rows[i];
                    allCards.Add(card);
                    bool isChecked = true;
                    if (lChecked.Any(ta => ta.media_element_id == card["media_element_id"]))
                    {
                        teacher_checked tcheck = lChecked.Where(c => c.media_element_id == card["media_element_id"]).FirstOrDefault<teacher_checked>();
                        isChecked = tcheck.is_checked == 1;
                    }
                    // Every row gets a check state, including rows shown only as placeholders, so
                    // lazy rebuilding and playing can find them.
                    lPreparedCards[card["media_element_id"]] = isChecked;
                    // The first 31 cards of a fill are full cards (counter 0 to 30). Later ones
                    // are placeholders that LazyLoadPresentationCard turns into cards when they
                    // scroll into view.
                    if (mainMediaCounter > 30)
                    {
                        ucMyBorder myBorder = new ucMyBorder();
                        myBorder.cardID = card["media_element_id"];
                        wp.Children.Add(myBorder);
                    }
                    else
                    {
                        mainMediaCounter++;
                        PresentationCard pc = new PresentationCard();

                        pc.isChecked = isChecked;
                        pc.isDownArrowVisible = Visibility.Collapsed;
                        pc.isRedLineVisible = Visibility.Collapsed;
                        pc.isImagesCircleVisible = Visibility.Collapsed;
                        pc.isDeleteButtonVisible = false;

                        pc.cardID = card["media_element_id"];
                        pc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));

                        Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                        // The resolved type name is written into the row as media_type; unknown
                        // type ids count as image.
                        if (media_type == null) card["media_type"] = "image";
                        else card["media_type"] = media_type["type"];
                        if (card["media_type"] == "image") pc.cardIsImage = true;
                        if (card["media_type"] == "video") pc.cardIsVideo = true;
                        if (card["media_type"] == "pdf") pc.cardIsPdf = true;

                        // Cards created here have their down arrow collapsed, but the expand
                        // handler is attached as everywhere else.
                        pc.ArrowDownClick += cardArrowDown_MouseLeftButtonUp;
                        pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                        pc.MouseMove += PresentationCard_MouseMove;
                        pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                        // These cards have no entries in relatedCards, so a check change records
                        // only this card's state.
                        pc.CheckedChanged += (ev, d) =>
                        {
                            PresentationCard p = (PresentationCard)ev;
                            CheckBox f = p.CBox;
                            lPreparedCards[p.cardID] = f.IsChecked.Value;
                        };
                        // The collection, jump and primary fields of the cached row are
                        // overwritten with empty or neutral values, and is_checked mirrors the
                        // state. getPresentationCard later reads collection_items_de and
                        // is_primary from this row.
                        card["collection_items_de"] = "";
                        card["jump_to_media_element_id"] = "";
                        card["is_primary"] = "0";
                        card["is_checked"] = isChecked ? "1" : "0";
                        pc.Cursor = System.Windows.Input.Cursors.Hand;

                        wp.Children.Add(pc);
                    }
                }
                exp.Content = wp;
                this.spPresentationSource.Children.Add(exp);
                this.UpdateLayout();
                // Subfolders are filled after the parent's expander, so nesting shows as a
                // sequence in the list.
                if (allfolders.Count() > 0)
                {
                    foreach (teacher_folders folder in allfolders)
                    {
                        fillMainMedia("folder" + folder.id);
                    }
                }
                // Starts the periodic lazy load for the filled list.
                fillTimer.Start();
            }
        }
        /// <summary>
        /// Type-filtered twin of fillMainMedia. The flow is identical, but only elements whose
        /// media_types.type equals mediaType are read, and the filter is passed on to every
        /// subfolder.
        /// </summary>
        private void fillMainMedia(string id,string mediaType)
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\modules"))
            {
                MessageBox.Show("Directory \"modules\" does not exists. Copy directory \"modules\" folder into " + AppDomain.CurrentDomain.BaseDirectory + " and try again", "Media not found",
                MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
                return;
            }
            int teacherID = Convert.ToInt16(Globals.teacherID);
            int parentID = Convert.ToInt16(id.Replace("folder", ""));
            var allfolders = from folders in Globals.dbcontext.teacher_folders
                             where folders.parent_id == parentID && folders.teacher_id == teacherID
                             select folders;
            List<teacher_checked> lChecked = Globals.dbcontext.teacher_checked.Where(tc => tc.teacher_id == teacherID).ToList<teacher_checked>();
            if (id == "folder1" || id == "folder2" || id == "folder3")
            {
                PresentationSource.ScrollToTop();
                this.PresentationSource.ScrollChanged -= PresentationViewSV_ScrollChanged;
                this.PresentationSource.ScrollChanged += PresentationViewSV_ScrollChanged;
                allCards = new List<Dictionary<string, string>>();                
                lPreparedCards.Clear();
            }
            string folderColor = "";
            string expTitle = "";
            switch (id)
            {
                case "folder1":
                    expTitle = "Eigene Medieninhalte";
                    folderColor = "#FFf2a639";
                    mainMediaCounter = 0;
                    break;
                case "folder2":
                    expTitle = "Weißwand";
                    folderColor = "#FF007cc6";
                    mainMediaCounter = 0;
                    break;
                case "folder3":
                    expTitle = "Magnettafel";
                    folderColor = "#FF30842f";
                    mainMediaCounter = 0;
                    break;
                default:
                    int FolderID = Convert.ToInt16(id.Replace("folder", ""));
                    var newFolder = Globals.dbcontext.teacher_folders.Where(f => f.id == FolderID && f.teacher_id == teacherID).First();
                    expTitle = newFolder.folder_name;
                    folderColor = "#FFFFFFFF";
                    break;
            }
            Expander exp = new Expander();
            exp.Tag = folderColor;
            exp.Header = expTitle;
            exp.Margin = new Thickness(0);
            exp.IsExpanded = true;
            exp.Template = this.Resources["RevealExpander"] as ControlTemplate;
            var wp = new WrapPanel();
            wp.Margin = new Thickness(0, 10, 1, 10);

            // The extra join on media_types restricts the rows to the requested type, e.g. video.
            string q = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id " +
                    " INNER JOIN media_types AS mt ON mt.id=me.media_type_id WHERE " +
                    " me.chapter_id = '" + id + "' AND mt.type='" + mediaType+"' AND is_published=1 AND me.teacher_id=" + Globals.teacherID +
                    " GROUP BY media_element_id  order by me.sort";
            List<Dictionary<string, string>> rows = db.Execute(q);
            if (rows.Count == 0)
            {
                if (allfolders.Count() > 0)
                {
                    foreach (teacher_folders folder in allfolders)
                    {
                        fillMainMedia("folder" + folder.id,mediaType);
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    Dictionary<string, string> card = rows[i];
                    allCards.Add(card);
                    bool isChecked = true;
                    if (lChecked.Any(ta => ta.media_element_id == card["media_element_id"]))
                    {
                        teacher_checked tcheck = lChecked.Where(c => c.media_element_id == card["media_element_id"]).FirstOrDefault<teacher_checked>();
                        isChecked = tcheck.is_checked == 1;
                    }
                    lPreparedCards[card["media_element_id"]] = isChecked;
                    if (mainMediaCounter > 30)
                    {
                        ucMyBorder myBorder = new ucMyBorder();
                        myBorder.cardID = card["media_element_id"];
                        wp.Children.Add(myBorder);
                    }
                    else
                    {
                        mainMediaCounter++;
                        PresentationCard pc = new PresentationCard();

                        pc.isChecked = isChecked;
                        pc.isDownArrowVisible = Visibility.Collapsed;
                        pc.isRedLineVisible = Visibility.Collapsed;
                        pc.isImagesCircleVisible = Visibility.Collapsed;
                        pc.isDeleteButtonVisible = false;

                        pc.cardID = card["media_element_id"];
                        pc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));

                        Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                        if (media_type == null) card["media_type"] = "image";
                        else card["media_type"] = media_type["type"];
                        if (card["media_type"] == "image") pc.cardIsImage = true;
                        if (card["media_type"] == "video") pc.cardIsVideo = true;
                        if (card["media_type"] == "pdf") pc.cardIsPdf = true;

                        pc.ArrowDownClick += cardArrowDown_MouseLeftButtonUp;
                        pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                        pc.MouseMove += PresentationCard_MouseMove;
                        pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                        pc.CheckedChanged += (ev, d) =>
                        {
                            PresentationCard p = (PresentationCard)ev;
                            CheckBox f = p.CBox;
                            lPreparedCards[p.cardID] = f.IsChecked.Value;
                        };
                        card["collection_items_de"] = "";
                        card["jump_to_media_element_id"] = "";
                        card["is_primary"] = "0";
                        card["is_checked"] = isChecked ? "1" : "0";
                        pc.Cursor = System.Windows.Input.Cursors.Hand;

                        wp.Children.Add(pc);
                    }
                }
                exp.Content = wp;
                this.spPresentationSource.Children.Add(exp);
                this.UpdateLayout();
                if (allfolders.Count() > 0)
                {
                    foreach (teacher_folders folder in allfolders)
                    {
                        fillMainMedia("folder" + folder.id,mediaType);
                    }
                }
                fillTimer.Start();
            }
        }

        /// <summary>
        /// Appends the visible child chapters of id to selectedChapters, each followed at once by
        /// its own descendants, which gives a depth-first order.
        /// </summary>
        private void FillSelectedChapters(string id)
        {
            // Orders siblings by sort, then by a numeric key built from sort_long. parts splits
            // the dotted number: 2.10.3 becomes 2, 10 and 3 at idx 1 to 3, and the trailing dot
            // added first lets the last part end the recursion. norm pads each part to ten digits
            // and joins them, so 2.9 gives 0000000002.0000000009 and sorts before 2.10 with
            // 0000000002.0000000010, unlike a plain text comparison.
            string sSelectQuery = "WITH RECURSIVE filtered AS (\r\n" +
            "  SELECT *\r\n" +
            "    FROM chapters\r\n" +
            "   WHERE parent_id='" + id + "'\r\n" +
            "     AND is_hidden=0\r\n" +
            "     AND (is_deactivated=0 OR is_deactivated IS NULL)\r\n" +
            "     AND is_created_by_user=0\r\n" +
            "), parts(id, rest, part, idx) AS (\r\n" +
            "  SELECT id, sort_long || '.', '', 0\r\n" +
            "    FROM filtered\r\n" +
            "  UNION ALL\r\n" +
            "  SELECT id,\r\n" +
            "         substr(rest, instr(rest, '.') + 1),\r\n" +
            "         substr(rest, 1, instr(rest, '.') - 1),\r\n" +
            "         idx + 1\r\n" +
            "    FROM parts\r\n" +
            "   WHERE rest <> ''\r\n" +
            "), norm AS (\r\n" +
            "  SELECT id, group_concat(printf('%010d', CAST(part AS INTEGER)), '.' ORDER BY idx) AS sort_key\r\n" +
            "    FROM parts\r\n" +
            "   WHERE idx > 0\r\n" +
            "   GROUP BY id\r\n" +
            ") SELECT f.* FROM filtered f JOIN norm n ON n.id = f.id ORDER BY f.sort, n.sort_key";
            List<Dictionary<string, string>> chapters = db.Execute(sSelectQuery);
            for (int j = 0; j < chapters.Count; j++)
            {                
                Dictionary<string, string> childChapter = chapters[j];
                selectedChapters.Add(childChapter);
                // The recursion adds the child's whole subtree before the next sibling.
                FillSelectedChapters(childChapter["id"]);
            }
        }
        /// <summary>
        /// Rebuilds the left list showing only cards of one type. Folder tags go to the typed
        /// fillMainMedia. For chapters nothing is queried: the cards come from allCards and the
        /// chapter list from selectedChapters, both left by the last FillPresentationSource. A tag
        /// shorter than six characters throws in Substring, and the catch sends it on to the
        /// chapter path.
        /// </summary>
        private void fillPresentationSourceByType(string mediaType)
        {
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)ComboSubCategories.SelectedItem;
            try
            {
                if (cbi.Tag.ToString().Substring(0, 6) == "folder")
                {
                    fillMainMedia(cbi.Tag.ToString(),mediaType);
                    return;
                }
            }
            catch (Exception) { }
            spPresentationSource.Children.Clear();
            // The relations are emptied, so cards built here show no related-card marks and
            // cascade no checks.
            relatedCards = new Dictionary<string, List<string>>();
            int counter = 0;
            for (var j = 0; j < selectedChapters.Count; j++)
            {
                Dictionary<string, string> chapterRow = selectedChapters[j];
                Expander subCategoriesTitle = new Expander();
                subCategoriesTitle.Tag = getColorAttribute(chapterRow["color"]);
                subCategoriesTitle.Header = chapterRow["sort_long"] + " " + chapterRow["title_de"];
                subCategoriesTitle.Margin = new Thickness(0);
                subCategoriesTitle.IsExpanded = true;
                subCategoriesTitle.Template = this.Resources["RevealExpander"] as ControlTemplate;
                WrapPanel wp = new WrapPanel();
                wp.Margin = new Thickness(0, 10, 1, 10);

                // The cached rows of this chapter.
                List<Dictionary<string, string>> rows = allCards.Where(card => card.ContainsKey("chapter_id") && card["chapter_id"] == chapterRow["id"]).ToList();

                foreach (Dictionary<string, string> card in rows)
                {
                    Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                    // getCardType falls back to image, matching how the card flags are set.
                    if (getCardType(card["media_type_id"]) != mediaType)
                    {
                        continue;
                    }
                    // Only 11 full cards are built here across all chapters (counter 0 to 10); the
                    // rest are placeholders.
                    if (counter > 10)
                    {
                        ucMyBorder myBorder = new ucMyBorder();
                        myBorder.cardID = card["media_element_id"];
                        wp.Children.Add(myBorder);
                        continue;
                    }
                    counter++;
                    PresentationCard pc = new PresentationCard();
                    pc.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + card["preview_image_de"]));
                    pc.cardID = card["media_element_id"];
                    
                    wp.Children.Add(pc);

                    bool hasRelatedChild = pcHasRelated(pc.cardID);
                    pc.isDownArrowVisible = Visibility.Collapsed;
                    pc.isRedLineVisible = (card["is_primary"] == "1"  || hasRelatedChild) ? Visibility.Visible : Visibility.Collapsed;
                    pc.isImagesCircleVisible = card["collection_items_" + Globals.langID] != "" ? Visibility.Visible : Visibility.Collapsed;

                    pc.CardCaption = card["title_" + Globals.langID];

                    if (media_type == null) pc.cardIsImage = true;
                    else
                    {
                        if (media_type["type"] == "image") pc.cardIsImage = true;
                        if (media_type["type"] == "video") pc.cardIsVideo = true;
                        if (media_type["type"] == "pdf") pc.cardIsPdf = true;
                        if (media_type["type"] == "file") pc.cardIsFile = true;
                        if (media_type["type"] == "html") pc.cardIsHTML = true;
                    }

                    pc.ArrowDownClick += cardArrowDown_MouseLeftButtonUp;
                    pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                    pc.MouseMove += PresentationCard_MouseMove;
                    pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                    pc.CheckedChanged += (ev, d) =>
                    {
                        PresentationCard p = (PresentationCard)ev;
                        CheckBox f = p.CBox;
                        if (relatedCards.ContainsKey(p.cardID) && !p.isExpanded)
                        {                            
                            foreach (string cardID in relatedCards[p.cardID])
                            {
                                lPreparedCards[cardID] = f.IsChecked.Value;
                            }
                        }
                        lPreparedCards[p.cardID] = f.IsChecked.Value;
                    };
                }
                // Chapters without a matching card get no expander.
                if (wp.Children.Count == 0)
                {
                    continue;
                }
                subCategoriesTitle.Content = wp;
                this.spPresentationSource.Children.Add(subCategoriesTitle);
                this.UpdateLayout();
            }
            fillTimer.Start();
        }
        /// <summary>
        /// True when at least one related card points at this id.
        /// </summary>
        private bool pcHasRelated(string id)
        {
            return (relatedCards.ContainsKey(id) && relatedCards[id].Count > 0);
        }
        
        /// <summary>
        /// Builds a full left-list card from a cached row, for lazy loading and for expanding a
        /// group. Preview paths beginning with "modules" are relative to the application folder;
        /// others are used as absolute. The row must contain is_primary, related_primary_id,
        /// collection_items_de and the language title, and lPreparedCards must already hold the
        /// card's id, whose value becomes the check state.
        /// </summary>
        private PresentationCard getPresentationCard(Dictionary<string, string> card)
        {
            PresentationCard pc = new PresentationCard();
            string path = card["preview_image_de"].StartsWith("modules") ? AppDomain.CurrentDomain.BaseDirectory + card["preview_image_de"] : card["preview_image_de"];
            BitmapImage src = new BitmapImage(new Uri(path));
            pc.CardImage = src;
            pc.isRedLineVisible = card["is_primary"] == "1" ? Visibility.Visible : Visibility.Collapsed;
            // The expand arrow shows only on a card that has related cards and is not itself
            // related to another.
            pc.isDownArrowVisible = (pcHasRelated(card["media_element_id"]) && card["related_primary_id"] == "") ? Visibility.Visible : Visibility.Collapsed;
            if (card["collection_items_de"] == "")
                pc.isImagesCircleVisible = Visibility.Collapsed;
            pc.cardID = card["media_element_id"];
            pc.CardCaption = card["title_" + Globals.langID];

            Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
            if (media_type == null) pc.cardIsImage = true;
            else
            {                
                if (media_type["type"] == "image") pc.cardIsImage = true;
                if (media_type["type"] == "video") pc.cardIsVideo = true;
                if (media_type["type"] == "pdf") pc.cardIsPdf = true;
                if (media_type["type"] == "file") pc.cardIsFile = true;
                if (media_type["type"] == "html") pc.cardIsHTML = true;
            }

            pc.ArrowDownClick += cardArrowDown_MouseLeftButtonUp;
            pc.InfoButtonClick += PresentationCard_InfoButtonClick;
            pc.MouseMove += PresentationCard_MouseMove;
            pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;

            pc.isChecked = lPreparedCards[pc.cardID];
            // Checking or unchecking a collapsed primary card applies the same state to all its
            // related cards; once it is expanded, they have their own check boxes and are left
            // alone. Example: with relatedCards["7"] = ["8", "9"], unchecking collapsed card 7
            // sets 7, 8 and 9 to false.
            pc.CheckedChanged += (ev, d) =>
            {
                PresentationCard p = (PresentationCard)ev;
                CheckBox f = p.CBox;
                if (relatedCards.ContainsKey(p.cardID) && !p.isExpanded)
                {                    
                    foreach (string cardID in relatedCards[p.cardID])
                    {
                        lPreparedCards[cardID] = f.IsChecked.Value;
                    }
                }
                lPreparedCards[p.cardID] = f.IsChecked.Value;
            };

            return pc;
        }
        /// <summary>
        /// Loads the chapter tree under parentId through Entity Framework: children are ordered by
        /// sort_long, each has its media elements reduced to the newest version, and every child is
        /// recursed into.
        /// </summary>
        public List<chapter> GetRecursiveChapters(string parentId)
        {
            var chapters = context.chapters
                .Include(c => c.media_elements)
                .Where(c => c.parent_id == parentId)
                .OrderBy(c => c.sort_long)
                .ToList();
            foreach (var chapter in chapters)
            {
                chapter.media_elements = GetMediaElementsWithMaxVersions(chapter.media_elements.ToList());
                chapter.chapters = GetRecursiveChapters(chapter.id);
            }
            return chapters;
        }
        /// <summary>
        /// Replaces each element's versions with a one-item list holding the highest major and,
        /// within it, the highest minor version, using one query per element.
        /// </summary>
        private List<media_elements> GetMediaElementsWithMaxVersions (List<media_elements> mediaElements){
            foreach (var mediaElement in mediaElements)
            {
                mediaElement.media_element_versions = context.media_element_versions
                    .Where(v => v.media_element_id == mediaElement.id)
                    .OrderByDescending(v => v.major)
                    .ThenByDescending(v => v.minor)
                    .Take(1)
                    .ToList();
            }
            return mediaElements;
        }
        /// <summary>
        /// Type name for a media type id, or image when the id is unknown.
        /// </summary>
        private string getCardType(string id)
        {
            Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == id);
            if (media_type == null) return "image";
            else return media_type["type"];
        }
        /// <summary>
        /// Fills the left list for a chapter and all its descendants, diverting folder selections
        /// to fillMainMedia. For chapters the state is reset, the chapter and its descendants are
        /// read into selectedChapters, and each chapter with cards gets an expander. Related cards
        /// get no card of their own and are kept in relatedCards for their primary. lPreparedCards
        /// is finally reordered so each card is followed by its related cards, which fixes the play
        /// order. clearSource turns the call into a pure reset.
        /// </summary>
        private void FillPresentationSource(string id)
        {            
            startPositionForMainMedia = 0;
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\modules"))
            {
                MessageBox.Show("Directory \"modules\" does not exists. Copy directory \"modules\" folder into " + AppDomain.CurrentDomain.BaseDirectory + " and try again", "Media not found",
                MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(0);
                return;
            }
            var cbi = (UserControls.ucComboBoxItem)ComboSubCategories.SelectedItem;
            // The selected sub-category decides the branch, not id. A tag that cannot be read this
            // way throws, and the catch continues with the chapter path.
            try
            {
                if (cbi.Tag.ToString().Substring(0, 6) == "folder")
                {
                    spPresentationSource.Children.Clear();
                    relatedCards = new Dictionary<string, List<string>>();
                    lPreparedCards.Clear();
                    if (this.clearSource)
                    {
                        this.clearSource = false;
                        return;
                    }
                    fillMainMedia(cbi.Tag.ToString());
                    return;
                }
            }
            catch (Exception) { }
            selectedChapters.Clear();
            spPresentationSource.Children.Clear();            
            lPreparedCards.Clear();
            // Forces collection of the cards just removed, as in clearPresentationSource.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            PresentationSource.ScrollToTop();
            // Keeps exactly one scroll subscription.
            this.PresentationSource.ScrollChanged -= PresentationViewSV_ScrollChanged;
            this.PresentationSource.ScrollChanged += PresentationViewSV_ScrollChanged;
            if (this.clearSource)
            {
                this.clearSource = false;
                return;
            }
            // Same sort-key query as in FillSelectedChapters, but selecting the chapter itself;
            // its row heads selectedChapters.
            string s = "WITH RECURSIVE filtered AS (\r\n" +
            "  SELECT *\r\n" +
            "    FROM chapters\r\n" +
            "   WHERE id='" + id + "'\r\n" +
            "     AND is_hidden=0\r\n" +
            "     AND (is_deactivated=0 OR is_deactivated IS NULL)\r\n" +
            "     AND is_created_by_user=0\r\n" +
            "), parts(id, rest, part, idx) AS (\r\n" +
            "  SELECT id, sort_long || '.', '', 0\r\n" +
            "    FROM filtered\r\n" +
            "  UNION ALL\r\n" +
            "  SELECT id,\r\n" +
            "         substr(rest, instr(rest, '.') + 1),\r\n" +
            "         substr(rest, 1, instr(rest, '.') - 1),\r\n" +
            "         idx + 1\r\n" +
            "    FROM parts\r\n" +
            "   WHERE rest <> ''\r\n" +
            "), norm AS (\r\n" +
            "  SELECT id, group_concat(printf('%010d', CAST(part AS INTEGER)), '.' ORDER BY idx) AS sort_key\r\n" +
            "    FROM parts\r\n" +
            "   WHERE idx > 0\r\n" +
            "   GROUP BY id\r\n" +
            ") SELECT f.* FROM filtered f JOIN norm n ON n.id = f.id ORDER BY f.sort, n.sort_key";
            List<Dictionary<string, string>> chapterRows = db.Execute(s);
            selectedChapters.Add(chapterRows[0]);
            
            // The descendants follow in depth-first order.
            FillSelectedChapters(id);

            relatedCards = new Dictionary<string, List<string>>();
            allCards = new List<Dictionary<string, string>>();

            // Saved check states from Globals; cards without one start checked.
            List<teacher_checked> lChecked = Globals.checkedMedia;            

            // Counts full cards across all chapters of this fill; after 31 the rest are
            // placeholders.
            int counter = 0;
            for (var j = 0; j < selectedChapters.Count; j++)
            {
                Dictionary<string, string> chapterRow = selectedChapters[j];
                Expander subCategoriesTitle = new Expander();
                subCategoriesTitle.Tag = getColorAttribute(chapterRow["color"]);
                subCategoriesTitle.Header = chapterRow["sort_long"] + " " + chapterRow["title_de"];
                subCategoriesTitle.Margin = new Thickness(0);
                subCategoriesTitle.IsExpanded = true;
                subCategoriesTitle.Template = this.Resources["RevealExpander"] as ControlTemplate;
                WrapPanel wp = new WrapPanel();
                wp.Margin = new Thickness(0, 10, 1, 10);

                // Newest published, active version of each element in this chapter (see the
                // version example in fillSearchResults). Sorting by related_primary_id puts rows
                // with an empty value, the primary and standalone cards, first.
                string q = "SELECT mev.*, me.sort, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE " +
                        " me.chapter_id = '" + chapterRow["id"] + "' AND is_published=1 AND me.is_queued_for_deletion=0" +
                        " AND (me.is_deactivated=0 OR me.is_deactivated IS NULL) AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0 " +
                        " GROUP BY media_element_id  order by mev.related_primary_id, me.sort";
                List<Dictionary<string, string>> rows = db.Execute(q);

                // The first pass records the relations of the whole chapter, so pcHasRelated is
                // complete before any primary's arrow is decided below.
                foreach (Dictionary<string, string> card in rows)
                {
                    if (card["related_primary_id"].ToString() != "")
                    {
                        if (relatedCards.ContainsKey(card["related_primary_id"]))
                            relatedCards[card["related_primary_id"]].Add(card["media_element_id"]);
                        else
                        {
                            List<string> list = new List<string> { card["media_element_id"] };
                            relatedCards.Add(card["related_primary_id"], list);
                        }
                    }
                }
                foreach (Dictionary<string, string> card in rows)
                {
                    allCards.Add(card);
                    bool isChecked = true;
                    // A saved state overrides the default of checked.
                    if (lChecked.Any(ta => ta.media_element_id == card["media_element_id"]))
                    {
                        teacher_checked tcheck = lChecked.Where(c => c.media_element_id == card["media_element_id"]).FirstOrDefault<teacher_checked>();
                        isChecked = tcheck.is_checked == 1;
                    }
                    // Every row, related ones included, gets a check state.
                    lPreparedCards[card["media_element_id"]] = isChecked;
                    // Related rows are recorded and skipped here: they appear only when their
                    // primary is expanded.
                    if (card["related_primary_id"].ToString() != "")
                    {
                        if (relatedCards.ContainsKey(card["related_primary_id"]))
                            relatedCards[card["related_primary_id"]].Add(card["media_element_id"]);
                        else
                        {
                            List<string> list = new List<string> { card["media_element_id"] };
                            relatedCards.Add(card["related_primary_id"], list);
                        }
                        continue;
                    }
                    // A placeholder for every card after the 31st; LazyLoadPresentationCard builds
                    // it when it scrolls into view.
                    if (counter > 30 )
                    {
                        ucMyBorder myBorder = new ucMyBorder();
                        myBorder.cardID = card["media_element_id"];
                        wp.Children.Add(myBorder);
                        continue;
                    }
                    counter++;
                    PresentationCard pc = new PresentationCard();
                    // If the preview URI of a row cannot be built, the error is written to the
                    // console and the loop over this chapter's rows ends, keeping the cards built
                    // so far.
                    try
                    {
                        pc.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + card["preview_image_de"]));
                        pc.cardID = card["media_element_id"];
                    }
                    catch (Exception eid)
                    {
                        Console.WriteLine(eid.Message);
                        break;
                    }
                    
                    wp.Children.Add(pc);

                    bool hasRelatedChild = pcHasRelated(pc.cardID);
                    bool downArrowVisibility = hasRelatedChild && card["related_primary_id"] == "";
                    pc.isDownArrowVisible = downArrowVisibility ? Visibility.Visible : Visibility.Collapsed;
                    // Primary cards and cards with related ones get the red line.
                    pc.isRedLineVisible = (card["is_primary"] == "1" || downArrowVisibility) ? Visibility.Visible : Visibility.Collapsed;
                    // The collection badge shows when the language's collection_items column is
                    // not empty.
                    pc.isImagesCircleVisible = card["collection_items_" + Globals.langID] != "" ? Visibility.Visible : Visibility.Collapsed;

                    pc.CardCaption = card["title_" + Globals.langID];

                    Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                    if (media_type == null) pc.cardIsImage = true;
                    else
                    {
                        if (media_type["type"] == "image") pc.cardIsImage = true;
                        if (media_type["type"] == "video") pc.cardIsVideo = true;
                        if (media_type["type"] == "pdf") pc.cardIsPdf = true;
                        if (media_type["type"] == "file") pc.cardIsFile = true;
                        if (media_type["type"] == "html") pc.cardIsHTML = true;
                    }

                    pc.isChecked = isChecked;
                    pc.ArrowDownClick += cardArrowDown_MouseLeftButtonUp;
                    pc.InfoButtonClick += PresentationCard_InfoButtonClick;
                    pc.MouseMove += PresentationCard_MouseMove;
                    pc.MouseRightButtonUp += PresentationCard_MouseRightButtonUp;
                    // The same cascading check handler as in getPresentationCard.
                    pc.CheckedChanged += (ev, d) =>
                    {
                        PresentationCard p = (PresentationCard)ev;
                        CheckBox f = p.CBox;                        
                        if (relatedCards.ContainsKey(p.cardID) && !p.isExpanded)
                        {                            
                            foreach (string cardID in relatedCards[p.cardID])
                            {
                                lPreparedCards[cardID] = f.IsChecked.Value;
                            }
                        }
                        lPreparedCards[p.cardID] = f.IsChecked.Value;
                    };
                }
                if (wp.Children.Count == 0)
                {
                    continue;
                }
                subCategoriesTitle.Content = wp;
                this.spPresentationSource.Children.Add(subCategoriesTitle);
                this.UpdateLayout();
            }
            //check for related cards
            Dictionary<string, bool> orderedCards = new Dictionary<string, bool>();
            // Rebuilds lPreparedCards so every card is followed by its related cards, sorted by
            // sort and then updated_at, skipping cards already placed. Example: allCards A, B, a1
            // with a1 related to A gives A, a1, B. Related cards are searched across all chapters
            // of the fill.
            foreach (Dictionary<string,string> oneCard in allCards) {
                if (orderedCards.ContainsKey(oneCard["media_element_id"])) continue;
                orderedCards.Add(oneCard["media_element_id"], lPreparedCards[oneCard["media_element_id"]]);
                //check for children
                var childArray = allCards.Where(card => card.ContainsKey("related_primary_id") && card["related_primary_id"] == oneCard["media_element_id"])
                    .OrderBy(card => int.Parse(card["sort"])).ThenBy(card => DateTime.Parse(card["updated_at"]))
                    .ToList<Dictionary<string, string>>();
                if (childArray.Count == 0) continue;

                foreach (Dictionary<string, string> childCard in childArray)
                {
                    if (orderedCards.ContainsKey(childCard["media_element_id"])) continue;
                    orderedCards.Add(childCard["media_element_id"], lPreparedCards[childCard["media_element_id"]]);
                }
            }
            lPreparedCards.Clear();
            lPreparedCards = orderedCards;
            fillTimer.Start();
        }
                
        /// <summary>
        /// True when the element is visible and its top-left or bottom-right corner lies inside the
        /// container, so partly scrolled-in cards count. Example: for a container 600 px high, a
        /// card at y 560 and 150 high has its top-left inside and is visible. A card taller than
        /// the container that overhangs both edges has neither corner inside and counts as not
        /// visible.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            // Bounds in the container's coordinates; the element must be a descendant of the
            // container.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            //return element IsVisible either on top or at bottom when following the scrollbar
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        private bool[] elementIsPrimary(string isPrimary, string id)
        {
            var rVal = new bool[2];
            if (isPrimary != "" && Int16.Parse(isPrimary) == 1) rVal[0] = true;
            string s = "SELECT * FROM media_element_versions WHERE related_primary_id='" + id + "'";
            List<Dictionary<string, string>> row = db.Execute(s);

            if (row.Count > 0)
            {
                rVal[0] = true;//red line visibility
                rVal[1] = true;//down arrow visibility
            }
            return rVal;
        }

        /// <summary>
        /// Runs an action after a delay on a new thread. The action runs on that thread, so every
        /// caller here wraps its UI work in Dispatcher.Invoke. The thread is a foreground thread,
        /// so a pending timeout keeps the process alive until it has run.
        /// </summary>
        private void setTimeout(Action TheAction, int Timeout)
        {
            Thread thread = new Thread(() => {
                System.Threading.Thread.Sleep(Timeout);
                TheAction();
            });
            thread.Start();
        }

        /// <summary>
        /// Saves the presentation panel as a new presentation whose id is one more than the highest
        /// existing id. The module comes from the category picked in the dialog: the MainMedia
        /// entry stores MainMedia, and a chapter stores its module_id. Each child, card or
        /// placeholder, is stored with its ArrangePanel order as sort, so the displayed order is
        /// saved. Afterwards the menus are refreshed and the new id becomes the loaded
        /// presentation.
        /// </summary>
        private void WSavePresentation_OkClick(object sender, RoutedEventArgs e)
        {
            if (wSavePresentation.nameContent == "")
            {
                MessageBox.Show("Bezeichnung erforderlich", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            string name = wSavePresentation.nameContent;
            var mresult = db.Execute("SELECT MAX(id) AS maxid FROM presentations");
            // MAX over an empty table comes back as an empty value, which is read as 0, so the
            // first presentation gets id 1.
            if (mresult[0]["maxid"] == "") mresult[0]["maxid"] = "0";
            int presentationID = int.Parse(mresult[0]["maxid"]);
            presentationID++;
            UserControls.ucComboBoxItem cbi = (UserControls.ucComboBoxItem)wSavePresentation.ComboCategories.SelectedItem;
            string chapterID = cbi.Tag.ToString();
            string moduleID = "MainMedia";
            if (chapterID != "MainMedia")
            {
                var chapterRows = db.Execute("SELECT * FROM chapters WHERE id='" + chapterID + "'");
                moduleID = chapterRows[0]["module_id"];
            }
            string s = "INSERT INTO presentations (id, teacher_id, name, module_id, is_temporary, created_at, updated_at)" +
                "VALUES (" + presentationID + ", " + Globals.teacherID + ", '" + name.Replace("'", "''") + "', '" + moduleID + "', 0, datetime('now'), datetime('now'))";
            db.Execute(s);
            for (int i = 0; i < this.PresentationContent.Children.Count; i++)
            {
                UIElement nextElement = this.PresentationContent.Children[i];
                string cardID = "";
                if (nextElement.GetType() == typeof(PresentationCard))
                    cardID = ((PresentationCard)nextElement).cardID;
                else cardID = ((ucMyBorder)nextElement).cardID;
                s = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" +
                    presentationID + ", '" + cardID + "', " + ArrangePanel.GetOrder(nextElement) + ")";
                db.Execute(s);
            }
            lPresentationName.Content = name;
            MainScreen window = (MainScreen)Window.GetWindow(this);
            window.mainWindow.fillSavedPresentations();
            InfoWindow.icon = new BitmapImage(new Uri("pack://application:,,,/images/icon_ok.png"));
            InfoWindow.Text = "Erfolgreich gespeichert! Ihr Unterricht wurde gespeichert";
            InfoWindow.Visibility = Visibility.Visible;
            Action act = () => { 
                this.Dispatcher.Invoke(() => InfoWindow.Visibility = Visibility.Hidden); 
            };
            setTimeout(act, 3000);
            fillLoadMenuItemSubitems();
            wSavePresentation.Visibility = Visibility.Hidden;
            wSavePresentation.nameContent = "";
            this.loadedPresentationID = presentationID.ToString();
            // Set by the play button on an unsaved presentation: continue to the show screen now
            // that it is saved.
            if (goToNextScreen)
            {
                Globals.loadedPresentationID = loadedPresentationID;
                openNextScreen();
            }
            goToNextScreen = false;
        }

        /// <summary>
        /// Renames the loaded presentation through the shared name dialog and refreshes the load
        /// menu.
        /// </summary>
        private void WRenamePresentation_OkClick(object sender, RoutedEventArgs e)
        {
            if (wSavePresentation.nameContent == "")
            {
                MessageBox.Show("Bezeichnung erforderlich", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            string name = wSavePresentation.nameContent;
            string s = "UPDATE presentations SET name='" + name.Replace("'", "''") + "', updated_at=datetime('now') WHERE id=" + loadedPresentationID;
            db.Execute(s);
            lPresentationName.Content = name;
            InfoWindow.icon = new BitmapImage(new Uri("pack://application:,,,/images/icon_ok.png"));
            InfoWindow.Text = "Erfolgreich gespeichert! Ihr Unterricht wurde gespeichert";
            InfoWindow.Visibility = Visibility.Visible;
            Action act = () => {
                this.Dispatcher.Invoke(() => InfoWindow.Visibility = Visibility.Hidden);
            };
            setTimeout(act, 3000);
            fillLoadMenuItemSubitems();
            wSavePresentation.Visibility = Visibility.Hidden;
            wSavePresentation.nameContent = "";
        }

        /// <summary>
        /// Presentation menu: new, rename, copy, delete and save. Both OK handlers of the shared
        /// name dialog are detached first, so each opening attaches exactly the one it needs.
        /// </summary>
        private void MenuItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            string s = "";
            wSavePresentation.OkClick -= WRenamePresentation_OkClick;
            wSavePresentation.OkClick -= WSavePresentation_OkClick;
            switch (mi.Name)
            {
                // A new presentation only empties the panel and forgets the loaded id; nothing is
                // written.
                case "miNewPresentation":
                    this.PresentationContent.Children.Clear();
                    lPresentationName.Content = "Neuer Unterricht";
                    this.loadedPresentationID = null;
                    return;
                // Renaming needs a saved presentation with content; otherwise an error notice
                // shows for 3 s.
                case "miRenamePresentation":
                    if (this.PresentationContent.Children.Count == 0 || this.loadedPresentationID == null)
                    {
                        InfoWindow.icon = new BitmapImage(new Uri("pack://application:,,,/images/icon_error.png"));
                        InfoWindow.Text = "Fehler! Sie können keinen Unterricht ohne Inhalt speichern";
                        InfoWindow.Visibility = Visibility.Visible;
                        Action act2 = () => {
                            this.Dispatcher.Invoke(() => InfoWindow.Visibility = Visibility.Hidden);
                        };
                        setTimeout(act2, 3000);
                        return;
                    }
                    s = "SELECT * FROM presentations WHERE id=" + this.loadedPresentationID;
                    List<Dictionary<string, string>> presentationRows = db.Execute(s);
                    wSavePresentation.ComboCategories.Items.Clear();
                    // The dialog gets copies of the category items with the current selection; the
                    // StackPanel content is cloned because an element can have only one visual
                    // parent.
                    foreach (ucComboBoxItem cbi in ComboCategories.Items)
                    {
                        ucComboBoxItem cbi1 = new ucComboBoxItem();
                        cbi1.Content = ComboCategories.cloneStackPanel((StackPanel)cbi.Content);
                        cbi1.Tag = cbi.Tag;
                        cbi1.IsSelected = cbi.IsSelected;
                        wSavePresentation.ComboCategories.Items.Add(cbi1);
                    }
                    wSavePresentation.nameContent = presentationRows[0]["name"];
                    wSavePresentation.OkClick -= WSavePresentation_OkClick;
                    wSavePresentation.OkClick += WRenamePresentation_OkClick;
                    wSavePresentation.Visibility = Visibility.Visible;
                    break;
                // Copy writes a new row with id max+1 and the name plus " - 1", then copies the
                // media rows with one INSERT ... SELECT; the copy then becomes the loaded
                // presentation. Without a saved presentation that has content, nothing happens.
                case "miCopyPresentation":
                    if (this.PresentationContent.Children.Count == 0 || this.loadedPresentationID == null)
                    {
                        return;
                    }
                    s = "SELECT * FROM presentations WHERE id=" + this.loadedPresentationID;
                    List<Dictionary<string, string>> sourceRows = db.Execute(s);
                    List<Dictionary<string, string>> maxIdRows = db.Execute("SELECT MAX(id) AS maxid FROM presentations");
                    int copyPresentationID = int.Parse(maxIdRows[0]["maxid"]);
                    copyPresentationID++;
                    s = "INSERT INTO presentations (id, teacher_id, name, module_id, is_temporary, created_at, updated_at)" +
                    "VALUES (" + copyPresentationID + ", " + sourceRows[0]["teacher_id"] + ", '" + sourceRows[0]["name"].Replace("'", "''") + " - 1', '" + sourceRows[0]["module_id"] + "', 0, datetime('now'), datetime('now'))";
                    db.Execute(s);
                    s = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) SELECT " +
                        copyPresentationID + ", media_element_id, sort FROM presentation_media WHERE presentation_id=" + this.loadedPresentationID;
                    db.Execute(s);
                    lPresentationName.Content = sourceRows[0]["name"] + " - 1";
                    this.loadedPresentationID = copyPresentationID.ToString();
                    fillLoadMenuItemSubitems();
                    break;
                // Delete asks for confirmation. The positive answer deletes the media rows, then
                // the presentation row, and resets the panel to a new presentation.
                case "miDeletePresentation":
                    Confirm.CBody = "";
                    Confirm.Visibility = Visibility.Visible;
                    Confirm.NegativeClick += (object sender1, RoutedEventArgs e1) =>
                    {
                        Confirm.Visibility = Visibility.Hidden;
                    };
                    Confirm.PositiveClick += (object sender1, RoutedEventArgs e1) =>
                    {
                        Confirm.Visibility = Visibility.Hidden;
                        if (this.loadedPresentationID == null)
                        {
                            return;
                        }
                        s = "DELETE FROM presentation_media WHERE presentation_id=" + this.loadedPresentationID;
                        db.Execute(s);
                        s = "DELETE FROM presentations WHERE id=" + this.loadedPresentationID;
                        db.Execute(s);
                        this.PresentationContent.Children.Clear();
                        this.loadedPresentationID = null;
                        lPresentationName.Content = "Neuer Unterricht";
                        fillLoadMenuItemSubitems();
                    };
                    break;
                // Save refuses an empty panel. An unsaved presentation opens the name dialog with
                // the save handler; a saved one has its media rows deleted and written again from
                // the panel in its current state.
                case "miSavePresentation":
                    if (this.PresentationContent.Children.Count == 0)
                    {
                        InfoWindow.icon = new BitmapImage(new Uri("pack://application:,,,/images/icon_error.png"));
                        InfoWindow.Text = "Fehler! Sie können keinen Unterricht ohne Inhalt speichern";
                        InfoWindow.Visibility = Visibility.Visible;
                        Action act1 = () => {
                            this.Dispatcher.Invoke(() => InfoWindow.Visibility = Visibility.Hidden);
                        };
                        setTimeout(act1, 3000);
                        return;
                    }
                    if (this.loadedPresentationID == null)
                    {
                        wSavePresentation.ComboCategories.Items.Clear();
                        foreach (ucComboBoxItem cbi in ComboCategories.Items)
                        {
                            ucComboBoxItem cbi1 = new ucComboBoxItem();
                            cbi1.Content = ComboCategories.cloneStackPanel((StackPanel)cbi.Content);
                            cbi1.Tag = cbi.Tag;
                            cbi1.IsSelected = cbi.IsSelected;
                            wSavePresentation.ComboCategories.Items.Add(cbi1);
                        }
                        wSavePresentation.OkClick -= WRenamePresentation_OkClick;
                        wSavePresentation.OkClick += WSavePresentation_OkClick;
                        wSavePresentation.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        s = "DELETE FROM presentation_media WHERE presentation_id=" + this.loadedPresentationID;
                        db.Execute(s);
                        for (int i = 0; i < this.PresentationContent.Children.Count; i++)
                        {
                            UIElement nextElement = this.PresentationContent.Children[i];
                            string cardID = "";
                            if (this.PresentationContent.Children[i].GetType() == typeof(PresentationCard))
                            {
                                PresentationCard pc = (PresentationCard)this.PresentationContent.Children[i];
                                // The trimmed id is also written back into the card.
                                if (pc.cardID.Contains(",")) {
                                    pc.cardID = pc.cardID.Split(',')[0];
                                }
                                cardID = pc.cardID;
                            }                                
                            else
                            {
                                ucMyBorder ub = (ucMyBorder)this.PresentationContent.Children[i];
                                cardID = ub.cardID;
                            }
                            // sort is the ArrangePanel order, that is, the displayed position.
                            s = "INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" +
                            this.loadedPresentationID + ", '" + cardID + "', " + ArrangePanel.GetOrder(nextElement) + ")";
                            db.Execute(s);
                        }
                        InfoWindow.icon = new BitmapImage(new Uri("pack://application:,,,/images/icon_ok.png"));
                        InfoWindow.Text = "Erfolgreich gespeichert! Ihr Unterricht wurde gespeichert";
                        InfoWindow.Visibility = Visibility.Visible;
                        Action act = () => {
                            this.Dispatcher.Invoke(() => InfoWindow.Visibility = Visibility.Hidden);
                        };
                        setTimeout(act, 3000);
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads a saved presentation into the right panel in its stored sort order. For each
        /// stored element the query picks the version with the highest major and, within that, the
        /// highest minor. The first 31 rows become full cards with delete and info buttons, the
        /// rest placeholders. Animations are off while adding, and a lazy pass is queued at
        /// ContextIdle so it runs once layout is done.
        /// </summary>
        private void loadPresentation(string presentationID)
        {
            loadedPresentationID = presentationID;
            svPresentationContent.ScrollToTop();
            string s = "WITH \r\nfiltered_presentation AS (\r\n    SELECT \r\n        media_element_id, sort\r\n    FROM presentation_media \r\n    WHERE presentation_id = " + this.loadedPresentationID + "\r\n),\r\nmax_versions AS (\r\n    SELECT\r\n        media_element_id,\r\n        MAX(major) AS max_major\r\n    FROM media_element_versions\r\n    GROUP BY media_element_id\r\n),\r\nmax_minor_versions AS (\r\n    SELECT\r\n        v.*\r\n    FROM media_element_versions v\r\n    INNER JOIN max_versions mv \r\n        ON v.media_element_id = mv.media_element_id \r\n        AND v.major = mv.max_major\r\n    INNER JOIN (\r\n        SELECT\r\n            media_element_id,\r\n            major,\r\n            MAX(minor) AS max_minor\r\n        FROM media_element_versions\r\n        GROUP BY media_element_id, major\r\n    ) max_minor \r\n        ON v.media_element_id = max_minor.media_element_id\r\n        AND v.major = max_minor.major\r\n        AND v.minor = max_minor.max_minor\r\n)\r\nSELECT \r\n    pm.media_element_id,\r\n    me.chapter_id,\r\n    mev.*,\r\n    mev.major || '.' || mev.minor AS version\r\nFROM filtered_presentation pm\r\nINNER JOIN media_elements me \r\n    ON me.id = pm.media_element_id\r\nINNER JOIN max_minor_versions mev \r\n    ON mev.media_element_id = pm.media_element_id\r\nORDER BY pm.sort; ";
            allContentCards = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> rows = db.Execute(s);            
            this.PresentationContent.allowAnimation = false;
            for (int i = 0; i < rows.Count; i++)
            {
                Dictionary<string, string> card = rows[i];
                // Only the first comma-separated part of an id is kept.
                if (card["media_element_id"].Contains(","))
                {
                    card["media_element_id"] = card["media_element_id"].Split(',')[0];
                }
                allContentCards.Add(card);
                if (i > 30)
                {
                    var myBorder = new ucMyBorder();                    
                    myBorder.cardID = card["media_element_id"];                    
                    PresentationContent.Children.Add(myBorder);
                }
                else
                {
                    PresentationCard pc = new PresentationCard();                                        
                    if (card["preview_image_de"].StartsWith("modules"))
                        pc.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + card["preview_image_de"]));
                    else pc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
                    bool isPrimary = card["is_primary"] == "1";
                    pc.isRedLineVisible = isPrimary ? Visibility.Visible : Visibility.Collapsed;
                    pc.isDownArrowVisible = Visibility.Collapsed;

                    pc.isCheckBoxVisible = Visibility.Collapsed;
                    pc.isDeleteButtonVisible = true;
                    pc.DeleteButtonClick += newPC_DeleteButtonClick;
                    // The collection badge shows only when the German collection field, or, if
                    // that fails to parse, the language's field, holds a non-empty serialized
                    // array.
                    if (!isCardSerialized(card["collection_items_de"], card["collection_items_" + Globals.langID])) pc.isImagesCircleVisible = Visibility.Collapsed;
                    pc.cardID = card["media_element_id"];
                    pc.CardCaption = card["title_de"];
                    pc.isInfoButtonAlwaysVisible = false;
                    pc.isInfoButtonVisible = true;
                    pc.InfoButtonClick += PresentationCard_InfoButtonClick;

                    Dictionary<string, string> media_type = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                    if (media_type == null) pc.cardIsImage = true;
                    else
                    {
                        if (media_type["type"] == "image") pc.cardIsImage = true;
                        if (media_type["type"] == "video") pc.cardIsVideo = true;
                        if (media_type["type"] == "pdf") pc.cardIsPdf = true;
                        if (media_type["type"] == "file") pc.cardIsFile = true;
                        if (media_type["type"] == "html") pc.cardIsHTML = true;
                    }
                    PresentationContent.Children.Add(pc);
                }
            }
            PresentationContent.UpdateLayout();
            PresentationContent.allowAnimation = true;
            Dispatcher.BeginInvoke((Action)(() => LazyLoadPresentationContent()), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Loading from the menu empties the panel, shows the menu header as the name, and
        /// publishes the presentation id, stored in the item's Tag, in Globals.
        /// </summary>
        private void SavedPresentation_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            PresentationContent.Children.Clear();
            MenuItem mi = (MenuItem)sender;
            lPresentationName.Content = mi.Header;
            string presentationID = mi.Tag.ToString();
            Globals.loadedPresentationID = presentationID;
            loadPresentation(presentationID);
        }

        /// <summary>
        /// Lists the teacher's saved presentations in the load menu, newest first. Each item shows
        /// the module caption as gesture text, and presentations with no matching module get the
        /// fixed caption of the MainMedia entry. Clicking an item loads it by the id in Tag.
        /// </summary>
        public void fillLoadMenuItemSubitems()
        {
            miLoadPresentation.Items.Clear();
            string q = "SELECT p.id, p.name, m.caption, p.module_id FROM presentations AS p LEFT JOIN modules AS m ON p.module_id=m.id WHERE p.teacher_id=" + Globals.teacherID + " ORDER BY p.created_at DESC";
            List<Dictionary<string, string>> presentationRows = db.Execute(q);
            for (int i = 0; i < presentationRows.Count; i++)
            {
                Dictionary<string, string> row = presentationRows[i];
                MenuItem mi = new MenuItem();
                mi.Header = row["name"];
                if (row["caption"] == "")
                {
                    row["caption"] = "Eigene Medieninhalte";
                }
                mi.InputGestureText = row["caption"];
                mi.Tag = row["id"];
                mi.PreviewMouseUp += SavedPresentation_PreviewMouseUp;
                miLoadPresentation.Items.Add(mi);
            }
        }

        /// <summary>
        /// Builds a right-panel card from a cached row: delete button, no checkbox, arrow or info
        /// button, and a collection badge when the German collection field deserializes to a
        /// non-empty array. Every overload also leaves the card in newPC.
        /// </summary>
        private PresentationCard getPresentationCardForContent(Dictionary<string, string> card)
        {
            newPC = new PresentationCard();
            if (card["preview_image_de"].StartsWith("modules"))
                newPC.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + card["preview_image_de"]));
            else newPC.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
            newPC.isRedLineVisible = Visibility.Collapsed;
            newPC.isCheckBoxVisible = Visibility.Hidden;
            newPC.isDownArrowVisible = Visibility.Hidden;
            newPC.isInfoButtonAlwaysVisible = false;
            newPC.isInfoButtonVisible = false;
            newPC.isDeleteButtonVisible = true;            
            newPC.isImagesCircleVisible = isCardSerialized(card["collection_items_de"])  ? Visibility.Visible : Visibility.Collapsed;
            newPC.DeleteButtonClick += newPC_DeleteButtonClick;
            newPC.cardID = card["media_element_id"];
            return newPC;
        }
        /// <summary>
        /// The same card from a pCard, whose full image path and badge visibility are used as they
        /// are.
        /// </summary>
        private PresentationCard getPresentationCardForContent(pCard card)
        {
            newPC = new PresentationCard();
            newPC.CardImage = new BitmapImage(new Uri(card.fullImagePath));
            newPC.isRedLineVisible = Visibility.Collapsed;
            newPC.isCheckBoxVisible = Visibility.Hidden;
            newPC.isDownArrowVisible = Visibility.Hidden;
            newPC.isInfoButtonAlwaysVisible = false;
            newPC.isInfoButtonVisible = false;
            newPC.isDeleteButtonVisible = true;
            newPC.isImagesCircleVisible = card.isImagesCircleVisible;
            newPC.DeleteButtonClick += newPC_DeleteButtonClick;
            newPC.cardID = card.cardID;
            return newPC;
        }
        /// <summary>
        /// The same card from an XML node's previewimage (relative to the application folder),
        /// isserialized ("1" keeps the badge) and id attributes.
        /// </summary>
        private PresentationCard getPresentationCardForContent(XmlNode xn)
        {
            newPC = new PresentationCard();
            newPC.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + xn.Attributes["previewimage"].Value));
            newPC.isRedLineVisible = Visibility.Collapsed;
            newPC.isCheckBoxVisible = Visibility.Hidden;
            newPC.isDownArrowVisible = Visibility.Hidden;
            newPC.isInfoButtonAlwaysVisible = false;
            newPC.isInfoButtonVisible = false;
            newPC.isDeleteButtonVisible = true;
            if (xn.Attributes["isserialized"].Value != "1")
                newPC.isImagesCircleVisible = Visibility.Collapsed;
            newPC.DeleteButtonClick += newPC_DeleteButtonClick;
            newPC.cardID = xn.Attributes["id"].Value;
            return newPC;
        }
        /// <summary>
        /// The same card read from the database by id, for placeholders whose row is no longer
        /// cached; the badge is always hidden here.
        /// </summary>
        private PresentationCard getPresentationCardForContent(string id)
        {            
            // The newest published version: the highest major, then its highest minor.
            string q = "SELECT me.*, mev.preview_image_de, mt.type AS media_type FROM media_elements as me JOIN media_element_versions as mev ON me.id = mev.media_element_id" +
                        " LEFT JOIN media_types as mt ON me.media_type_id=mt.id  WHERE me.id='" + id + "' AND mev.is_published=1 ORDER BY mev.major DESC, mev.minor DESC LIMIT 1";
            List<Dictionary<string, string>> rows = db.Execute(q);
            Dictionary<string, string> card = rows[0];
            newPC = new PresentationCard();
            if (card["preview_image_de"].StartsWith("modules"))
                newPC.CardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + card["preview_image_de"]));
            else newPC.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
            newPC.isRedLineVisible = Visibility.Collapsed;
            newPC.isCheckBoxVisible = Visibility.Hidden;
            newPC.isDownArrowVisible = Visibility.Hidden;
            newPC.isInfoButtonAlwaysVisible = false;
            newPC.isInfoButtonVisible = false;
            newPC.isDeleteButtonVisible = true;
            newPC.isImagesCircleVisible = Visibility.Collapsed;
            newPC.DeleteButtonClick += newPC_DeleteButtonClick;
            newPC.cardID = card["id"];
            return newPC;
        }

        /// <summary>
        /// Virtualises the right panel in the opposite order to LazyLoadPresentationCard:
        /// off-screen cards become placeholders first, then visible placeholders become cards.
        /// Every swap keeps both the child index and the ArrangePanel order, since the panel lays
        /// out by order. Animation is off during the swaps so the replacements do not animate.
        /// </summary>
        private void LazyLoadPresentationContent()
        {
            this.PresentationContent.allowAnimation = false;
            this.PresentationContent.UpdateLayout();
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(this.PresentationContent))
            {
                if (IsUserVisible(pc, svPresentationContent))
                {
                    continue;
                } else
                {
                    var myBorder = new ucMyBorder();
                    myBorder.cardID = pc.cardID;
                    int order = ArrangePanel.GetOrder(pc);
                    int index = this.PresentationContent.Children.IndexOf(pc);
                    this.PresentationContent.Children.Remove(pc);
                    this.PresentationContent.Children.Insert(index, myBorder);
                    ArrangePanel.SetOrder(myBorder, order);
                }
            }
            
            foreach (ucMyBorder border in FindVisualChildren<ucMyBorder>(PresentationContent))
            {
                if (!IsUserVisible(border, svPresentationContent))
                {
                    continue;
                }
                // Only the first comma-separated part of the id is looked up.
                if (border.cardID.Contains(","))
                {
                    border.cardID = border.cardID.Split(',')[0];
                }
                // Lookup order: the rows of the left list first, then the rows of the loaded
                // presentation.
                Dictionary<string, string> card = allCards.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == border.cardID);
                if(card == null)
                    card = allContentCards?.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == border.cardID);
                // A card from a list that has been replaced since (another sub-category, a search)
                // is read from the database.
                var pc = card == null ? getPresentationCardForContent(border.cardID) : getPresentationCardForContent(card);
                int order = ArrangePanel.GetOrder(border);
                int index = PresentationContent.Children.IndexOf(border);
                PresentationContent.Children.RemoveAt(index);
                PresentationContent.Children.Insert(index, pc);
                ArrangePanel.SetOrder(pc, order);
            }
            PresentationContent.UpdateLayout();
            PresentationContent.allowAnimation = true;
        }

        /// <summary>
        /// Copies every checked card of the left list to the end of the presentation panel, in
        /// lPreparedCards order. The counter advances for unchecked cards too, so only checked
        /// cards among the first 30 entries become full cards and later ones become placeholders. A
        /// lazy pass at ContextIdle then corrects what is on screen.
        /// </summary>
        private void MiCopySelected_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int counter = 1;
            this.svPresentationContent.ScrollToTop();

            foreach (string cardID in this.lPreparedCards.Keys)
            {
                var card = allCards.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == cardID);
                if (lPreparedCards[cardID])
                {
                    if (counter > 30)
                    {                        
                        var myBorder = new ucMyBorder();                        
                        myBorder.cardID = card["media_element_id"];                        
                        PresentationContent.Children.Add(myBorder);
                    }
                    else {
                        this.newPC = getPresentationCardForContent(card);
                        PresentationContent.Children.Add(this.newPC);
                    }
                }
                counter++;
            }
            Dispatcher.BeginInvoke((Action)(() => LazyLoadPresentationContent()), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

        }

        /// <summary>
        /// Stores the check state of every full card in the left list whose Visibility is Visible
        /// as teacher_checked rows: new rows for cards not stored yet and updates for known ones,
        /// written with one SaveChanges. Placeholders are not PresentationCards, so their states
        /// are not stored.
        /// </summary>
        private void MiSaveChecked_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int teacherID = Convert.ToInt16(Globals.teacherID);
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(this.PresentationSource))
            {
                if (pc.Visibility == Visibility.Visible)
                {
                    if (!Globals.dbcontext.teacher_checked.Any(f => f.media_element_id == pc.cardID && f.teacher_id == teacherID))
                    {
                        teacher_checked tc = new teacher_checked();
                        tc.media_element_id = pc.cardID;
                        tc.teacher_id = Convert.ToInt16(Globals.teacherID);
                        tc.is_checked = pc.isChecked ? 1 : 0;
                        Globals.dbcontext.teacher_checked.Add(tc);
                    }
                    else
                    {
                        teacher_checked existing = Globals.dbcontext.teacher_checked.SingleOrDefault(tc => tc.media_element_id == pc.cardID && tc.teacher_id == teacherID);
                        existing.is_checked = pc.isChecked ? 1 : 0;
                    }
                }
            }
            Globals.dbcontext.SaveChanges();
        }

        /// <summary>
        /// Records the press position and the vector from it to the position of the item under the
        /// pointer; any exception is written to the console.
        /// </summary>
        private void PresentationSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPosition = e.GetPosition(spPresentationSource);
            try
            {
                _draggingCard = GetMyChildOfUiElement((StackPanel)e.OriginalSource);
                Rect pos = GetPosition(_draggingCard);
                Console.WriteLine(pos.ToString());
                _delta = pos.TopLeft - _startPosition;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Reads PositionProperty from the object as a Rect.
        /// </summary>
        private Rect GetPosition(DependencyObject obj)
        {
            return (Rect)obj.GetValue(PositionProperty);
        }
        /// <summary>
        /// Walks up the visual tree from the pressed element through StackPanel parents until it
        /// reaches spPresentationSource, and returns the element just below it as a
        /// PresentationCard.
        /// </summary>
        private PresentationCard GetMyChildOfUiElement(UIElement element)
        {
            UIElement parent = element;
            StackPanel container = (StackPanel)VisualTreeHelper.GetParent(parent);
            while (container != null && container != spPresentationSource)
            {
                parent = container;
                container = (StackPanel)VisualTreeHelper.GetParent(parent);
            }
            return (PresentationCard)parent;
        }
        /// <summary>
        /// Touch tracking for the logic that swallows the button up after a touch scroll.
        /// </summary>
        private void PresentationSource_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            _isTouchDown = true;
        }

        private void PresentationSource_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            _isTouchDown = false;
        }
        /// <summary>
        /// A left button up that ends a touch scroll is marked handled, so it does not act as a
        /// click.
        /// </summary>
        private void CpWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isScrolled)
            {
                _isScrolled = false;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Called when the page becomes active: registers the scroll handler again, exactly once.
        /// </summary>
        public void OnActivate()
        {
            this.PresentationSource.ScrollChanged -= PresentationViewSV_ScrollChanged;
            this.PresentationSource.ScrollChanged += PresentationViewSV_ScrollChanged;
        }

        /// <summary>
        /// Called when the page is left: stops the left-list timer, unregisters the scroll handler
        /// and resets the presentation panel to a new, unsaved one.
        /// </summary>
        public void OnDeactivate()
        {
            fillTimer.Stop();
            this.PresentationSource.ScrollChanged -= PresentationViewSV_ScrollChanged;
            PresentationContent.Children.Clear();            
            this.lPresentationName.Content = "Neuer Unterricht";
            this.loadedPresentationID = null;
        }
    }
}
