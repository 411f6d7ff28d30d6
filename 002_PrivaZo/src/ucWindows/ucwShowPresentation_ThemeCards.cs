/*
 * Fills the slide panel wpSlides with media cards from one of three sources: a teacher's
 * favorites, a teacher folder with its subfolders, or a chapter with all its descendant chapters.
 * Each card's row is kept in allThemeCards, keyed by media_element_id. Once a running counter
 * passes 50, cheap ucMyBorder placeholders are added instead of full PresentationCard controls.
 * LazyLoadThemeCards runs on each vertical scroll and uses those rows to turn visible placeholders
 * into full cards and off-screen cards back into placeholders. Every card gets the same size: a
 * third of gSlides' width less 31, with height = width / 1.759259259259259.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using Conversive.PHPSerializationLibrary;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using TheArtOfDev.HtmlRenderer.WPF;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaktionslogik für ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// Builds a full card for every favorite of the current teacher, with no placeholder limit.
        /// Sizing example: if gSlides is 931 wide, each card is (931 - 31) / 3 = 300 wide and about
        /// 170.5 high.
        /// </summary>
        private void fillSlidesFromFavorites()
        {
            int uid = Convert.ToInt32(Globals.teacherID);
            // Stays a query, so it runs as a subquery inside favoriteElements below instead of
            // being loaded here.
            var favorites = Globals.dbcontext.teacher_favorites.AsNoTracking().Where(f => f.teacher_id == uid);
            double iMainSlideWidth = gSlides.ActualWidth - 31;
            double iMainSlideNewWidth = iMainSlideWidth / 3;
            double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;

            var favoriteElements =
                from me in Globals.dbcontext.media_elements.AsNoTracking()
                where (from f in favorites select f.media_element_id)
                    .Contains(me.id)
                orderby me.sort
                select me;

            foreach (media_elements el in favoriteElements)
            {
                // Newest version is the highest major, then the highest minor. First() throws if
                // an element has no version at all.
                var mev = Globals.dbcontext.media_element_versions.AsNoTracking()
                    .Where(mev1 => mev1.media_element_id == el.id)
                    .OrderByDescending(mev1 => mev1.major)
                    .ThenByDescending(mev1 => mev1.minor).First();

                PresentationCard iPC = new PresentationCard();
                BitmapImage myBitmapImage;
                // Preview paths that start with "modules" are relative to the application folder
                // and anything else is used as an absolute path.
                if (mev.preview_image_de.StartsWith("modules"))
                    myBitmapImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + mev.preview_image_de));
                else
                    myBitmapImage = new BitmapImage(new Uri(mev.preview_image_de));

                iPC.CardImage = myBitmapImage;

                iPC.Width = iMainSlideNewWidth;
                iPC.Height = iMainSlideNewHeight;

                iPC.isRedLineVisible = Visibility.Collapsed;
                iPC.isDownArrowVisible = Visibility.Collapsed;
                iPC.isCheckBoxVisible = Visibility.Collapsed;
                iPC.isImagesCircleVisible = Visibility.Collapsed;


                // imageURL is the file opened at full size: the element's own file, or else the
                // first entry of its serialized collection.
                string imageURL;
                if (mev.file_path_de != "")
                {
                    imageURL = mev.file_path_de;
                }
                else
                {
                    // collection_items_de holds a PHP-serialized array of tables. If the first
                    // parse fails, the string is repaired and parsed once more. A second failure
                    // here is not caught and leaves the method.
                    Serializer serializer = new Serializer();
                    ArrayList ht;
                    try
                    {
                        ht = (ArrayList) serializer.Deserialize(mev.collection_items_de);
                    }
                    catch
                    {
                        mev.collection_items_de = Globals.repairSerializedString(mev.collection_items_de);
                        ht = (ArrayList)serializer.Deserialize(mev.collection_items_de);
                    }

                    // Only the first collection entry's file_path becomes the card's main image.
                    Hashtable firstItem = (Hashtable) ht[0];
                    imageURL = firstItem["file_path"].ToString();
                }
                // Parses the collection again, this time to list every entry's image. If anything
                // fails, the images added so far stay and the card is still shown.
                if (mev.collection_items_de != "")
                {
                    try
                    {
                        ArrayList ht;
                        Serializer serializer = new Serializer();
                        try
                        {
                            ht = (ArrayList) serializer.Deserialize(mev.collection_items_de);
                        }
                        catch
                        {
                            mev.collection_items_de = Globals.repairSerializedString(mev.collection_items_de);
                            ht = (ArrayList) serializer.Deserialize(mev.collection_items_de);
                        }
                        for (int i = 0; i < ht.Count; i++)
                        {
                            Hashtable itm = (Hashtable) ht[i];
                            // Collection paths are always joined to the application folder,
                            // whatever form the preview path has.
                            iPC.imagesCollection.Add(AppDomain.CurrentDomain.BaseDirectory + "\\" +
                                                     itm["file_path"].ToString());
                        }
                    }
                    catch
                    {
                    }
                }



                // An element with neither a file nor a usable first collection entry shows the
                // bundled noimage.png.
                if (imageURL == "")
                    imageURL = AppDomain.CurrentDomain.BaseDirectory + "modules/noimage.png";
                else
                {
                    // Whether the application folder is prefixed depends on the preview path, not
                    // on imageURL itself.
                    if (mev.preview_image_de.StartsWith("modules"))
                        imageURL = AppDomain.CurrentDomain.BaseDirectory + imageURL;
                }

                iPC.fullImageURL = imageURL;

                iPC.cardID = mev.media_element_id;
                iPC.CardCaption = mev.title_de;
                // First() throws if the element's media_type_id matches no media type. A type
                // outside the five listed sets no flag.
                var dataType =
                    Globals.dbcontext.media_types.Where(mt => mt.id == el.media_type_id)
                        .First();
                if (dataType.type == "image")
                    iPC.cardIsImage = true;
                if (dataType.type == "video")
                    iPC.cardIsVideo = true;
                if (dataType.type == "pdf")
                    iPC.cardIsPdf = true;
                if (dataType.type == "file")
                    iPC.cardIsFile = true;
                if (dataType.type == "html")
                    iPC.cardIsHTML = true;

                // Wired here and detached by LazyLoadThemeCards when the card is swapped out, so a
                // removed card does not keep calling back.
                iPC.InfoButtonClick += PresentationCard_InfoButtonClick;
                wpSlides.Children.Add(iPC);

                // The row LazyLoadThemeCards rebuilds the card from once it scrolled out of view
                // and back in, with the values this card was made of.
                allThemeCards.Add(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["media_element_id"] = mev.media_element_id, ["media_type_id"] = el.media_type_id ?? "",
                    ["preview_image_de"] = mev.preview_image_de, ["title_de"] = mev.title_de ?? "",
                    ["file_path_" + Globals.langID] = mev.file_path_de ?? "", ["collection_items_" + Globals.langID] = mev.collection_items_de ?? ""
                });
            }

        }

        /// <summary>
        /// Shows one folder's media under a caption label, then does the same for each direct
        /// subfolder of that folder, depth first. Both branches below recurse, so a folder with no
        /// media of its own still shows its subfolders. The whole process exits if the modules
        /// folder is missing under the application folder.
        /// </summary>
        private void fillMainSlides(String id)
        {
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\modules"))
            {
                System.Windows.MessageBox.Show("Directory \"modules\" does not exists. Copy directory \"modules\" folder into " + AppDomain.CurrentDomain.BaseDirectory + " and try again", "Media not found",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }

            // Convert.ToInt16 throws an OverflowException for ids above 32767.
            int teacherID = Convert.ToInt16(Globals.teacherID);
            // A folder id has the form "folder" plus a number, e.g. "folder12" gives 12, used as
            // the parent id of its subfolders.
            int parentID = Convert.ToInt16(id.Replace("folder", ""));
            var folderList = Globals.dbcontext.teacher_folders
                .Where(f => f.parent_id == parentID && f.teacher_id == teacherID);
            String mainItem = "";
            double iMainSlideWidth = gSlides.ActualWidth - 31;
            double iMainSlideNewWidth = iMainSlideWidth / 3;
            double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;
            // folder1 to folder3 have fixed captions. Any other id takes its caption from the
            // teacher's folder row, and First() throws if no such row exists.
            switch (id)
            {
                case "folder1":
                    mainItem = "Eigene Medieninhalte";
                    break;
                case "folder2":
                    mainItem = "Weißwand";
                    break;
                case "folder3":
                    mainItem = "Magnettafel";
                    break;
                default:
                    int FolderID = Convert.ToInt16(id.Replace("folder", ""));

                    var folder = Globals.dbcontext.teacher_folders.Where(f => f.id == FolderID && f.teacher_id == teacherID)
                        .First();
                    mainItem = folder.folder_name;
                    break;
            }

            Label l = new Label();
            l.Width = gSlides.ActualWidth;
            l.Content = mainItem;
            wpSlides.Children.Add(l);

            // Example of the version number: 2.10 gives 2000010 and 2.9 gives 2000009, so minor is
            // compared as a number, not as text. This holds as long as minor stays below 1000000.
            string query;
            // Picks each media element's newest version by the highest major, then minor, compared
            // as numbers; the other columns come from the row SQLite chooses for that MAX. The
            // folder id is put into chapter_id, so folder media share the chapter_id column with
            // chapters.
            query = "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE  me.chapter_id = '" + id.Replace("'", "''") + "' AND is_published=1 AND me.teacher_id=" + teacherID + "  GROUP BY media_element_id  order by me.sort";
            List<Dictionary<string, string>> queryRows = db.Execute(query);

            if (queryRows.Count == 0)
            {
                // folderList is a query, so Count() and the loop each run it against the database.
                if (folderList.Count() > 0)
                {
                    foreach (var itm in folderList)
                        fillMainSlides("folder" + itm.id);
                }
            }
            else
            {
                for (int i=0; i < queryRows.Count;i++)
                {
                    Dictionary<string, string> card = queryRows[i];
                    // Every row is stored, including those shown as placeholders, so
                    // LazyLoadThemeCards can rebuild them later.
                    allThemeCards.Add(card);

                    PresentationCard iPC;
                    // mainMediaCounter is a field that is not reset here, so the limit counts
                    // cards across all folders of one recursive fill. It is compared before it is
                    // incremented, so the 51 cards counted 0 to 50 are full and later ones are
                    // placeholders.
                    if (mainMediaCounter++ > 50)
                    {
                        ucMyBorder uImage2 = getFakeThemeCard(card);
                        wpSlides.Children.Add(uImage2);
                    }
                    else
                    {
                        iPC = getThemeCard(card);
                        wpSlides.Children.Add(iPC);
                    }

                }

                if (folderList.Count() > 0)
                {
                    foreach (var item in folderList)
                        fillMainSlides("folder" + item.id);
                }
            }
        }

        /// <summary>
        /// Two passes over the panel. The first replaces every visible placeholder with a full card
        /// built from its stored row. The second replaces every full card that is no longer visible
        /// with a placeholder of the same size and id.
        /// </summary>
        private void LazyLoadThemeCards()
        {
            if (wpSlides == null)
                return;

            foreach (ucMyBorder uc in FindVisualChildren<ucMyBorder>(wpSlides))
            {
                if (!IsUserVisible(uc, svWPSlides))
                    continue;

                int ii = wpSlides.Children.IndexOf(uc);
                // The first stored row with a matching media_element_id is used. The placeholder
                // only carries the id.
                var card = allThemeCards.FirstOrDefault(element => element.ContainsKey("media_element_id") && element["media_element_id"] == uc.cardID);
                PresentationCard newCard = getThemeCard(card);
                wpSlides.Children.Remove(uc);
                wpSlides.Children.Insert(ii, newCard);
            }
            // Lays out the new cards so the visibility test in the second pass sees their real
            // positions.
            wpSlides.UpdateLayout();

            double iMainSlideWidth = gSlides.ActualWidth - 31;
            double iMainSlideNewWidth = iMainSlideWidth / 3;
            double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;

            foreach (PresentationCard card in FindVisualChildren<PresentationCard>(wpSlides))
            {
                // A negative width happens when gSlides is narrower than 31, for example before
                // layout. WPF rejects a negative Width, so no card is swapped then.
                if (IsUserVisible(card, svWPSlides) || iMainSlideWidth < 0)
                    continue;

                card.InfoButtonClick -= PresentationCard_InfoButtonClick;
                int ii = wpSlides.Children.IndexOf(card);
                ucMyBorder uImage = new UserControls.ucMyBorder();
                uImage.cardID = card.cardID;
                uImage.Width = iMainSlideNewWidth;
                uImage.Height = iMainSlideNewHeight;
                
                wpSlides.Children.Remove(card);
                wpSlides.Children.Insert(ii, uImage);
            }
            CardList.UpdateLayout();
            // Runs after all swaps so it sees the panel's current children.
            setSlidesClick();
        }

        private void SvWPSlides_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged also fires when the extent or viewport changes, for example while
            // cards are being added. Those events have a zero vertical change and do not trigger a
            // rebuild.
            if (e.VerticalChange != 0)
            {
                LazyLoadThemeCards();
            }
        }

        /// <summary>
        /// Builds a full card from a stored row. The row needs the keys preview_image_de,
        /// media_element_id, title_de and media_type_id, plus file_path_ and collection_items_
        /// suffixed with Globals.langID. A missing key throws KeyNotFoundException.
        /// </summary>
        private PresentationCard getThemeCard(Dictionary<string, string> card)
        {
            double iMainSlideWidth = gSlides.ActualWidth - 31;
            double iMainSlideNewWidth = iMainSlideWidth / 3;
            double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;

            PresentationCard iPC = new PresentationCard();
            BitmapImage myBitmapImage;
            if (card["preview_image_de"].StartsWith("modules"))
                myBitmapImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + card["preview_image_de"]));
            else
                myBitmapImage = new BitmapImage(new Uri(card["preview_image_de"]));

            iPC.CardImage = myBitmapImage;

            iPC.Width = iMainSlideNewWidth;
            iPC.Height = iMainSlideNewHeight;

            iPC.isRedLineVisible = Visibility.Collapsed;
            iPC.isDownArrowVisible = Visibility.Collapsed;
            iPC.isCheckBoxVisible = Visibility.Collapsed;
            iPC.isImagesCircleVisible = Visibility.Collapsed;



            string imageURL = card["file_path_" + Globals.langID];

            // When the first collection entry cannot be read, the URL falls back to empty and so
            // to noimage.png below. There is no repair attempt at this step.
            if (imageURL == "")
            {
                Serializer serializer = new Serializer();
                try
                {
                    ArrayList ht = (ArrayList)serializer.Deserialize(card["collection_items_" + Globals.langID]);
                    Hashtable firstItem = (Hashtable)ht[0];
                    imageURL = firstItem["file_path"].ToString();
                }
                catch
                {
                    imageURL = "";
                }
            }
            
            if (card["collection_items_" + Globals.langID] != "")
            {
                try
                {
                    ArrayList ht;
                    Serializer serializer = new Serializer();
                    try
                    {
                        ht = (ArrayList)serializer.Deserialize(card["collection_items_" + Globals.langID]);
                    }
                    catch
                    {
                        // The repaired string is written back into the row. Rows stored in
                        // allThemeCards are the same objects, so a later rebuild parses the
                        // repaired text directly.
                        card["collection_items_" + Globals.langID] = Globals.repairSerializedString(card["collection_items_" + Globals.langID]);
                        ht = (ArrayList)serializer.Deserialize(card["collection_items_" + Globals.langID]);
                    }

                    foreach (var collection_image in ht)
                    {
                        Hashtable itm = (Hashtable)collection_image;
                        iPC.imagesCollection.Add(AppDomain.CurrentDomain.BaseDirectory + "\\" +
                                                 itm["file_path"].ToString());
                    }                        
                }
                catch
                {
                }
            }


            if (imageURL == "")
                imageURL = AppDomain.CurrentDomain.BaseDirectory + "modules/noimage.png";
            else
            {
                if (card["preview_image_de"].StartsWith("modules"))
                    imageURL = $@"{AppDomain.CurrentDomain.BaseDirectory}{imageURL}";
            }

            iPC.fullImageURL = imageURL;

            iPC.cardID = card["media_element_id"];
            iPC.CardCaption = card["title_de"];
            // Media types come from the cached list lMediaTypes, not from the database. A type id
            // missing from the list is treated as an image.
            Dictionary<string, string> dataType =
                lMediaTypes.Find(d => d["id"] == card["media_type_id"]);

            if (dataType == null)
                iPC.cardIsImage = true;
            else
            {
                switch (dataType["type"])
                {
                    case "image":
                        iPC.cardIsImage = true;
                        break;
                    case "video":
                        iPC.cardIsVideo = true;
                        break;
                    case "pdf":
                        iPC.cardIsPdf = true;
                        break;
                    case "file":
                        iPC.cardIsFile = true;
                        break;
                    case "html":
                        iPC.cardIsHTML = true;
                        break;
                }
            }

            iPC.InfoButtonClick += PresentationCard_InfoButtonClick;
            return iPC;
        }

        /// <summary>
        /// Builds the lightweight placeholder: same size, id and media-type flag as a full card,
        /// but no image is loaded and no handler is wired. LazyLoadThemeCards later swaps it for a
        /// full card.
        /// </summary>
        ucMyBorder getFakeThemeCard(Dictionary<string, string> card)
        {
            double iMainSlideWidth = gSlides.ActualWidth - 31;
            double iMainSlideNewWidth = iMainSlideWidth / 3;
            double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;

            ucMyBorder uImage = new UserControls.ucMyBorder();
            uImage.cardID = card["media_element_id"];
            uImage.Width = iMainSlideNewWidth;
            uImage.Height = iMainSlideNewHeight;

            Dictionary<string, string> dataType = lMediaTypes.Find(d => d["id"] == card["media_type_id"]);

            if (dataType == null)
                uImage.isImage = true;
            else
            {
                switch (dataType["type"])
                {
                    case "image":
                        uImage.isImage = true;
                        break;
                    case "video":
                        uImage.isVideo = true;
                        break;
                    case "pdf":
                        uImage.isPdf = true;
                        break;
                    case "file":
                        uImage.isFile = true;
                        break;
                    case "html":
                        uImage.isHTML = true;
                        break;
                }
            }

            return uImage;
        }


        /// <summary>
        /// Adds every visible, active, non-user-created descendant of chapter id to
        /// selectedChapters in pre-order: each child, then its own descendants, then the next
        /// child.
        /// </summary>
        private void FillSelectedChapters(String id)
        {
            // parts splits sort_long at its dots, e.g. "1.10.2" gives "1", "10", "2" with idx 1 to
            // 3. The idx 0 seed row is dropped. norm pads each part to ten digits, giving
            // "0000000001.0000000010.0000000002", so text order equals numeric order and "1.10"
            // sorts after "1.9". A chapter whose sort_long is NULL yields no parts and is dropped
            // by the join.
            string query =
                $@"WITH RECURSIVE filtered AS (
                   SELECT * FROM chapters
                   WHERE parent_id='{id.Replace("'", "''")}' 
                     AND is_hidden=0 
                     AND (is_deactivated=0 OR is_deactivated IS NULL)
                     AND is_created_by_user=0
                     ),
                parts(id, rest, part, idx) AS (
                  SELECT id, sort_long || '.', '', 0 FROM filtered
                  UNION ALL
                  SELECT id,
                         substr(rest, instr(rest, '.') + 1),
                         substr(rest, 1, instr(rest, '.') - 1),
                         idx + 1
                  FROM parts
                  WHERE rest <> ''
                ),
                norm AS (
                  SELECT id,
                         group_concat(printf('%010d', CAST(part AS INTEGER)), '.' ORDER BY idx) AS sort_key
                  FROM parts
                  WHERE idx > 0
                  GROUP BY id
                )
                SELECT f.* FROM filtered f
                JOIN norm n ON n.id = f.id
                ORDER BY f.sort, n.sort_key";

            List<Dictionary<string, string>> chapters = db.Execute(query);
            foreach (Dictionary<string, string> item in chapters)
            {
                selectedChapters.Add(item);
                FillSelectedChapters(item["id"]);
            }
        }

        /// <summary>
        /// Rebuilds the panel for one chapter and all its descendants, with a caption label before
        /// each chapter that has media. Any exception, including a chapter that is hidden,
        /// deactivated or missing, is logged and leaves the panel partly filled or empty.
        /// </summary>
        private void fillSlides(String chapterID, bool byType)
        {
            if (wpSlides == null)
                return;

            // All three collections are cleared first, since each fill appends to them.
            wpSlides.Children.Clear();
            allThemeCards.Clear();
            selectedChapters.Clear();
            try
            {
                string query =
                    $@"WITH RECURSIVE filtered AS (
                       SELECT * FROM chapters
                       WHERE id='{chapterID.Replace("'", "''")}' 
                         AND is_hidden=0 
                         AND (is_deactivated=0 OR is_deactivated IS NULL)
                         AND is_created_by_user=0
                         ),
                    parts(id, rest, part, idx) AS (
                      SELECT id, sort_long || '.', '', 0 FROM filtered
                      UNION ALL
                      SELECT id,
                             substr(rest, instr(rest, '.') + 1),
                             substr(rest, 1, instr(rest, '.') - 1),
                             idx + 1
                      FROM parts
                      WHERE rest <> ''
                    ),
                    norm AS (
                      SELECT id,
                             group_concat(printf('%010d', CAST(part AS INTEGER)), '.' ORDER BY idx) AS sort_key
                      FROM parts
                      WHERE idx > 0
                      GROUP BY id
                    )
                    SELECT f.* FROM filtered f
                    JOIN norm n ON n.id = f.id
                    ORDER BY f.sort, n.sort_key";

                List<Dictionary<string, string>> chapters = db.Execute(query);

                // The chapter itself comes first, then its descendants from the recursive call.
                // chapters[0] throws when the query above returned nothing.
                selectedChapters.Add(chapters[0]);
                FillSelectedChapters(chapterID);
                svWPSlides.ScrollToTop();

                double iMainSlideWidth = gSlides.ActualWidth - 31;
                double iMainSlideNewWidth = iMainSlideWidth / 3;
                double iMainSlideNewHeight = iMainSlideNewWidth / 1.759259259259259;


                // iElementCounter runs across all chapters, so the limit of 51 full cards applies
                // to the whole view, not per chapter.
                for (int iElementCounter = 0, k = 0; k < selectedChapters.Count; k++)
                {
                    Dictionary<string, string> chapter = selectedChapters[k];
                    query =
                                "SELECT mev.*, MAX(CAST(major AS integer) * 1000000 + CAST(minor AS integer)) AS Version, me.chapter_id FROM media_element_versions AS mev INNER JOIN media_elements AS me ON me.id=mev.media_element_id WHERE  me.chapter_id = '" + chapter["id"].Replace("'", "''") + "' AND is_published=1 AND me.is_queued_for_deletion=0 AND (me.is_deactivated=0 OR me.is_deactivated IS NULL) AND me.is_deleted=0 AND me.is_hidden=0 AND me.is_queued_for_creation=0  GROUP BY media_element_id  order by me.sort";
                    List<Dictionary<string, string>> rows = db.Execute(query);

                    if (rows.Count > 0)
                    {
                        Label l = new Label();
                        l.Width = gSlides.ActualWidth;
                        l.Content = chapter["sort_long"] + " " + chapter["title_de"];
                        wpSlides.Children.Add(l);
                    }
                    foreach (var row in rows)
                    {
                        // Every row is stored, including those skipped by the file check below.
                        allThemeCards.Add(row);
                    }

                    foreach(var row in rows)
                    {
                        // Absolute preview paths must exist on disk, or the element is left out.
                        // Paths under modules are not checked. Skipped rows do not count toward
                        // the limit.
                        if (!row["preview_image_de"].StartsWith("modules") &&
                            !(File.Exists(row["preview_image_de"])))
                            continue;

                        PresentationCard iPC;
                        if (iElementCounter++ > 50)
                        {
                            var uImage2 = getFakeThemeCard(row);
                            wpSlides.Children.Add(uImage2);
                        }
                        else
                        {
                            iPC = getThemeCard(row);
                            wpSlides.Children.Add(iPC);
                        }

                    }
                }

                wpSlides.UpdateLayout();
                setSlidesClick();
            }
            catch (Exception err)
            {
                Globals.SaveErrorToFile(err);
            }
        }

        /// <summary>
        /// Returns two flags. The first is true if isPrimary is "1" or some version names id as its
        /// related_primary_id. The second is true only in that second case. Examples: "1" with no
        /// related rows gives {true, false}, and "0" with one related row gives {true, true}.
        /// </summary>
        private bool[] elementIsPrimary(string isPrimary, String id)
        {
            bool[] result = new bool[2] { false, false };
            // short.Parse throws on a non-numeric value. An empty string is read as not primary.
            if (isPrimary != "" && short.Parse(isPrimary) == 1)
                result[0] = true;

            string query = "SELECT * FROM media_element_versions WHERE related_primary_id='" + id.Replace("'", "''") + "'";
            List<Dictionary<string, string>> list = db.Execute(query);
            if (list.Count > 0)
            {
                result[0] = true;
                result[1] = true;
            }
            return result;
        }


        /// <summary>
        /// Shows the teacher's note and the cheat sheet texts of the newest published version of
        /// cardID. Any failure, such as no published version, is logged and leaves the cheat sheet
        /// controls as they were.
        /// </summary>
        private void fillNotesAndCheatSheet(string cardID)
        {
            try
            {
                string query = "SELECT * FROM notes WHERE media_element_id='" + cardID.Replace("'", "''") + "' AND teacher_id=" + teacherID;
                List<Dictionary<string, string>> result = db.Execute(query);

                // Cleared first, so a card without a note does not keep the previous card's note.
                H1Text.Text = "";
                if (result.Count > 0)
                {
                    H1Text.Text = result[0]["text"];
                }

                query = "SELECT * FROM media_element_versions WHERE media_element_id='" + cardID.Replace("'", "''") + "' AND is_published=1 ORDER BY major DESC, minor DESC LIMIT 0,1";
                List<Dictionary<string, string>> versions = db.Execute(query);

                txtH2Text = versions[0]["cheat_sheet_de"];
                H2Text.Text = "";
                // Example: if NoteFontSizeLong cannot be parsed, 13 is used, and the text is
                // wrapped as <p style='font-size:13px'>…</p> for the HTML view.
                try
                {
                    iH2TextFontSize = int.Parse(Globals.NoteFontSizeLong);
                }
                catch
                {
                    iH2TextFontSize = 13;
                }
                H2Text.Text = String.Format("<p style='font-size:{0}px'>{1}</p>", iH2TextFontSize, versions[0]["cheat_sheet_de"]);
                tbCheetSheet.Text = "";
                // An empty short cheat sheet shows the fixed text "Keine Spickzettel".
                tbCheetSheet.Text = versions[0]["cheat_sheet_short_de"] != "" ? versions[0]["cheat_sheet_short_de"] : "Keine Spickzettel";
            }
            catch (Exception err)
            {
                Globals.SaveErrorToFile(err);
            }
        }
    }
}
