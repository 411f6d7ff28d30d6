/*
 * Shows a popup with the details of one media element for one teacher, and lets the teacher edit a
 * note and toggle a favourite star. Assigning cardID runs fillWindow. It reads the element, its
 * newest published version, the teacher's note, the media type, and the presentation and favourite
 * counts from the shared database. It then fills the labels and shows the image, video or HTML/PDF
 * pane according to the flags on pc. TeacherID and pc must be set before cardID, because
 * fillWindow reads both. The note and star handlers write back using mCardID and the TeacherNotes
 * rows from the last fillWindow.
 */
using PrivaZo.Classes;
using Conversive.PHPSerializationLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucPopupWindow.xaml
    /// </summary>
    public partial class ucPopupWindow : UserControl
    {
        /// <summary>
        /// Taken from Globals.db in the constructor. Every query in this control goes through it,
        /// and each query returns its rows as column-name-to-string dictionaries.
        /// </summary>
        private MyDatabase db;
        /// <summary>
        /// Used in every note and favourite query. It must be set before cardID, because assigning
        /// cardID runs the queries at once.
        /// </summary>
        public String TeacherID = "";
        /// <summary>
        /// Write-only: assigning a value stores the ID for the save and star handlers, then reloads
        /// the whole popup through fillWindow.
        /// </summary>
        public String cardID
        {
            set
            {
                mCardID = value;
                fillWindow(value);
            }
        }
        /// <summary>
        /// Not assigned in this control. fillWindow reads its cardIsImage, cardIsVideo, cardIsHTML
        /// and cardIsPdf flags to pick the visible pane, so it must be set before cardID.
        /// </summary>
        public PresentationCard pc;
        private String mCardID;
        /// <summary>
        /// Holds the note rows for the current teacher and card from the last fillWindow, and is
        /// null until then. An empty list means no note exists yet, so saving inserts a row instead
        /// of updating one.
        /// </summary>
        private List<Dictionary<string, string>> TeacherNotes = null;

        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal; for example
        /// it's becomes it''s. A null value comes back as null, which concatenates as an empty
        /// string.
        /// </summary>
        private static String sqlText(String value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        private void fillWindow(String cardID)
        {
            // Resets to the first tab and clears the note box, so no text from the previous card
            // remains when the new card has no note.
            tabMain.SelectedIndex = 0;
            tbTeacherNotes.Text = "";
            // The escaped ID is reused in each query below.
            cardID = sqlText(cardID);
            String sql = "SELECT * FROM media_elements WHERE id='" + cardID + "'";
            List<Dictionary<string, string>> MediaElement = db.Execute(sql);

            // Only the newest published version is read: rows are sorted by major, then minor,
            // descending and limited to one, so version 2.0 wins over 1.9. Every later read uses
            // row 0, so a card without a published version throws.
            sql = "SELECT * FROM media_element_versions WHERE media_element_id='" + cardID + "' AND is_published=1 ORDER BY major DESC, minor DESC LIMIT 0,1";
            List<Dictionary<string, string>> MediaElementVersion = db.Execute(sql);

            sql = "SELECT * FROM notes WHERE media_element_id='" + cardID + "' AND teacher_id='" + sqlText(TeacherID) + "'";
            List<Dictionary<string, string>> NotesProperty = db.Execute(sql);

            // Needs the element row found above. An unknown card ID leaves MediaElement empty, and
            // indexing [0] then throws ArgumentOutOfRangeException.
            sql = "SELECT * FROM media_types WHERE id='" + sqlText(MediaElement[0]["media_type_id"]) + "'";
            List<Dictionary<string, string>> MediaTypes = db.Execute(sql);

            // COUNT(*) always returns one row, so [0]["cnt"] exists even when the card is in no
            // presentation and gives "0".
            sql = "SELECT COUNT(*) AS cnt FROM presentation_media WHERE media_element_id='" + cardID + "'";
            List<Dictionary<string, string>> CountInPresentations = db.Execute(sql);

            sql = "SELECT COUNT(*) as cnt FROM teacher_favorites WHERE media_element_id='" + cardID + "' AND teacher_id='" + sqlText(TeacherID) + "'";
            List<Dictionary<string, string>> CountFavorites = db.Execute(sql);

            sql = "SELECT * FROM notes WHERE media_element_id='" + cardID + "' AND teacher_id='" + sqlText(TeacherID) + "'";
            // Kept in the field so the save handler can tell an insert from an update and knows
            // the note's id.
            TeacherNotes = db.Execute(sql);
            if (TeacherNotes.Count > 0)
                tbTeacherNotes.Text = TeacherNotes[0]["text"];

            // Any favourite row for this teacher and card shows the filled star.
            setStarState(Convert.ToInt16(CountFavorites[0]["cnt"]) > 0);


            // The version column holds a PHP-serialized array of hashtables, and each hashtable's
            // file_path entry gives one collection image.
            Serializer ser = new Serializer();
            ArrayList collectionItems;
            // An empty string means no collection, so collectionItems stays null and the single-file path is
            // used.
            if (MediaElementVersion[0]["collection_items_de"] != "")
            {
                try
                {
                    collectionItems = (ArrayList)ser.Deserialize(MediaElementVersion[0]["collection_items_de"]);
                }
                catch
                {
                    // When the stored text cannot be deserialized, Globals.repairSerializedString
                    // repairs it. The result is written back to this version row so later loads
                    // succeed directly, and it is then deserialized again. A second failure is not
                    // caught and propagates out of fillWindow.
                    MediaElementVersion[0]["collection_items_de"] = Globals.repairSerializedString(MediaElementVersion[0]["collection_items_de"]);
                    sql = "UPDATE media_element_versions SET collection_items_de='" + sqlText(MediaElementVersion[0]["collection_items_de"]) + "' WHERE id='" + sqlText(MediaElementVersion[0]["id"]) + "'";
                    db.Execute(sql);
                    collectionItems = (ArrayList)ser.Deserialize(MediaElementVersion[0]["collection_items_de"]);
                }
            }
            else
                collectionItems = null;

            lBarCode.Content = MediaElement[0]["barcode"];
            tbCountInPresentations.Text = CountInPresentations[0]["cnt"];
            if (NotesProperty.Count > 0)
                tbTeacherNotes.Text = NotesProperty[0]["text"];
            tbMediaType.Text = MediaTypes[0]["caption"];
            tbCheetSheet.Text = MediaElementVersion[0]["cheat_sheet_de"];
            lMediaName.Content = MediaElementVersion[0]["title_de"];
           // The thumbnail strip is built only for two or more items; a one-item collection shows
           // just the main image. The first border gets the highlight colour because the main
           // image below is taken from item 0, and the click handler moves that same highlight.
           if( collectionItems != null && collectionItems.Count > 1)
           {
               // Removes the previous card's thumbnails before adding the new ones.
               wpCollectionItems.Children.Clear();
               for( int i = 0; i < collectionItems.Count; i++)
               {
                   Hashtable h = (Hashtable)collectionItems[i];
                   Border b = new Border();
                   if (i == 0)
                       b.BorderBrush = new SolidColorBrush(Color.FromRgb(43, 187, 255));
                   else
                       b.BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                   b.BorderThickness = new Thickness(1, 1, 1, 1);
                   b.Cursor = Cursors.Hand;
                   b.Margin = new Thickness(2,0,2,0);
                   b.Height = 56;
                   Image img = new Image();
                   // Paths starting with "modules" are relative to the program folder, as for the
                   // main image below; anything else is used as an absolute URI.
                   if (h["file_path"].ToString().StartsWith("modules"))
                       img.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + h["file_path"]));
                   else img.Source = new BitmapImage(new Uri(h["file_path"].ToString()));
                   RenderOptions.SetBitmapScalingMode(img,BitmapScalingMode.HighQuality);
                   img.Height = 54;
                   b.Child = img;
                   // Clicking a thumbnail swaps it into the main image. The handler finds the
                   // thumbnail's border through Image.Parent, which is why each Image is placed
                   // directly inside a Border.
                   img.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(img_PreviewMouseLeftButtonUp);
                   this.wpCollectionItems.Children.Add(b);
               }
               wpCollectionItems.Visibility = Visibility.Visible;
           }
           else
           {
               wpCollectionItems.Visibility = Visibility.Collapsed;
           }

            // The type flags are tested one after another rather than as else-if. If more than one
            // were true, the last matching block's visibility settings would remain.
            if( pc.cardIsImage)
            {
                svCardCurrentImage.Visibility = Visibility.Visible;
                meVideoPlayer.Visibility = wbHTML.Visibility = Visibility.Collapsed;
                // An image card can carry a sound file. It plays through meVideoPlayer, which was
                // collapsed just above, and its path is always taken as relative to the program
                // folder.
                if (MediaElementVersion[0]["sound_file_de"] != "")
                {
                    meVideoPlayer.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + MediaElementVersion[0]["sound_file_de"]);
                    meVideoPlayer.Play();
                }
                if (MediaElementVersion[0]["file_path_de"] != "")
                {
                    // When a collection exists, the main image is item 0 even if file_path_de is
                    // set, so it matches the highlighted thumbnail.
                    if (collectionItems == null)
                    {
                        // Paths starting with "modules" are relative to the program folder;
                        // anything else is used as an absolute URI.
                        if (MediaElementVersion[0]["file_path_de"].StartsWith("modules"))
                          this.iCardCurrentImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + MediaElementVersion[0]["file_path_de"]));
                        else this.iCardCurrentImage.Source = new BitmapImage(new Uri(MediaElementVersion[0]["file_path_de"]));
                    }
                    else
                    {
                        Hashtable h = (Hashtable)collectionItems[0];
                        if (h["file_path"].ToString().StartsWith("modules"))
                            this.iCardCurrentImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + h["file_path"].ToString()));
                        else
                            this.iCardCurrentImage.Source = new BitmapImage(new Uri(h["file_path"].ToString()));
                    }
                }
                else
                {
                    // An empty file path means the image comes from the first collection item, so
                    // collectionItems must be non-null here.
                    Hashtable h = (Hashtable)collectionItems[0];
                    if (h["file_path"].ToString().StartsWith("modules"))
                        iCardCurrentImage.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + h["file_path"]));
                    else iCardCurrentImage.Source = new BitmapImage(new Uri(h["file_path"].ToString()));
                }
                // The preview mirrors whatever the main image shows after the branches above.
                this.medElPreview.Source = iCardCurrentImage.Source;
            }
            if (pc.cardIsVideo)
            {
                svCardCurrentImage.Visibility = wbHTML.Visibility = Visibility.Collapsed;
                meVideoPlayer.Visibility = Visibility.Visible;
                // Only file_path_de decides the base folder. A relative video path therefore also
                // treats preview_image_de as relative, so both columns must use the same style.
                if (MediaElementVersion[0]["file_path_de"].StartsWith("modules"))
                {
                    meVideoPlayer.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + MediaElementVersion[0]["file_path_de"]);
                    this.medElPreview.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + MediaElementVersion[0]["preview_image_de"]));
                }
                else
                {
                    meVideoPlayer.Source = new Uri(MediaElementVersion[0]["file_path_de"]);
                    this.medElPreview.Source = new BitmapImage(new Uri(MediaElementVersion[0]["preview_image_de"]));
                }
                // LoadedBehavior is Manual, set in the constructor, so playback starts only
                // through this explicit Play call.
                meVideoPlayer.Play();
            }
            if (pc.cardIsHTML || pc.cardIsPdf)
            {
                svCardCurrentImage.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;
                wbHTML.Visibility = Visibility.Visible;

                // Here preview_image_de decides whether file_path_de gets the program-folder
                // prefix. Forward slashes in the file path are turned into backslashes for the
                // browser address.
                if (MediaElementVersion[0]["preview_image_de"].StartsWith("modules"))
                {
                    this.medElPreview.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\" + MediaElementVersion[0]["preview_image_de"]));
                    wbMainHTML.Address = System.AppDomain.CurrentDomain.BaseDirectory + MediaElementVersion[0]["file_path_de"].Replace("/", "\\");
                }
                else
                {
                    this.medElPreview.Source = new BitmapImage(new Uri(MediaElementVersion[0]["preview_image_de"]));
                    wbMainHTML.Address = MediaElementVersion[0]["file_path_de"].Replace("/", "\\");
                }
            }
        }
        /// <summary>
        /// Resets every thumbnail border to black, highlights the clicked one and shows its bitmap
        /// in the main image. medElPreview keeps its earlier source.
        /// </summary>
        void img_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image thumbnail = (Image)sender;
            for (int i = 0; i < wpCollectionItems.Children.Count; i++)
            {
                Border b = (Border)(wpCollectionItems.Children[i]);
                b.BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
            Border thumbnailBorder = (Border)thumbnail.Parent;
            thumbnailBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(43, 187, 255));
            iCardCurrentImage.Source = thumbnail.Source;
        }
        /// <summary>
        /// The Manual loaded behaviour keeps the player from starting on its own when Source is
        /// set; fillWindow calls Play and the close handler calls Stop.
        /// </summary>
        public ucPopupWindow()
        {
            InitializeComponent();
            db = Globals.db;
            meVideoPlayer.LoadedBehavior = MediaState.Manual;
        }



        /// <summary>
        /// Raised after the favourite row has been inserted or deleted, so subscribers see the new
        /// state in the database.
        /// </summary>
        public event RoutedEventHandler StarClick;


        /// <summary>
        /// Hides the popup and stops any playing video or sound; the note is not saved here.
        /// </summary>
        private void bPopUpClose_Click(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            meVideoPlayer.Stop();
        }

        /// <summary>
        /// Saves the note and hides the popup. Non-blank text inserts a row when none was loaded
        /// and otherwise updates the loaded row. Blank text deletes an existing note and does
        /// nothing when none exists.
        /// </summary>
        private void BPopUpSave_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String sql;
            // Escaping happens before the blank test, which is harmless because doubling quotes
            // never turns text blank.
            String text = sqlText(this.tbTeacherNotes.Text);
            if (text.Trim() != "")
            {
                if (TeacherNotes.Count == 0)
                   sql = "INSERT INTO notes (teacher_id, media_element_id, text, created_at, updated_at) VALUES ('" + sqlText(TeacherID) + "', '" + sqlText(mCardID) + "', '" + text + "', datetime('now','localtime'), datetime('now','localtime'))";
                else
                    sql = "UPDATE notes SET text='"+text+"', updated_at=datetime('now','localtime') WHERE id='"+sqlText(TeacherNotes[0]["id"])+"'";
                 db.Execute(sql);
            }
            else
            {
                if (TeacherNotes.Count > 0)
                {
                    sql = "DELETE FROM notes WHERE id='" + sqlText(TeacherNotes[0]["id"]) + "'";
                    db.Execute(sql);
                }
            }
            this.Visibility = Visibility.Collapsed;
        }
      
        #region menubar actions
        /// <summary>
        /// Shows a filled star for a favourite and an outline otherwise. The click handler reads
        /// Icon back as the current state.
        /// </summary>
        private void setStarState(bool selected)
        {
            if (selected)
            {
                PopupStar.Icon = FontAwesome.WPF.FontAwesomeIcon.Star;
                PopupStar.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFBBD08")));
            }
            else
            {
                PopupStar.Icon = FontAwesome.WPF.FontAwesomeIcon.StarOutline;
                PopupStar.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#D8000000")));
            }
        }
        /// <summary>
        /// The icon is the only record of the favourite state here. An outline star inserts a
        /// favourites row; a filled star deletes all rows for this teacher and card. StarClick
        /// fires in both cases.
        /// </summary>
        private void bPopupStarBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String sql;
            if (PopupStar.Icon == FontAwesome.WPF.FontAwesomeIcon.StarOutline)
            {
                setStarState(true);
                sql = "INSERT INTO teacher_favorites (teacher_id, media_element_id) VALUES ('" + sqlText(TeacherID) + "', '" + sqlText(mCardID) + "')";
                db.Execute(sql);
            }
            else
            {
                setStarState(false);
                sql = "DELETE FROM teacher_favorites WHERE teacher_id='" + sqlText(TeacherID) + "' AND media_element_id='" + sqlText(mCardID) + "'";
                db.Execute(sql);
            }
            if (StarClick != null)
            {
                StarClick(this, new RoutedEventArgs());
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

       
        private void WbMainHTML_Initialized(object sender, EventArgs e)
        {

        }
    }
}
