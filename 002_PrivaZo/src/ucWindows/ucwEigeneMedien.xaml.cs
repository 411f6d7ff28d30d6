/*
 * Drives a WPF page where a teacher browses, uploads, renames, moves and deletes personal media
 * (images, PDFs, MP4 videos), kept in a local SQL database plus files under the cache folder. The
 * current location lives in folderSelected, which is "folderN" for the three root folders or a
 * bare teacher_folders id for a subfolder, and breadCrumbStack mirrors the path to it. Each
 * navigation handler updates both, then calls drawBreadCrumbsAndHeader and fillSourceList.
 * fillSourceList rebuilds folder tiles through the Entity Framework context and media cards
 * through raw SQL, building real cards for the first rows and placeholders for the rest, which the
 * scroll handler swaps as they come into view. Uploads run on a worker task, copy files to GUID
 * names, make thumbnails on the UI thread and insert element and version rows, while the Confirm
 * and new-folder dialogs serve two actions each by swapping handlers on their events.
 */
using FontAwesome.WPF;
using Microsoft.Win32;
using NReco.VideoConverter;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaction logic for ucwEigeneMedien.xaml
    /// </summary>
    public partial class ucwEigeneMedien : UserControl, IActivatablePage
    {
        Alert exitAlert = null;

        /// <summary>
        /// Taken from Globals.db once, when the control is built. Raw SQL goes through it, while
        /// folders and moves go through Globals.dbcontext.
        /// </summary>
        MyDatabase db = Globals.db;
        /// <summary>
        /// Path from a root folder to the current one: Peek gives the current folder and Pop goes
        /// up. Navigating to a root clears it and pushes that single root, and a subfolder click
        /// pushes onto it.
        /// </summary>
        MyStack<BreadCrumbItem> breadCrumbStack = new MyStack<BreadCrumbItem>(1);

        /// <summary>
        /// Holds the current location in one of two forms: "folder1" to "folder3" for roots, or a
        /// bare teacher_folders id such as "17" for a subfolder. Contains("folder") tells the two
        /// apart, Replace("folder", "") yields the numeric parent id, and media rows store the
        /// location as chapter_id with the prefix, e.g. "folder17".
        /// </summary>
        string folderSelected;
        /// <summary>
        /// Root keys 1 to 3, filled by the constructor. They become the top nodes of the move
        /// dialog's tree, whose Tag is the key.
        /// </summary>
        Dictionary<int, string> mainFolders = new Dictionary<int, string>();

        /// <summary>
        /// Set by CardMouseClick for the open detail view. removeFocusFromtextBox writes a renamed
        /// title back to the rows with selectedCardId and to selectedPC's caption.
        /// </summary>
        string selectedFileName;
        string selectedCardId;
        PresentationCard selectedPC;
        /// <summary>
        /// Changes the location without redrawing or reloading, so a later navigation call has to
        /// do both.
        /// </summary>
        public string setSelectedFolder
        {
            set { folderSelected = value; }
        }
        /// <summary>
        /// The media_types rows that have a type. They are reloaded on each fillSourceList and map
        /// a card's media_type_id to image, pdf or video.
        /// </summary>
        List<Dictionary<string, string>> lMediaTypes;

        /// <summary>
        /// Every row of the current folder, whether it became a card or a placeholder, in list
        /// order. The scroll handler looks placeholders up here by media_element_id to build their
        /// cards.
        /// </summary>
        List<Dictionary<string, string>> allCards;
        /// <summary>
        /// Lazy depth-first walk of the visual tree. Each child is yielded if it is a T, and then
        /// its own subtree is walked, so descendants of a match are yielded too. A null root yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
        where T : DependencyObject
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

                    // The walk descends into every child, whether it matched or not, so nested
                    // cards inside any panel are found.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #region Initial-Handlers
        /// <summary>
        /// Registers the three roots for the move tree and hooks the new-folder dialog's OK to
        /// folder creation. The rename path swaps this handler out and puts it back afterwards.
        /// </summary>
        public ucwEigeneMedien()
        {
            InitializeComponent();
            // Keys 1 to 3 match the "folder1" to "folder3" ids used for folderSelected and
            // chapter_id.
            mainFolders.Add(1, "Eigene Medieninhalt");
            mainFolders.Add(2, "Weißwand");
            mainFolders.Add(3, "Magnettafel");
            ucNewFolder.OkClick += UcNewFolder_OkClickNewFolder;
        }
        /// <summary>
        /// Runs once, because the handler removes itself first. Reloading the control into the tree
        /// therefore does not add second subscriptions to the sidebar buttons, the Confirm dialog
        /// or the move dialog.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            Loaded -= UserControl_Loaded;
            folderSelected = "folder1";
            drawBreadCrumbsAndHeader();
            // Manual lets CardMouseClick start the video with Play and the details close handler
            // stop it.
            viewFullVideo.LoadedBehavior = MediaState.Manual;
            // Greys the up arrow at 12% alpha (0.12 * 255 = 30.6, cast to byte 30), the same
            // disabled look drawBreadCrumbsAndHeader gives it at a root.
            embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
            gProgress.Visibility = Visibility.Visible;
            fillSourceList();
            // Each sidebar button switches folder, and its Tag becomes folderSelected.
            foreach (Button b in FindVisualChildren<Button>(emSideBar))
            {
                b.PreviewMouseUp += sideBarChangeFolder;
            }
            // Cancel in the Confirm dialog only hides it, whichever delete handler is currently
            // attached to its positive button.
            Confirm.NegativeClick += (object sender1, RoutedEventArgs e1) =>
            {
                Confirm.Visibility = Visibility.Collapsed;
            };
            ucFolderList.MoveClick += UcFolderList_MoveClick;
        }

        /// <summary>
        /// Moves every checked card into the folder selected in the move tree. The node's Tag is a
        /// root key or a teacher_folders id, so chapter_id becomes, e.g., "folder2" or "folder17".
        /// Only realised PresentationCards are walked, so placeholders never take part. The list is
        /// reloaded from the database afterwards, so moved cards leave the current view.
        /// </summary>
        private void UcFolderList_MoveClick(object sender, RoutedEventArgs e)
        {
            TreeView tv = ucFolderList.FolderList;
            // MiMoveElement_PreviewMouseLeftButtonUp preselects the first root when it builds the
            // tree, so a selection exists if the user picks nothing.
            TreeViewItem tvi = (TreeViewItem)tv.SelectedItem;
            gProgress.Visibility = Visibility.Visible;
            List<PresentationCard> selectedCards = new List<PresentationCard>();
            List<string> ids = new List<string>();
            foreach (PresentationCard child in FindVisualChildren<PresentationCard>(ElementListSource))
            {
                if (child.isChecked)
                {
                    selectedCards.Add(child);
                    ids.Add(child.cardID);
                }
            }

            // The query stays deferred until the foreach. Contains on the id list is translated by
            // Entity Framework into an IN filter.
            IQueryable<media_elements> selMedia = Globals.dbcontext.media_elements.Where(me => ids.Contains(me.id));
            foreach (media_elements me in selMedia)
            {
                me.chapter_id = "folder" + tvi.Tag.ToString();
            }
            // One SaveChanges writes all changed chapter_ids together.
            Globals.dbcontext.SaveChanges();
            
            fillSourceList();
            ucFolderList.Visibility = Visibility.Collapsed;
            embActionMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates a subfolder of the current location named by the dialog text. parent_id is the
        /// numeric part of folderSelected, so "folder1" gives 1 and "17" gives 17, and
        /// Convert.ToInt16 throws OverflowException above 32767. After SaveChanges, Entity
        /// Framework has filled tf.id, which the new tile needs for navigation and drops. The tile
        /// is appended without reloading the list.
        /// </summary>
        public void UcNewFolder_OkClickNewFolder(object sender, RoutedEventArgs e)
        {
            ucEMFolder newFolderControl = new ucEMFolder(this);
            string fName = newFolderControl.FolderName = ucNewFolder.windowValue;

            int tId = Convert.ToInt16(Globals.teacherID);

            teacher_folders tf = new teacher_folders()
            {
                parent_id = Convert.ToInt16(folderSelected.Replace("folder", "")),
                teacher_id = tId,
                folder_name = fName
            };

            Globals.dbcontext.teacher_folders.Add(tf);
            Globals.dbcontext.SaveChanges();

            newFolderControl.FolderID = tf.id;
            // Gets the same click and drop handlers that fillSourceList gives loaded tiles, so it
            // works before any reload.
            newFolderControl.FolderClick += UcEMFolder_FolderClick;
            newFolderControl.onFolderDrop += UcEMFolder_onFolderDrop;
            FolderListSource.Children.Add(newFolderControl);
            
            // Cleared so the dialog opens empty next time.
            ucNewFolder.windowValue = "";
            ucNewFolder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rename path. Saves the new name on the folder with the dialog's EditID if that folder
        /// still exists. It then resets EditID and puts the OK event back on folder creation before
        /// reloading, so the next OK creates a folder unless the handler is swapped again.
        /// </summary>
        public void UcNewFolder_OkClickUpdateFolder(object sender, RoutedEventArgs e)
        {
            string updatedName = ucNewFolder.windowValue;
            int editId = ucNewFolder.EditID;
            teacher_folders tf = Globals.dbcontext.teacher_folders.FirstOrDefault(f => f.id == editId);
            if (tf != null)
            {
                tf.folder_name = updatedName;
                Globals.dbcontext.SaveChanges();
            }

            ucNewFolder.EditID = 0;
            ucNewFolder.OkClick -= UcNewFolder_OkClickUpdateFolder;
            ucNewFolder.OkClick += UcNewFolder_OkClickNewFolder;

            fillSourceList();

            ucNewFolder.windowValue = "";
            ucNewFolder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Roots get no delete button. A subfolder shows it but enables it only when the folder
        /// holds no cards and no subfolders, which is read from the two panels fillSourceList has
        /// just filled, so that call must come first. The disabled icon and label use the 12% grey,
        /// and the enabled ones use near-black at alpha 238.
        /// </summary>
        private void checkDeleteFolderButton()
        {
            if (folderSelected.Contains("folder"))
            {
                embDeleteFolder.Visibility = Visibility.Collapsed;
            }
            else
            {
                embDeleteFolder.Visibility = Visibility.Visible;
                if (ElementListSource.Children.Count > 0 || FolderListSource.Children.Count > 0)
                {
                    embDeleteFolder.IsEnabled = false;
                    embIconDeleteFolder.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
                    embLabelDeleteFolder.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
                }
                else
                {
                    embDeleteFolder.IsEnabled = true;
                    embIconDeleteFolder.Foreground = new SolidColorBrush(Color.FromArgb(238, 0, 0, 0));
                    embLabelDeleteFolder.Foreground = new SolidColorBrush(Color.FromArgb(238, 0, 0, 0));
                }
            }
        }
        #endregion
        #region Folder-Presentation
        /// <summary>
        /// At a root, the up button is disabled and the stack is reset to that single root, so any
        /// deeper path is dropped. At a subfolder, the stack is kept as the caller pushed or popped
        /// it, and the button is re-enabled. The crumb row is then rebuilt as one clickable
        /// TextBlock per stack item, tagged with that item's id.
        /// </summary>
        private void drawBreadCrumbsAndHeader()
        {
            embFolderUp.IsEnabled = true;
            embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb(238, 0, 0, 0));
            switch (folderSelected)
            {
                case "folder1":
                    embFolderUp.IsEnabled = false;
                    embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
                    breadCrumbStack.Clear();
                    breadCrumbStack.Push(new BreadCrumbItem { id = "folder1", foldername = "Eigene Medieninhalte" });
                    break;
                case "folder2":
                    embFolderUp.IsEnabled = false;
                    embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
                    breadCrumbStack.Clear();
                    breadCrumbStack.Push(new BreadCrumbItem { id = "folder2", foldername = "Weißwand" });
                    break;
                case "folder3":
                    embFolderUp.IsEnabled = false;
                    embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
                    breadCrumbStack.Clear();
                    breadCrumbStack.Push(new BreadCrumbItem { id = "folder3", foldername = "Magnettafel" });
                    break;


            }

            // The header shows the top of the stack, so callers must push or pop before calling.
            emFolderName.Text = breadCrumbStack.Peek().foldername;
            spBreadcrumbs.Children.Clear();
            int itemsCount = breadCrumbStack.getItems().Count();
            int count = 1;
            // A " >" separator follows each crumb except the last one getItems yields. With a
            // single item, no separator is used at all.
            string seperator = itemsCount>1?" >":"";
            foreach (BreadCrumbItem bc in breadCrumbStack.getItems())
            {
                if (itemsCount == count)
                    seperator = "";
                count++;
                TextBlock tb = new TextBlock();
                tb.Text = bc.foldername + seperator;
                // Long crumbs are cut to 26 characters plus "...>". For example, a 40-character
                // name with its " >" becomes 30 characters. A cut crumb therefore always ends in
                // ">", even the last one.
                if(tb.Text.Length>=30)
                    tb.Text=tb.Text.Substring(0, 26)+"...>";
                tb.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
                tb.Cursor = Cursors.Hand;
                tb.Tag = bc.id;
                tb.FontSize = 13;
                tb.Margin = new Thickness(5);
                tb.FontWeight = FontWeights.Bold;
                tb.Foreground = new SolidColorBrush(Color.FromRgb(65, 131, 196));
                tb.PreviewMouseLeftButtonUp += Breadcrumb_PreviewMouseLeftButtonUp;
                spBreadcrumbs.Children.Add(tb);
            }
        }

        /// <summary>
        /// Pops crumbs until the clicked one is on top. The clicked id comes from a crumb built
        /// from this same stack, so the loop stops at it. If it is a root crumb,
        /// drawBreadCrumbsAndHeader resets the stack to it again.
        /// </summary>
        private void Breadcrumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            folderSelected = tb.Tag.ToString();
            while (true)
            {
                if (breadCrumbStack.Peek().id == folderSelected)
                {
                    break;
                }
                breadCrumbStack.Pop();
            }
            drawBreadCrumbsAndHeader();
            gProgress.Visibility = Visibility.Visible;
            fillSourceList();
        }

        /// <summary>
        /// Rebuilds the view for folderSelected. Folder tiles come from teacher_folders ordered by
        /// id, then cards from the newest published version of each element in the folder. Rows 0
        /// to 100 become full PresentationCards and later rows become ucMyBorder placeholders
        /// holding only the id, so 250 rows give 101 cards and 149 placeholders. A card row whose
        /// preview file is missing has its element deleted from the database and gets no card.
        /// </summary>
        private void fillSourceList()
        {
            ElementListSource.Children.Clear();
            FolderListSource.Children.Clear();
            CardFolderContainer.ScrollToTop();
            // Removing before adding keeps exactly one scroll subscription, however often the list
            // is reloaded.
            CardFolderContainer.ScrollChanged -= CardFolderContainer_ScrollChanged;
            CardFolderContainer.ScrollChanged += CardFolderContainer_ScrollChanged;
            allCards = new List<Dictionary<string, string>>();
            lMediaTypes = db.Execute("SELECT * FROM media_types WHERE type is not null");
            // Globals.teacherID is text, and Convert.ToInt16 limits it to 32767.
            int teacherID = Convert.ToInt16(Globals.teacherID);
            int parentID = Convert.ToInt16(folderSelected.Replace("folder", ""));
            var folderList = Globals.dbcontext.teacher_folders.Where(f => f.teacher_id == teacherID && f.parent_id == parentID).OrderBy(f => f.id);
            foreach (teacher_folders folder in folderList)
            {
                ucEMFolder newFolder = new ucEMFolder(this);
                newFolder.FolderName = folder.folder_name;
                newFolder.FolderID = folder.id;
                newFolder.FolderClick += UcEMFolder_FolderClick;
                newFolder.onFolderDrop += UcEMFolder_onFolderDrop;
                FolderListSource.Children.Add(newFolder);
            }

            // Roots already carry the prefix, and subfolder ids get it, so "17" becomes
            // "folder17".
            string folderId = folderSelected.Contains("folder") ? folderSelected : "folder" + folderSelected;

            // Version ranks major, then minor, as numbers (1.10 below 2.0). GROUP BY
            // media_element_id returns one row per element, its newest, ordered by the element's
            // sort value.
            string query = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id " +
                               "FROM media_element_versions AS mev " +
                               "INNER JOIN media_elements AS me " +
                               "ON me.id=mev.media_element_id " +
                               "WHERE " +
                               " me.chapter_id = '" + folderId + "' AND is_published=1 AND me.teacher_id=" + Globals.teacherID + " " +
                               "GROUP BY media_element_id " +
                               " order by me.sort";

            var cardRows = db.Execute(query);

            // On an empty result the method returns early, but it still refreshes the delete
            // button and hides the overlay.
            if (cardRows.Count == 0)
            {
                checkDeleteFolderButton();
                gProgress.Visibility = Visibility.Collapsed;
                return;
            }
            int maxRecords = 100;

            for (int i = 0; i < cardRows.Count; i++)
            {
                Dictionary<string, string> card = cardRows[i];
                // Paths stored relative to the cache folder ("teachers\...") are resolved against
                // cachePath, as in the cleanup after a delete.
                foreach (string pathKey in new[] { "preview_image_de", "file_path_de" })
                    if (card[pathKey].StartsWith("teachers"))
                        card[pathKey] = Path.Combine(Globals.cachePath, card[pathKey]);
                // Rows are added here, before the placeholder and card split and before the file
                // check, so allCards also keeps rows whose card is dropped below.
                allCards.Add(card);
                // The test i > 100 leaves indices 0 to 100 as real cards. Placeholders get no
                // isExpanded value, so they start with the control's default.
                if (i > maxRecords)
                {
                    ucMyBorder uBorder = new ucMyBorder();
                    uBorder.cardID = card["media_element_id"];
                    ElementListSource.Children.Add(uBorder);
                }
                else
                {
                    PresentationCard lpc = new PresentationCard();
                    lpc.cardID = card["media_element_id"];
                    // The element is deleted instead of shown. This card was never added to the
                    // panel, so the Remove at the end of deleteCardFromDB finds nothing to take
                    // out.
                    if (!File.Exists(card["preview_image_de"]))
                    {
                        deleteCardFromDB(lpc);
                    }
                    else
                    {
                        lpc.isChecked = false;
                        lpc.isDownArrowVisible = System.Windows.Visibility.Collapsed;
                        lpc.isRedLineVisible = System.Windows.Visibility.Collapsed;
                        lpc.isInfoButtonVisible = false;
                        lpc.CardCaption = card["title_de"];
                        lpc.isImagesCircleVisible = System.Windows.Visibility.Collapsed;
                        lpc.isDeleteButtonVisible = false;
                        // Paths starting with "teachers" were made absolute above, as a Uri needs
                        // here.
                        lpc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
                        lpc.fullImageURL = card["file_path_de"];
                        // An unknown media_type_id falls back to image, and the result is also
                        // written into the row as mediaType.
                        Dictionary<string, string> media_data = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
                        if (media_data == null)
                            card["mediaType"] = "image";
                        else
                            card["mediaType"] = media_data["type"];

                        // Any other type string leaves all three flags false, and CardMouseClick
                        // then shows no viewer.
                        switch (card["mediaType"])
                        {
                            case "image":
                                lpc.cardIsImage = true;
                                break;
                            case "pdf":
                                lpc.cardIsPdf = true;
                                break;
                            case "video":
                                lpc.cardIsVideo = true;
                                break;
                        }
                        lpc.Cursor = Cursors.Hand;
                        lpc.MouseUp += CardMouseClick;
                        lpc.CheckedChanged += CardCheckedChanged;
                        ElementListSource.Children.Add(lpc);
                    }
                }
            }
            checkDeleteFolderButton();
            gProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Counts an element as visible if its top-left or bottom-right corner, transformed into
        /// the container's coordinates, lies inside the container. With a 600-high viewport, a card
        /// spanning y = -50 to 150 counts because its bottom corner is inside. One spanning -100 to
        /// 700 does not, because both corners are outside. TransformToAncestor throws if the
        /// container is not an ancestor.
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
        /// Builds the same card as fillSourceList, without the File.Exists check. The row already
        /// holds absolute paths, because allCards stores the very dictionaries fillSourceList
        /// edited.
        /// </summary>
        private PresentationCard getPresentationCard(Dictionary<string, string> card)
        {

            PresentationCard lpc = new PresentationCard();
            lpc.cardID = card["media_element_id"];
            lpc.isChecked = false;
            lpc.isDownArrowVisible = System.Windows.Visibility.Collapsed;
            lpc.isRedLineVisible = System.Windows.Visibility.Collapsed;
            lpc.isInfoButtonVisible = false;
            lpc.CardCaption = card["title_de"];
            lpc.isImagesCircleVisible = System.Windows.Visibility.Collapsed;
            lpc.isDeleteButtonVisible = false;
            lpc.CardImage = new BitmapImage(new Uri(card["preview_image_de"]));
            lpc.fullImageURL = card["file_path_de"];
            Dictionary<string, string> media_data = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);
            if (media_data == null)
                card["mediaType"] = "image";
            else
                card["mediaType"] = media_data["type"];

            switch (card["mediaType"])
            {
                case "image":
                    lpc.cardIsImage = true;
                    break;
                case "pdf":
                    lpc.cardIsPdf = true;
                    break;
                case "video":
                    lpc.cardIsVideo = true;
                    break;
            }
            lpc.Cursor = Cursors.Hand;
            lpc.MouseUp += CardMouseClick;
            lpc.CheckedChanged += CardCheckedChanged;
            return lpc;
        }

        /// <summary>
        /// Keeps real cards only near the viewport. Visible placeholders become cards first, then
        /// cards no longer visible become placeholders, each swapped at the same index in its
        /// WrapPanel so list order holds. UpdateLayout before each pass gives IsUserVisible fresh
        /// positions. Only cardID and isExpanded carry over in a swap, so a checked card scrolled
        /// out and back returns unchecked.
        /// </summary>
        private void CardFolderContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A zero offset that did not change means the list sits at the top, where
            // fillSourceList has already built the first cards, so no swapping is done. Scrolling
            // back to the top does swap, so the cards made placeholders on the way down return.
            if (e.ViewportHeight == 0 || (e.VerticalOffset == 0 && e.VerticalChange == 0))
                return;

            ElementListSource.UpdateLayout();
            foreach (ucMyBorder ucb in FindVisualChildren<ucMyBorder>(ElementListSource))
            {
                if (!IsUserVisible(ucb, CardFolderContainer))
                    continue;
                if (ucb.cardID == null)
                    continue;
                // Matches on media_element_id, the id fillSourceList gave each placeholder.
                Dictionary<string, string> card = allCards.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == ucb.cardID);
                PresentationCard lpc = getPresentationCard(card);
                lpc.isExpanded = ucb.isExpanded;
                WrapPanel parentWP = ucb.Parent as WrapPanel;

                var ndx = parentWP.Children.IndexOf(ucb);
                parentWP.Children.Remove(ucb);
                parentWP.Children.Insert(ndx, lpc);
            }

            // Layout is refreshed again so the cards just inserted have positions before their
            // visibility is tested.
            ElementListSource.UpdateLayout();
            foreach (PresentationCard child in FindVisualChildren<PresentationCard>(ElementListSource))
            {

                if (IsUserVisible(child, CardFolderContainer) == true)
                    continue;

                WrapPanel parentWP = child.Parent as WrapPanel;
                ucMyBorder ucb = new ucMyBorder();
                ucb.cardID = child.cardID;
                ucb.isExpanded = child.isExpanded;
                var ndx = parentWP.Children.IndexOf(child);
                parentWP.Children.Remove(child);
                parentWP.Children.Insert(ndx, ucb);
            }


            ElementListSource.UpdateLayout();

        }

        /// <summary>
        /// A card dropped on a folder tile moves to that folder. The element row is found by the id
        /// of the card taken at mouse-down, its chapter_id is set to "folder" plus the tile's id,
        /// and the list reloads so the card leaves the view. First throws if the row no longer
        /// exists.
        /// </summary>
        private void UcEMFolder_onFolderDrop(object sender, RoutedEventArgs e)
        {
            ucEMFolder dropFolder = (ucEMFolder)sender;
            gProgress.Visibility = Visibility.Visible;
            media_elements selMedia = Globals.dbcontext.media_elements.Where(me => me.id == _realDragSource.cardID).First();
            selMedia.chapter_id = "folder" + dropFolder.FolderID.ToString();
            Globals.dbcontext.SaveChanges();
            fillSourceList();
        }

        /// <summary>
        /// Adds one TreeViewItem per child folder of parentID for this teacher, tagged with the
        /// folder id. It recurses only into folders that have children, which it checks with a
        /// separate count query per folder.
        /// </summary>
        private void fillFolderListRecurs(int parentID, TreeViewItem tviParent)
        {
            int tId = Convert.ToInt16(Globals.teacherID);
            var folderList = Globals.dbcontext.teacher_folders.Where(f => f.parent_id == parentID && f.teacher_id==tId);
            foreach (teacher_folders tf in folderList)
            {
                TreeViewItem folderTVI = new TreeViewItem();
                folderTVI.Header = tf.folder_name;
                folderTVI.Tag = tf.id;
                tviParent.Items.Add(folderTVI);
                if (Globals.dbcontext.teacher_folders.Where(f => f.parent_id == tf.id && f.teacher_id == tId).Count() > 0)
                    fillFolderListRecurs(tf.id, folderTVI);
            }
        }
        /// <summary>
        /// Enters a subfolder. folderSelected becomes the bare id, and the crumb is pushed before
        /// drawBreadCrumbsAndHeader reads the stack. The list is then loaded, and the extra
        /// checkDeleteFolderButton call repeats the check fillSourceList ends with.
        /// </summary>
        private void UcEMFolder_FolderClick(object sender, RoutedEventArgs e)
        {
            gProgress.Visibility = Visibility.Visible;
            embActionMenu.Visibility = Visibility.Collapsed;
            ucEMFolder clickedFolder = (ucEMFolder)sender;

            folderSelected = clickedFolder.FolderID.ToString();
            emFolderName.Text = clickedFolder.FolderName;
            breadCrumbStack.Push(new BreadCrumbItem { id = folderSelected, foldername = clickedFolder.FolderName });
            drawBreadCrumbsAndHeader();
            fillSourceList();
            checkDeleteFolderButton();
        }

        /// <summary>
        /// Reaches the icon through the button template's fixed shape: a Border, then a
        /// ContentPresenter, then a StackPanel whose first child is the ImageAwesome. A different
        /// template makes one of the casts throw.
        /// </summary>
        private void changeFolderIcon(Button b, bool isOpened)
        {
            Border elementBorder = (Border)VisualTreeHelper.GetChild(b, 0);
            ContentPresenter elementCP = (ContentPresenter)VisualTreeHelper.GetChild(elementBorder, 0);
            StackPanel elementSP = (StackPanel)VisualTreeHelper.GetChild(elementCP, 0);
            ImageAwesome elementIA = (ImageAwesome)VisualTreeHelper.GetChild(elementSP, 0);
            if (isOpened)
                elementIA.Icon = FontAwesomeIcon.FolderOpen;
            else
                elementIA.Icon = FontAwesomeIcon.Folder;
        }

        /// <summary>
        /// Follows the same template path as changeFolderIcon. The StackPanel's second child must
        /// be a Label with content.
        /// </summary>
        private string getButtonText(Button b)
        {
            Border elementBorder = (Border)VisualTreeHelper.GetChild(b, 0);
            ContentPresenter elementCP = (ContentPresenter)VisualTreeHelper.GetChild(elementBorder, 0);
            StackPanel elementSP = (StackPanel)VisualTreeHelper.GetChild(elementCP, 0);
            Label elementL = (Label)VisualTreeHelper.GetChild(elementSP, 1);
            return elementL.Content.ToString();
        }

        /// <summary>
        /// The one-second await frees the UI thread, so the reset icons, the open icon and the
        /// progress overlay are drawn before fillSourceList runs. Collapsing the details first
        /// fires EmElementDetails_IsVisibleChanged, which stops any playing video.
        /// </summary>
        private async void sideBarChangeFolder(object sender, MouseButtonEventArgs e)
        {
            emElementDetails.Visibility = Visibility.Collapsed;
            gProgress.Visibility = Visibility.Visible;

            foreach (Button bc in FindVisualChildren<Button>(emSideBar))
            {
                changeFolderIcon(bc, false);
            }

            Button b = (Button)sender;
            changeFolderIcon(b, true);
            folderSelected = b.Tag.ToString();

            drawBreadCrumbsAndHeader();
            embActionMenu.Visibility = Visibility.Collapsed;
            await Task.Delay(1000);
            fillSourceList();
        }
        #endregion
        #region Card-Click-Handlers
        /// <summary>
        /// Recounts checked cards across the list on every change. Only realised PresentationCards
        /// count, never placeholders. The action menu shows the count, and it hides at zero.
        /// </summary>
        private void CardCheckedChanged(object sender, RoutedEventArgs e)
        {
            bool atLeastOne = false;
            int count = 0;
            foreach (PresentationCard child in FindVisualChildren<PresentationCard>(ElementListSource))
            {
                if (child.isChecked)
                {
                    atLeastOne = true;
                    count++;
                }
            }
            if (atLeastOne)
            {
                lCheckedCount.Content = count.ToString();
                embActionMenu.Visibility = Visibility.Visible;
            }

            else
                embActionMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the detail view for a clicked card. The folder toolbar and upload panel are
        /// hidden, the close button is shown, the card is remembered for renaming, and one viewer
        /// is chosen by the card's type flags. fillSourceList and getPresentationCard set at most
        /// one flag per card, so at most one branch below runs.
        /// </summary>
        private void CardMouseClick(object sender, MouseButtonEventArgs e)
        {
            PresentationCard lpc = (PresentationCard)sender;
            embFolderUp.Visibility = Visibility.Collapsed;
            embUpload.Visibility = Visibility.Collapsed;
            embActionMenu.Visibility = Visibility.Collapsed;
            embDeleteFolder.Visibility = Visibility.Collapsed;
            embNewFolder.Visibility = Visibility.Collapsed;
            embShowRightPanel.Visibility = Visibility.Collapsed;
            embCloseElement.Visibility = Visibility.Visible;
            cEmUploadList.Width = new GridLength(0);
            selectedCardId = lpc.cardID;
            selectedFileName = lpc.CardCaption;
            selectedPC = lpc;
            emElementName.Text = selectedFileName;


            if (lpc.cardIsImage)
            {
                viewFullPDF.Visibility = Visibility.Collapsed;
                viewFullVideo.Visibility = Visibility.Collapsed;
                viewFullImage.Visibility = Visibility.Visible;
                // fullImageURL holds file_path_de, the full file rather than the preview.
                viewFullImage.Source = new BitmapImage(new Uri(lpc.fullImageURL));
            }
            if (lpc.cardIsPdf)
            {
                viewFullPDF.Visibility = Visibility.Visible;
                viewFullVideo.Visibility = Visibility.Collapsed;
                viewFullImage.Visibility = Visibility.Collapsed;
                viewFullPDF.Address = lpc.fullImageURL;
            }
            if (lpc.cardIsVideo)
            {
                viewFullPDF.Visibility = Visibility.Collapsed;
                viewFullVideo.Visibility = Visibility.Visible;
                viewFullImage.Visibility = Visibility.Collapsed;
                // Play works here because LoadedBehavior was set to Manual when the control
                // loaded.
                viewFullVideo.Source = new Uri(lpc.fullImageURL);
                viewFullVideo.Play();
            }

            emElementDetails.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Toggles the upload panel column between 0 and 500 pixels, judged by the list's rendered
        /// width.
        /// </summary>
        private void EmbShowRightPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (emUploadList.ActualWidth == 0)
            {
                cEmUploadList.Width = new GridLength(500);
            }
            else
            {
                cEmUploadList.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Restores the toolbar that CardMouseClick hid and recounts checked cards, because the
        /// action menu was hidden when the card opened. Collapsing the details also stops media
        /// through EmElementDetails_IsVisibleChanged.
        /// </summary>
        private void EmbCloseElement_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            embUpload.Visibility = Visibility.Visible;
            embShowRightPanel.Visibility = Visibility.Visible;
            embNewFolder.Visibility = Visibility.Visible;
            embFolderUp.Visibility = Visibility.Visible;
            checkDeleteFolderButton();
            embCloseElement.Visibility = Visibility.Collapsed;
            emElementDetails.Visibility = Visibility.Collapsed;
            bool atLeastOne = false;
            int count = 0;
            foreach (PresentationCard child in FindVisualChildren<PresentationCard>(ElementListSource))
            {
                if (child.isChecked)
                {
                    atLeastOne = true;
                    count++;
                }
            }
            if (atLeastOne)
            {
                lCheckedCount.Content = count.ToString();
                embActionMenu.Visibility = Visibility.Visible;
            }
            else
                embActionMenu.Visibility = Visibility.Collapsed;

        }
        #endregion
        #region Upload-Files
        // converts the image at sourcePath to a .png at destinationPath
        // target size is controlled by width and height
        static void WriteThumbnail(string sourcePath, string destinationPath, Int32 width, Int32 height)
        {
            // The PNG is encoded from the bitmap itself, so its size comes from DecodePixelHeight
            // and the source's aspect ratio. For example, a 1920x1080 source at height 120 decodes
            // to about 213x120. It builds WPF objects, so callers on a worker thread go through
            // the dispatcher.
            Image image = new Image();

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(sourcePath);
            bitmap.DecodePixelHeight = height;
            bitmap.EndInit();

            image.Source = bitmap;
            image.Width = width;
            image.Height = height;
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // this requires a cast from ImageSource to BitmapSource
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
            // FileMode.Create overwrites any file already at destinationPath.
            using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create))
            {
                encoder.Save(fileStream);
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Draws fgFile onto bgFile at the top edge, centred across, and saves the result to
        /// outFile. An 800-wide background with a 400-wide foreground puts it at x = 200. A
        /// foreground wider than the background gets a negative x and is clipped on both sides.
        /// </summary>
        private void mergeLayers(string bgFile, string fgFile, string outFile) {
            using (System.Drawing.Image bgImage = System.Drawing.Image.FromFile(bgFile)) {
                using (System.Drawing.Bitmap fgImage = new System.Drawing.Bitmap(fgFile)) {

                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bgImage)) {
                        g.DrawImage(fgImage, new System.Drawing.Rectangle(bgImage.Width / 2 - fgImage.Width/2,0, fgImage.Width, fgImage.Height));
                        bgImage.Save(outFile);
                        bgImage.Dispose();
                        fgImage.Dispose();
                        g.Dispose();
                    }
                }
            }
        }

        private static string escapeSql(string value)
        {
            // Doubles each single quote for a SQL string literal, so Teacher's.pdf becomes
            // Teacher''s.pdf. Null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Stores an image from outside under a new GUID name in the teacher's cache folder and
        /// uses the current folder as chapter_id, with the "folder" prefix as in fileUpload.
        /// </summary>
        public void saveExternalImage(string fName)
        {
            // The previews folder is created only together with a missing teacher folder.
            if (!Directory.Exists(Globals.cachePath + "teachers\\" + Globals.teacherID))
            {
                Directory.CreateDirectory(Globals.cachePath + "teachers\\" + Globals.teacherID);
                Directory.CreateDirectory(Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews");
            }
            string folderMain = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\";
            string folderPreviews = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews\\";
            string FileExtension = System.IO.Path.GetExtension(fName);
            string FileName = System.IO.Path.GetFileName(fName);
            string newFileName = System.Guid.NewGuid().ToString();
            File.Copy(fName, folderMain + newFileName + FileExtension);

            FileInfo fi = new FileInfo(fName);
            // Passes 212 and 120 as the preview size; WriteThumbnail explains how the final width
            // is derived.
            WriteThumbnail(fi.FullName, folderPreviews + newFileName + ".png", 212, 120);
            string mType = getMediaTypeId("image");
            string maxSort = getNextSort();
            string previewFile = folderPreviews + newFileName + ".png";
            string mainFile = folderMain + newFileName + FileExtension;
            string chapterId = folderSelected.Contains("folder") ? folderSelected : "folder" + folderSelected;
            // The element's id and barcode are both the new GUID. The version row below links to
            // it as version 1.0, published and processed, with absolute file paths.
            string query = "INSERT INTO media_elements (id, barcode, media_type_id, chapter_id, teacher_id, sort, is_deactivated, is_hidden, is_queued_for_creation, is_queued_for_deletion, is_deleted, created_at, updated_at) VALUES " +
                  "(" +
                  "'" + newFileName + "'" + "," +
                  "'" + newFileName + "'" + "," +
                  "'" + mType + "'" + "," +
                  "'" + chapterId + "', " +
                  Globals.teacherID + ", " +
                  maxSort + ", " +
                  "0,0,0,0,0, datetime('now'), datetime('now'))";
            db.Execute(query);

            query = "INSERT INTO media_element_versions (media_element_id, major, minor, title_de, is_flagged_as_new, is_archived, is_published, created_at, updated_at, processed, preview_image_de, file_path_de)" +
                " VALUES ('" + newFileName + "', 1, 0, '" + escapeSql(FileName) + "', 0, 0, 1, datetime('now'), datetime('now'), 1, '" + escapeSql(previewFile) + "', '" + escapeSql(mainFile) + "')";
            db.Execute(query);

        }
        /// <summary>
        /// Runs on a worker thread through Task.Run. Files over 1 GiB are refused with false:
        /// 1,073,741,824 bytes gives exactly 1.0 and passes, and one byte more fails. Each accepted
        /// type copies the file to a GUID name in the teacher folder, makes a preview, and inserts
        /// an element row plus a version 1.0 row carrying the media type. Other extensions skip the
        /// switch and still return true.
        /// </summary>
        private bool fileUpload(string fName)
        {
            long length = new System.IO.FileInfo(fName).Length;
            double fSizeGB = length / 1024.0 / 1024 / 1024;
            if (fSizeGB > 1)
            {
                return false;
            }
            string FileName = System.IO.Path.GetFileName(fName);
            string FileExtension = System.IO.Path.GetExtension(fName);
            string newFileName = System.Guid.NewGuid().ToString();

            // EmbUpload_MouseLeftButtonUp creates these folders before any upload starts.
            string folderMain = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\";
            string folderPreviews = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews\\";
            string chapterId = folderSelected.Contains("folder") ? folderSelected : "folder" + folderSelected;
            switch (FileExtension.ToLower())
            {
                case ".jpg":
                case ".png":
                case ".gif":
                    File.Copy(fName, folderMain + newFileName + FileExtension);

                    // WriteThumbnail creates WPF elements, so it is marshalled to the UI thread.
                    // Invoke blocks until it finishes, so the preview exists before its row is
                    // inserted.
                    Application.Current.Dispatcher.Invoke(new Action(
                    
                    () =>
                    {
                        WriteThumbnail(fName, folderPreviews + newFileName + ".png", 212, 120);
                    }
                    ));

                    string mType = getMediaTypeId("image");
                    // The new sort value is one past the teacher's highest across all folders, so
                    // the element lands last in the list.
                    string maxSort = getNextSort();
                    string previewFile = folderPreviews + newFileName + ".png";
                    string mainFile = folderMain + newFileName + FileExtension;
                    string query = "INSERT INTO media_elements (id, barcode, media_type_id, chapter_id, teacher_id, sort, is_deactivated, is_hidden, is_queued_for_creation, is_queued_for_deletion, is_deleted, created_at, updated_at) VALUES " +
                        "(" +
                        "'" + newFileName + "'" + "," +
                        "'" + newFileName + "'" + "," +
                        "'" + mType + "'" + "," +
                        "'" + chapterId + "', " +
                        Globals.teacherID + ", " +
                        maxSort + ", " +
                        "0,0,0,0,0, datetime('now'), datetime('now'))";
                    db.Execute(query);

                    query = "INSERT INTO media_element_versions (media_element_id, media_type_id, major, minor, title_de, is_flagged_as_new, is_archived, is_published, created_at, updated_at, processed, preview_image_de, file_path_de)" +
                        " VALUES ('" + newFileName + "', '" + mType + "', 1, 0, '" + escapeSql(FileName) + "', 0, 0, 1, datetime('now'), datetime('now'), 1, '" + escapeSql(previewFile) + "', '" + escapeSql(mainFile) + "')";
                    db.Execute(query);

                    break;
                case ".pdf":
                    File.Copy(fName, folderMain + newFileName + FileExtension);
                    // PDFs get the bundled generic image as preview, copied under the element's
                    // GUID with a .jpg extension.
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "\\img\\pdfthumb.jpg", folderPreviews + newFileName + ".jpg");
                    previewFile = folderPreviews + newFileName + ".jpg";
                    mainFile = folderMain + newFileName + FileExtension;
                    mType = getMediaTypeId("pdf");
                    maxSort = getNextSort();
                    query = "INSERT INTO media_elements (id, barcode, media_type_id, chapter_id, teacher_id, sort, is_deactivated, is_hidden, is_queued_for_creation, is_queued_for_deletion, is_deleted, created_at, updated_at) VALUES " +
                        "(" +
                        "'" + newFileName + "'" + "," +
                        "'" + newFileName + "'" + "," +
                        "'" + mType + "'" + "," +
                        "'" + chapterId + "', " +
                        Globals.teacherID + ", " +
                        maxSort + ", " +
                        "0,0,0,0,0, datetime('now'), datetime('now'))";

                    db.Execute(query);

                    query = "INSERT INTO media_element_versions (media_element_id, media_type_id, major, minor, title_de, is_flagged_as_new, is_archived, is_published, created_at, updated_at, processed, preview_image_de, file_path_de)" +
                        " VALUES ('" + newFileName + "', '" + mType + "',1, 0, '" + escapeSql(FileName) + "', 0, 0, 1, datetime('now'), datetime('now'), 1, '" + escapeSql(previewFile) + "', '" + escapeSql(mainFile) + "')";
                    db.Execute(query);

                    break;
                case ".mp4":
                    File.Copy(fName, folderMain + newFileName + FileExtension);

                    // The three temporary files get separate GUID names, and all are handed to
                    // Globals.addFileToDeleteList.
                    string tempJPG = folderPreviews + Guid.NewGuid().ToString() + ".jpg";
                    string tempPNG = folderPreviews + Guid.NewGuid().ToString() + ".png";
                    string tempResultPNG = folderPreviews + Guid.NewGuid().ToString() + ".png";
                    FFMpegConverter ffMpeg = new FFMpegConverter();
                    // FFMpeg is run from the cache folder.
                    ffMpeg.FFMpegToolPath = Globals.cachePath;
                    // Grabs the frame at one second into the video.
                    ffMpeg.GetVideoThumbnail(fName, tempJPG, 1F);
                    Globals.addFileToDeleteList(tempJPG);
                    Globals.addFileToDeleteList(tempPNG);
                    Globals.addFileToDeleteList(tempResultPNG);

                    // The frame is resized to height 225, centred at the top of the black
                    // background, and then the video overlay image is centred on top of that to
                    // give the final preview.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        WriteThumbnail(tempJPG, tempPNG, 400, 225);
                    }));
                    mergeLayers(AppDomain.CurrentDomain.BaseDirectory + "\\img\\black-bg.png", tempPNG, tempResultPNG);
                    mergeLayers(tempResultPNG, AppDomain.CurrentDomain.BaseDirectory + "\\img\\thumb-video.png", folderPreviews + newFileName + ".png");

                    mType = getMediaTypeId("video");
                    maxSort = getNextSort();
                    previewFile = folderPreviews + newFileName + ".png";
                    mainFile = folderMain + newFileName + FileExtension;
                    query = "INSERT INTO media_elements (id, barcode, media_type_id, chapter_id, teacher_id, sort, is_deactivated, is_hidden, is_queued_for_creation, is_queued_for_deletion, is_deleted, created_at, updated_at) VALUES " +
                          "(" +
                          "'" + newFileName + "'" + "," +
                          "'" + newFileName + "'" + "," +
                          "'" + mType + "'" + "," +
                          "'" + chapterId + "', " +
                          Globals.teacherID + ", " +
                          maxSort + ", " +
                          "0,0,0,0,0, datetime('now'), datetime('now'))";
                    db.Execute(query);

                    query = "INSERT INTO media_element_versions (media_element_id, media_type_id, major, minor, title_de, is_flagged_as_new, is_archived, is_published, created_at, updated_at, processed, preview_image_de, file_path_de)" +
                        " VALUES ('" + newFileName + "', '" + mType + "', 1, 0, '" + escapeSql(FileName) + "', 0, 0, 1, datetime('now'), datetime('now'), 1, '" + escapeSql(previewFile) + "', '" + escapeSql(mainFile) + "')";
                    db.Execute(query);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns the id of the first media_types row with this type. With no such row, l[0]
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private string getMediaTypeId(string type)
        {
            string query = "SELECT * FROM media_types WHERE type='" + type + "'";
            var l = db.Execute(query);
            return l[0]["id"];
        }
        /// <summary>
        /// Returns one past the teacher's highest sort, so a maximum of 7 gives "8". With no
        /// elements, MAX is NULL, which comes back as an empty string, so "1" is used.
        /// </summary>
        private string getNextSort()
        {
            string query = "SELECT MAX(sort)+1 AS maxsort FROM media_elements WHERE teacher_id=" + Globals.teacherID;
            var l = db.Execute(query);
            return (l[0]["maxsort"] == "") ? "1" : l[0]["maxsort"];
        }

        /// <summary>
        /// Clears only the progress rows in the upload panel; uploaded files and their records
        /// stay.
        /// </summary>
        private void TbUploadClearFiles_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            spFileUploadList.Children.Clear();
            tbUploadClearFiles.Visibility = Visibility.Collapsed;
            tbUploadInvite.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Uploads files one at a time: each await lets that file's progress row update before the
        /// next starts. The upload panel opens at 500 pixels first. The list is reloaded even when
        /// the dialog is cancelled.
        /// </summary>
        private async void EmbUpload_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "Benutzerdefinierte Dateien|*.jpg;*.png;*.gif;*.pdf;*.mp4";
            dialog.InitialDirectory = @"C:\";
            dialog.Title = "Wählen Sie eine Datei zum Hinzufügen aus";
            if (dialog.ShowDialog() == true)
            {
                if (!Directory.Exists(Globals.cachePath + "teachers\\" + Globals.teacherID))
                {
                    Directory.CreateDirectory(Globals.cachePath + "teachers\\" + Globals.teacherID);
                    Directory.CreateDirectory(Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews");
                }
                string folderMain = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\";
                string folderPreviews = Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews\\";

                cEmUploadList.Width = new GridLength(500);
                foreach (string fName in dialog.FileNames)
                {
                    string FileName = System.IO.Path.GetFileName(fName);
                    ucFileUploadProgress uf = new ucFileUploadProgress();
                    uf.sFileName = FileName;
                    spFileUploadList.Children.Add(uf);
                    // The upload itself runs off the UI thread, and only its thumbnail step comes
                    // back through the dispatcher.
                    bool isUploaded = await Task.Run(() => fileUpload(fName));
                    if (isUploaded) uf.ProgressValue = 100;
                    else uf.hasError = true;
                }
                if (spFileUploadList.Children.Count > 0)
                {
                    tbUploadClearFiles.Visibility = Visibility.Visible;
                    tbUploadInvite.Visibility = Visibility.Collapsed;
                }
            }
            gProgress.Visibility = Visibility.Visible;
            fillSourceList();
        }
        #endregion
        #region Delete-Folder-File

        /// <summary>
        /// Deletes every database trace of one element: versions, the element, notes and
        /// presentation links, in that order. It then removes the card from the list panel and
        /// leaves the files alone, for callers to queue or clean up.
        /// </summary>
        private void deleteCardFromDB(PresentationCard lpc)
        {
            string mId = lpc.cardID;
            string query = "DELETE FROM media_element_versions WHERE media_element_id='" + mId + "'";

            db.Execute(query);
            query = "DELETE FROM media_elements WHERE id='" + mId + "'";

            db.Execute(query);
            query = "DELETE FROM notes WHERE media_element_id='" + mId + "'";

            db.Execute(query);

            query = "DELETE FROM presentation_media WHERE media_element_id='" + mId + "'";

            db.Execute(query);
            ElementListSource.Children.Remove(lpc);
        }

        /// <summary>
        /// Confirmed delete of every checked card. Rows go first, files are queued on
        /// Globals.addFileToDeleteList, presentations left with no media are dropped, and the list
        /// reloads. A background thread then removes version and element rows whose preview file is
        /// gone, and preview files that no element of this teacher names.
        /// </summary>
        private void handlerDeleteFile(Object sender1, RoutedEventArgs e1)
        {
            gProgress.Visibility = Visibility.Visible;
            List<PresentationCard> selectedCards = new List<PresentationCard>();
            foreach (PresentationCard child in FindVisualChildren<PresentationCard>(ElementListSource))
            {
                if (child.isChecked)
                {
                    selectedCards.Add(child);
                }
            }

            for (int i = 0; i < selectedCards.Count; i++)
            {
                deleteCardFromDB(selectedCards[i]);
            }

            for (int i = 0; i < selectedCards.Count; i++)
            {
                if (selectedCards[i].CardImage.ToString() != "")
                    Globals.addFileToDeleteList(selectedCards[i].CardImage.ToString());
                if (selectedCards[i].fullImageURL.ToString() != "")
                    Globals.addFileToDeleteList(selectedCards[i].fullImageURL);
            }
            selectedCards.Clear();

            // Removes presentations that lost their last media link above, keeping those whose id
            // still appears in presentation_media.
            db.Execute("DELETE FROM presentations WHERE id NOT IN (SELECT DISTINCT presentation_id FROM presentation_media)");

            embActionMenu.Visibility = Visibility.Collapsed;
            fillSourceList();
            Confirm.Visibility = Visibility.Collapsed;

            // Runs off the UI thread, so the UI is not held while each version row and preview
            // file is checked. It uses the same db object the UI keeps using.
            new Thread(new ThreadStart(() =>
            {
                string query = "SELECT * FROM media_element_versions WHERE media_element_id IN(SELECT id FROM media_elements WHERE teacher_id = " + Globals.teacherID + ")";
                List<Dictionary<string, string>> versionRows = Globals.db.Execute(query);
                for (int i = 0; i < versionRows.Count; i++)
                {
                    Dictionary<string, string> drItem = versionRows[i];
                    string mId = drItem["media_element_id"];
                    string id = drItem["id"];
                    string ElementPreviewPath = drItem["preview_image_de"];
                    // Applies the same relative-path rule as fillSourceList.
                    if (ElementPreviewPath.StartsWith("teachers"))
                        ElementPreviewPath = Path.Combine(Globals.cachePath, ElementPreviewPath);

                    if (!File.Exists(ElementPreviewPath))
                    {
                        db.Execute("DELETE FROM media_element_versions WHERE id=" + id);
                        db.Execute("DELETE FROM media_elements WHERE id='" + mId + "'");
                    }
                }


                string[] previews = Directory.GetFiles(Globals.cachePath + "teachers\\" + Globals.teacherID + "\\previews\\");
                foreach (string file in previews)
                {
                    string fileMain = Path.Combine(Globals.cachePath, "teachers", Globals.teacherID, Path.GetFileName(file));
                    // Path.Combine returns its last argument when that argument is rooted, so
                    // filePreview is file itself. fileMain uses the preview's name and extension
                    // in the teacher folder.
                    string filePreview = Path.Combine(Globals.cachePath, @"teachers", Globals.teacherID, "previews", file);
                    // The preview's name without extension is the element's GUID, which is how
                    // files with no element are found.
                    string fileToCheck = Path.GetFileNameWithoutExtension(file);
                    query = "SELECT * FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE me.id='" + fileToCheck + "' AND me.teacher_id=" + Globals.teacherID;
                    List<Dictionary<string, string>> elementRows = Globals.db.Execute(query);

                    if (elementRows.Count == 0)
                    {
                        // Failures such as a locked file are ignored so the loop goes on.
                        try
                        {
                            File.Delete(fileMain);
                            File.Delete(filePreview);
                        }
                        catch { }
                    }

                }
            })).Start();

        }
        /// <summary>
        /// Deletes only the current subfolder's row. checkDeleteFolderButton enables this action
        /// only for an empty folder. The crumb is then popped, the parent becomes current, and the
        /// list reloads. First throws InvalidOperationException if the id no longer exists.
        /// </summary>
        private void handlerDeleteFolder(Object sender1, RoutedEventArgs e1)
        {
            int currentFolderID = Convert.ToInt16(folderSelected.Replace("folder", ""));
            gProgress.Visibility = Visibility.Visible;

            teacher_folders tf = Globals.dbcontext.teacher_folders.First(f => f.id == currentFolderID);
            Globals.dbcontext.teacher_folders.Remove(tf);
            Globals.dbcontext.SaveChanges();

            breadCrumbStack.Pop();
            folderSelected = breadCrumbStack.Peek().id;
            drawBreadCrumbsAndHeader();
            fillSourceList();
            Confirm.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Confirm serves both deletes. Both handlers are removed first, which does nothing when
        /// one is not attached, and then the file handler is added. One positive click thus runs
        /// exactly one handler, however often this button is pressed.
        /// </summary>
        private void EmbDelete_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Confirm.Visibility = Visibility.Visible;
            Confirm.PositiveClick -= handlerDeleteFolder;
            Confirm.PositiveClick -= handlerDeleteFile;
            Confirm.PositiveClick += handlerDeleteFile;
        }

        /// <summary>
        /// Mirrors the file version, leaving the folder handler as the only one attached.
        /// </summary>
        private void EmbDeleteFolder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Confirm.Visibility = Visibility.Visible;
            Confirm.PositiveClick -= handlerDeleteFile;
            Confirm.PositiveClick -= handlerDeleteFolder;
            Confirm.PositiveClick += handlerDeleteFolder;
        }
        #endregion

        /// <summary>
        /// When the details collapse, the name becomes read-only, playback stops, the video source
        /// is cleared, and the PDF view loads about:blank.
        /// </summary>
        private void EmElementDetails_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (emElementDetails.Visibility == Visibility.Collapsed)
            {
                emElementName.IsReadOnly = true;
                viewFullVideo.Stop();
                viewFullVideo.Source = null;
                viewFullPDF.Address = "about:blank";
            }
        }

        /// <summary>
        /// Commits the detail title. Focus is dropped, the text is written as title_de on every
        /// version of the selected element and as its barcode, and the card caption is updated. It
        /// runs on every click in the details panel, whether the name was edited or not.
        /// </summary>
        private void removeFocusFromtextBox()
        {
            emElementName.IsReadOnly = true;
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(emElementName), null);
            Keyboard.ClearFocus();
            db.Execute("UPDATE media_element_versions SET title_de='" + escapeSql(emElementName.Text) + "' WHERE media_element_id='" + selectedCardId + "'");
            db.Execute("UPDATE media_elements SET barcode='" + escapeSql(emElementName.Text) + "' WHERE id='" + selectedCardId + "'");
            selectedPC.CardCaption = emElementName.Text;
        }

        private void EmElementName_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click makes the name editable. Enter, a click elsewhere in the details, or losing
            // focus makes it read-only again.
            if (emElementName.IsReadOnly)
                emElementName.IsReadOnly = false;
        }

        private void EmElementName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only ends editing; the title is not saved here.
            emElementName.IsReadOnly = true;
        }

        private void EmElementDetails_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            removeFocusFromtextBox();
        }

        private void EmElementName_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter saves, and Handled keeps the key from travelling further.
            if (e.Key != Key.Return)
                return;

            removeFocusFromtextBox();
            e.Handled = true;
        }

        private void EmbNewFolder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog header names the target by the current folder title.
            ucNewFolder.Visibility = Visibility.Visible;
            // A rename that was cancelled left the update handler on OK; a new folder is created.
            ucNewFolder.OkClick -= UcNewFolder_OkClickUpdateFolder;
            // Removing before adding keeps exactly one creation handler attached.
            ucNewFolder.OkClick -= UcNewFolder_OkClickNewFolder;
            ucNewFolder.OkClick += UcNewFolder_OkClickNewFolder;
            ucNewFolder.PHeader = "Neuen Ordner erstellen in '" + emFolderName.Text + "'";
            ucNewFolder.windowValue = "";
            ucNewFolder.inputText.Focus();
        }

        /// <summary>
        /// Goes up one level: the current crumb is popped and the one below becomes current. The
        /// button is disabled at roots, where the stack holds a single item, so this runs with a
        /// subfolder on top.
        /// </summary>
        private void EmbFolderUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            gProgress.Visibility = Visibility.Visible;
            breadCrumbStack.Pop();
            folderSelected = breadCrumbStack.Peek().id;
            drawBreadCrumbsAndHeader();
            fillSourceList();
            embActionMenu.Visibility = Visibility.Collapsed;
        }

        private void EmbActionMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the element's ContextMenu below it on a left click. A missing ContextMenu
            // makes this throw.
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                element.ContextMenu.Placement = PlacementMode.Bottom;
                element.ContextMenu.PlacementTarget = element;
                element.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Rebuilds the move dialog's tree from scratch. The three roots are added, tagged with
        /// keys 1 to 3, and each is filled with its subfolder tree when it has any. The first root
        /// is preselected so MoveClick finds a node.
        /// </summary>
        private void MiMoveElement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeView tv = ucFolderList.FolderList;
            tv.Items.Clear();
            int tId = Convert.ToInt16(Globals.teacherID);
            foreach (KeyValuePair<int, string> entry in mainFolders)
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = entry.Value;
                tvi.Tag = entry.Key;
                tv.Items.Add(tvi);
                if(entry.Key == 1)
                    tvi.IsSelected = true;
                if (Globals.dbcontext.teacher_folders.Where(f => f.parent_id == entry.Key && f.teacher_id == tId).Count() > 0)
                    fillFolderListRecurs(entry.Key, tvi);

            }

            ucFolderList.Visibility = Visibility.Visible;
        }

        #region Drag_Drop
        /// <summary>
        /// The press point in CardFolderContainer coordinates, compared against the system drag
        /// distances.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// True between a press on a card and its release.
        /// </summary>
        private bool _isDown = false;
        /// <summary>
        /// Set once a drag starts, so one press starts at most one drag.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// The card pressed on. UcEMFolder_onFolderDrop reads it to know which element moved.
        /// </summary>
        private PresentationCard _realDragSource = null;
        /// <summary>
        /// A copy shown as the drag visual, carrying the real card's id.
        /// </summary>
        private PresentationCard _dummyDragSource = null;
        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The card is taken at the press: by the time the pointer passes the drag threshold it
            // may be over a folder or empty space.
            _realDragSource = cardHolding(e.Source);
            // A press outside any card leaves no drag armed.
            _isDown = _realDragSource != null;
            _isDragging = false;
            _startPoint = e.GetPosition(CardFolderContainer);

        }

        /// <summary>
        /// Starts a drag once the pointer moves past the system minimum on either axis from the
        /// press. For example, with a 4-pixel minimum, a 5-pixel move across starts it. The data
        /// object holds the real card under the format name "PresentationCard", and DoDragDrop
        /// blocks until the drop ends.
        /// </summary>
        private void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                if (!_isDragging && ((Math.Abs(e.GetPosition(CardFolderContainer).X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(e.GetPosition(CardFolderContainer).Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)))
                {
                    _isDragging = true;
                    // Capture keeps mouse input on the card while the drag starts.
                    _realDragSource.CaptureMouse();
                    _dummyDragSource = new PresentationCard();
                    _dummyDragSource.CardImage = _realDragSource.CardImage;
                    _dummyDragSource.isRedLineVisible = _realDragSource.isRedLineVisible;
                    _dummyDragSource.isCheckBoxVisible = Visibility.Hidden;
                    _dummyDragSource.isDownArrowVisible = Visibility.Hidden;
                    _dummyDragSource.isDeleteButtonVisible = true;
                    _dummyDragSource.isImagesCircleVisible = _realDragSource.isImagesCircleVisible;
                    _dummyDragSource.cardID = _realDragSource.cardID;
                    DataObject data = new DataObject("PresentationCard", _realDragSource, true);
                    DragDrop.DoDragDrop(_dummyDragSource, data, DragDropEffects.Move);
                }
            }
        }


        /// <summary>
        /// The PresentationCard that holds the element under the mouse: in a handler on the
        /// ScrollViewer, e.Source is the card's inner element.
        /// </summary>
        private static PresentationCard cardHolding(object source)
        {
            DependencyObject element = source as DependencyObject;
            // Walks up parents until it reaches a PresentationCard or the top of the tree. It
            // returns null when there is none, e.g. for a press on a folder tile.
            while (element != null && !(element is PresentationCard))
                element = VisualTreeHelper.GetParent(element);
            return element as PresentationCard;
        }

        private void ScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the press state and releases capture on the card taken at the press, if any.
            _isDown = false;
            _isDragging = false;
            if (_realDragSource == null)
                return;
            _realDragSource.ReleaseMouseCapture();
        }

        /// <summary>
        /// Each time the page is shown, it resets to the first root. All sidebar icons are closed,
        /// folderElements is shown open, the crumbs are reset, and the list reloads. This repeats
        /// the setup in UserControl_Loaded, without its event hooks.
        /// </summary>
        public void OnActivate()
        {
            foreach (Button bc in FindVisualChildren<Button>(emSideBar))
            {
                changeFolderIcon(bc, false);
            }
            changeFolderIcon(folderElements, true);

            folderSelected = "folder1";
            drawBreadCrumbsAndHeader();
            viewFullVideo.LoadedBehavior = MediaState.Manual;
            embIconFolderUp.Foreground = new SolidColorBrush(Color.FromArgb((byte)(.12 * 255), 40, 40, 40));
            gProgress.Visibility = Visibility.Visible;
            fillSourceList();
        }

        /// <summary>
        /// Nothing is released when the page is left.
        /// </summary>
        public void OnDeactivate()
        {

        }

        #endregion
    }
}
