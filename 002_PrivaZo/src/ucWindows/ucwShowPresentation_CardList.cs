/*
 * Sets up the presentation view when it first loads, and keeps its card strip, slide grid and
 * drawing canvas sized as the window changes. On load it starts a socket listener whose messages
 * are decoded as images and shown in the main view. It restores the teacher's saved panel sizes
 * and wires the save-lesson dialogs, which write the presentation and its card order into the
 * database. Resize handlers scale the canvas children and the cards, which keep a fixed
 * width-to-height ratio. fillCardList builds the card strip, with real cards for the first eleven
 * selected cards and light placeholders for the rest, then activates and centers the current card.
 */
using CefSharp.Wpf;
using EzSockets;
using FontAwesome.WPF;
using PrivaZo;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using PrivaZo.ucWindows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using Timer = System.Timers.Timer;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaction logic for ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself first, because WPF raises Loaded each time the control
            // re-enters the visual tree; without this, the listener, timer and dialog handlers
            // would be created again on every reload.
            this.Loaded -= Window_Loaded;

            // A pushed image may take up to 64 MB; a longer message closes the sender's connection.
            EzSocket.MaxMessageSize = 64 * 1024 * 1024;
            // Every message read from any connection is taken as the bytes of one image; there is
            // no message type or header.
            ezSocketServer = new EzSocketListener(new EzEventsListener
            {
                OnNewConnectionHandler = (EzSocket socket) =>
                {
                    System.Console.WriteLine("Connected!");
                    // Reading starts for each connection as it arrives, so that its messages reach
                    // OnMessageReadHandler.
                    socket.StartReadingMessages();
                },
                OnConnectionClosedHandler = (EzSocket socket) =>
                {
                    System.Console.WriteLine("Connection Closed!");
                },
                OnMessageReadHandler = (EzSocket socket, byte[] data) =>
                {
                    // Socket callbacks do not run on the UI thread, and WPF controls may only be
                    // touched there. Invoke marshals the update and blocks the socket thread until
                    // the image is shown.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        wbMainHTML.Visibility = Visibility.Collapsed;
                        bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Collapsed;

                        // The video is stopped, not just hidden, so its sound does not go on
                        // behind the pushed image.
                        meVideoPlayer.Stop();
                        svMainImage.Visibility = MainImage.Visibility = Visibility.Visible;
                        BitmapImage pushedImage = LoadImage(data);
                        MainImage.Source = pushedImage;
                        // signalOwner is set before externalImage, so anything reacting to the
                        // externalImage change already sees "main".
                        dataContext.signalOwner = "main";
                        dataContext.externalImage = pushedImage;
                    }));
                },
                OnMessageSendHandler = (EzSocket socket, byte[] data) =>
                {
                    System.Console.WriteLine("Sent message!");
                },
                OnExceptionHandler = (EzSocket socket, Exception ex) =>
                {
                    System.Console.WriteLine("Error! " + ex.ToString());
                    // Every exception, of any kind, is logged to the console and answered with
                    // ForceExit.
                    return ExceptionHandlerResponse.ForceExit;
                }
            });
            // ListenAsync is not awaited, so the rest of the setup runs while the listener starts.
            ezSocketServer.ListenAsync(8080);

            isPresentationChanged = false;

            this.DataContext = new DC_Canvas();

            meVideoPlayer.LoadedBehavior = MediaState.Manual;

            SaveMainImage.OkClick += SaveMainImageClick;
            setSlidesClick();

            if (dataContext != null)
            {
                dataContext.stackPanel = CardList;
                dataContext.PropertyChanged += dataContext_PropertyChanged;

                // The main-image size is taken from the canvas as it is now;
                // DrawCanvas_SizeChanged replaces it whenever the canvas is resized.
                dataContext.miMainScreen = new MainImageSizes(
                    drawCanvas.ActualWidth,
                    drawCanvas.ActualHeight
                    );
            }

            // A DispatcherTimer ticks on the UI thread, so videoTimer_Tick can touch controls
            // directly; it fires every half second.
            videoTimer = new DispatcherTimer();
            videoTimer.Interval = TimeSpan.FromSeconds(0.5);
            videoTimer.Tick += videoTimer_Tick;
            videoTimer.Start();

            setBottomSplitterMax();

            // Convert.ToInt16 throws OverflowException for an ID above 32767 or below -32768,
            // before the value is widened to int.
            int teacherIDInt = Convert.ToInt16(Globals.teacherID);

            // A teacher without a settings row gets one with the defaults, as at log-in.
            teacher_settings = Globals.dbcontext.teacher_settings.Where(ts => ts.teacher_id == teacherIDInt).FirstOrDefault()
                ?? Globals.dbcontext.teacher_settings.Add(new teacher_settings { teacher_id = teacherIDInt });

            // A stored width of 0 means none was saved, so the default leftPanelStartWidth stays.
            if (teacher_settings.sp_leftpanel_width != 0)
            {
                leftPanelStartWidth = teacher_settings.sp_leftpanel_width;
            }

            svCardList.SizeChanged += SvCardList_SizeChanged;
            gSlides.SizeChanged += GSlides_SizeChanged;

            if (teacher_settings.sp_bottompanel_height != 0)
            {
                // Only the row height is set here; cards and slides are resized once layout has
                // used it.
                rdBottomSlider.Height = new GridLength(teacher_settings.sp_bottompanel_height);

                // The 50 ms wait and BeginInvoke let layout apply the new row height first, so
                // changeCardsHeight and changeSizeSlides read the updated sizes.
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(50);
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        changeCardsHeight();
                        // Same half-width limit that WShowPresentation_SizeChanged keeps up to
                        // date.
                        PanelsContainer.MaxWidth = this.ActualWidth / 2;

                        changeSizeSlides();
                    }));
                });
            }

            drawCanvas.SizeChanged += DrawCanvas_SizeChanged;

            // "No" leaves without saving: it returns to the builder, empties the card strip and
            // closes the second presentation window if it is open.
            ConfirmSaveLesson.NegativeClick += (object sender2, RoutedEventArgs e2) =>
            {
                this.RaiseEvent(new NavigateEventArgs("CreatePresentation"));
                Globals.windowMainScreen.createPresentation.refillPresentationSource();
                ConfirmSaveLesson.Visibility = Visibility.Hidden;
                CardList.Children.Clear();

                if (Globals.windowShowPresentation2 != null)
                {
                    Globals.windowShowPresentation2.Close();
                    Globals.windowShowPresentation2 = null;
                }
            };

            ConfirmSaveLesson.PositiveClick += (object sender2, RoutedEventArgs e2) =>
            {
                ConfirmSaveLesson.Visibility = Visibility.Collapsed;
                int cont = 0;
                // With no loaded presentation the lesson is new, so a name is asked for first; a
                // loaded one is overwritten in the else branch.
                if (Globals.loadedPresentationID == null)
                {
                    SavePresentation.Visibility = Visibility.Visible;
                    // The previous handlers are removed before new ones are added. The lambdas are
                    // stored in fields so that repeated confirmations do not stack handlers on the
                    // dialog.
                    SavePresentation.OkClick -= savePresentationOkClick;
                    SavePresentation.CancelClick -= savePresentationCancelClick;
                    SavePresentation.OkClick += savePresentationOkClick = (object sender1, RoutedEventArgs e1) =>
                    {
                        // When windowValue equals "bild" nothing is written, and only the
                        // navigation below runs.
                        if (SavePresentation.windowValue != "bild")
                        {
                            List<Dictionary<string, string>> chapterRow = db.Execute("SELECT * FROM chapters WHERE id='" + Globals.selectedChapterID + "'");
                            // A lesson that is no module's (own media) keeps "MainMedia", as the builder saves it.
                            string moduleID = chapterRow.Count > 0 ? chapterRow[0]["module_id"] : "MainMedia";

                            // The new ID is the largest existing ID plus one. For example, a
                            // maximum of 41 gives 42; an empty table yields "" here, which is read
                            // as 0, giving 1.
                            List<Dictionary<string, string>> presentationRow = db.Execute("SELECT MAX(id) AS maxid FROM presentations");
                            if (presentationRow[0]["maxid"] == "") presentationRow[0]["maxid"] = "0";
                            int presentationID = int.Parse(presentationRow[0]["maxid"]);
                            presentationID = presentationID + 1;

                            // Single quotes are doubled so the name stays inside its SQL literal;
                            // for example, O'Neil becomes O''Neil.
                            string presentationName = (SavePresentation.windowValue ?? "").Replace("'", "''");
                            string sql = "INSERT INTO presentations (id, teacher_id, name, module_id, is_temporary, created_at, updated_at)" +
                                "VALUES (" + presentationID.ToString() + ", " + Globals.teacherID + ", '" + presentationName + "', '" + moduleID + "', 0, datetime('now'), datetime('now'))";
                            db.Execute(sql);

                            cont = 0;
                            // Children are read in strip order, so sort follows what the teacher
                            // sees. Placeholders carry a cardID too, so cards not yet lazily
                            // loaded are saved as well.
                            foreach (var cc in CardList.Children)
                            {
                                string idCard;
                                if (cc.GetType().Name == "ucMyBorder")
                                    idCard = (cc as ucMyBorder).cardID;
                                else if (cc.GetType().Name == "PresentationCard")
                                    idCard = (cc as PresentationCard).cardID;
                                else
                                    continue;

                                // sort is 1-based and counts only saved cards, so skipped children
                                // leave no gap; the third card gets sort 3.
                                db.Execute("INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" + presentationID.ToString() + ", '" + (idCard ?? "").Replace("'", "''") + "', " + (cont + 1).ToString() + ")");

                                cont++;
                            }

                            // windowValue is cleared so the name box opens empty next time. The
                            // two menus are refilled so the new presentation shows up in them.
                            SavePresentation.windowValue = "";
                            Globals.windowMainScreen.mainWindow.fillSavedPresentations();
                            Globals.windowMainScreen.createPresentation.fillLoadMenuItemSubitems();
                        }

                        this.RaiseEvent(new NavigateEventArgs("CreatePresentation"));
                        Globals.windowMainScreen.createPresentation.refillPresentationSource();
                        ConfirmSaveLesson.Visibility = Visibility.Collapsed;
                        SavePresentation.Visibility = Visibility.Collapsed;
                        CardList.Children.Clear();

                        if (Globals.windowShowPresentation2 != null)
                        {
                            Globals.windowShowPresentation2.Close();
                            Globals.windowShowPresentation2 = null;
                        }
                    };

                    // Cancelling the name dialog leaves without writing anything, as the negative
                    // button does.
                    SavePresentation.CancelClick += savePresentationCancelClick = (object sender1, RoutedEventArgs e1) =>
                    {
                        this.RaiseEvent(new NavigateEventArgs("CreatePresentation"));
                        if (Globals.windowShowPresentation2 != null)
                        {
                            Globals.windowShowPresentation2.Close();
                            Globals.windowShowPresentation2 = null;
                        }
                        Globals.windowMainScreen.createPresentation.refillPresentationSource();
                        ConfirmSaveLesson.Visibility = Visibility.Collapsed;
                        SavePresentation.Visibility = Visibility.Collapsed;
                        CardList.Children.Clear();
                    };
                }
                else
                {

                    // All media rows are deleted and written again, so removed cards disappear and
                    // the new order replaces the old one.
                    db.Execute("DELETE FROM presentation_media WHERE presentation_id=" + Globals.loadedPresentationID);

                    cont = 0;
                    foreach (var cc in CardList.Children)
                    {
                        string idCard;
                        if (cc.GetType().Name == "ucMyBorder")
                            idCard = (cc as ucMyBorder).cardID;
                        else if (cc.GetType().Name == "PresentationCard")
                            idCard = (cc as PresentationCard).cardID;
                        else
                            continue;

                        db.Execute("INSERT INTO presentation_media (presentation_id, media_element_id, sort) VALUES (" + Globals.loadedPresentationID.ToString() + ", '" + (idCard ?? "").Replace("'", "''") + "', " + (cont + 1).ToString() + ")");

                        cont++;
                    }

                    this.RaiseEvent(new NavigateEventArgs("CreatePresentation"));
                    Globals.windowMainScreen.createPresentation.refillPresentationSource();
                    ConfirmSaveLesson.Visibility = Visibility.Collapsed;
                    SavePresentation.Visibility = Visibility.Collapsed;
                    CardList.Children.Clear();
                }
            };

            Globals.setControlPosition(VideoControls);
        }
        /// <summary>
        /// Children are scaled against the old size before miMainScreen is replaced with the new
        /// canvas size.
        /// </summary>
        private void DrawCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resizeCanvasChilds(e.PreviousSize, e.NewSize);
            if (dataContext != null)
                dataContext.miMainScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
        }

        private void WShowPresentation_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PanelsContainer.MaxWidth = this.ActualWidth / 2;
        }
        private void GSlides_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            changeSizeSlides();
        }
        /// <summary>
        /// Each child's size and position are multiplied by the new-to-old ratio per axis. With an
        /// old size of 0, double division gives Infinity, or NaN if the new size is 0 as well.
        /// </summary>
        private void resizeCanvasChilds(Size oldSize, Size newSize)
        {
            double oldWidth = oldSize.Width;
            double oldHeight = oldSize.Height;

            double newWidth = newSize.Width;
            double newHeight = newSize.Height;

            double multiplicationValueWidth = newWidth / oldWidth;
            double multiplicationValueHeight = newHeight / oldHeight;

            // The loop runs over a copy, because images are removed from drawCanvas.Children and
            // wrappers added inside it; changing the live collection while enumerating it would
            // throw.
            foreach (UIElement ac in drawCanvas.Children.Cast<UIElement>().ToList())
            {
                try
                {
                    // A bare Image is moved into a ContentControl at the same position and size,
                    // so later resizes scale the wrapper's Width and Height.
                    if (ac.GetType() == typeof(Image))
                    {
                        Image image = (Image)ac;
                        // Creates a ContentControl to fix the messed positions
                        ContentControl wrapper = new ContentControl();
                        wrapper.Width = image.Width;
                        wrapper.Height = image.Height;
                        Canvas.SetTop(wrapper, Canvas.GetTop(image));
                        Canvas.SetLeft(wrapper, Canvas.GetLeft(image));
                        drawCanvas.Children.Remove(image);
                        // The image ignores hit tests so clicks reach the wrapper, and NaN sizes
                        // with Stretch.Fill make it fill the wrapper.
                        image.IsHitTestVisible = false;
                        image.Width = double.NaN;
                        image.Height = double.NaN;
                        image.Stretch = System.Windows.Media.Stretch.Fill;
                        wrapper.Content = image;
                        wrapper.Name = "uc_" + image.Name;

                        drawCanvas.Children.Add(wrapper);
                    }
                    // Example: canvas width going from 800 to 1200 gives a ratio of 1.5, so a path
                    // at left 100 and width 200 moves to left 150 with width 300.
                    if (ac.GetType() == typeof(Path)) // Resize the scaled lines and shadow
                    {
                        Path path = ac as Path;
                        path.Width = path.Width * multiplicationValueWidth;
                        path.Height = path.Height * multiplicationValueHeight;

                        double oldTop = Canvas.GetTop(ac);
                        double oldLeft = Canvas.GetLeft(ac);
                        Canvas.SetTop(ac, oldTop * multiplicationValueHeight);
                        Canvas.SetLeft(ac, oldLeft * multiplicationValueWidth);
                    }
                    else
                    {
                        // Any child that is not a Path is handled as a ContentControl. For one
                        // that is neither, cc is null and the exception is caught below.
                        ContentControl cc = ac as ContentControl;

                        cc.Width = cc.Width * multiplicationValueWidth;
                        cc.Height = cc.Height * multiplicationValueHeight;

                        double oldTop = Canvas.GetTop(ac);
                        double oldLeft = Canvas.GetLeft(ac);
                        Canvas.SetTop(ac, (oldTop * multiplicationValueHeight));
                        Canvas.SetLeft(ac, (oldLeft * multiplicationValueWidth));
                    }
                }
                catch (Exception e)
                {
                    // Each child has its own try, so one failing child is logged and the rest are
                    // still scaled.
                    Globals.SaveErrorToFile(e);
                }
            }
        }
        private void SvCardList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            changeCardsHeight();
        }
        private void Window_StateChanged(object sender, EventArgs e)
        {
            setBottomSplitterMax();

            LazyLoadPresentationCard();
            LazyLoadThemeCards();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            setBottomSplitterMax();

            LazyLoadPresentationCard();
            LazyLoadThemeCards();
        }

        /// <summary>
        /// The bottom panel may grow until it leaves 90 px below the top of drwSave. For example, a
        /// height of 900 with drwSave at Y 700 gives 110; a result of 0 or less falls back to 100.
        /// </summary>
        private void setBottomSplitterMax()
        {
            Point p1 = drwSave.TranslatePoint(new Point(), MainGrid);

            double max = this.ActualHeight - (p1.Y + 90);
            max = max <= 0 ? 100 : max;

            rdBottomSlider.MaxHeight = max;
        }

        private void changeSizeSlides()
        {
            // A width of 0 means the panel has not been laid out yet, so there is nothing to size
            // against.
            if (PanelsContainer.ActualWidth == 0) return;

            // Only the panel on screen is resized: the search results while gSearchSlides is
            // visible, otherwise the full slide list.
            WrapPanel currentWrapPanel = gSearchSlides.Visibility == Visibility.Visible ? wpSearchSlides : wpSlides;

            var availableSize = gSlides.ActualWidth - 31;

            if (availableSize < 0) return;

            // Three cards per row after 31 px is held back. For example, a 631 px grid gives 600 /
            // 3 = 200 wide and 200 / 1.759259... ≈ 113.7 high.
            var cardWidth = availableSize / 3d;
            var cardHeight = cardWidth / 1.759259259259259d;

            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(currentWrapPanel))
            {
                pc.Width = cardWidth;
                pc.Height = cardHeight;
            }
        }

        private void changeCardsHeight()
        {
            foreach (PresentationCard pc in FindVisualChildren<PresentationCard>(CardList))
            {
                pc.Height = CardList.Height - 20;
                // The width comes from ActualHeight, the last rendered height, not from the Height
                // set just above.
                pc.Width = pc.ActualHeight * 1.759259259259259d;
            }
        }
        private pCard copyPresentationCardToPCard(ref PresentationCard pc)
        {
            pCard cardTmp = new pCard();

            cardTmp.cardID = pc.cardID;
            cardTmp.soundFilePath = pc.soundFileURI;
            cardTmp.idToJump = pc.idToJump;
            cardTmp.imagePath = pc.CardImage.ToString();
            cardTmp.fullImagePath = pc.fullImageURL;
            cardTmp.imagesCollection = pc.imagesCollection;
            cardTmp.isImagesCircleVisible = pc.isImagesCircleVisible;
            cardTmp.isSmallRedLineVisible = pc.isSmallRedLineVisible;

            // If more than one flag is set, the last matching check wins (html over file over pdf,
            // and so on). If none is set, cardType keeps its default.
            if (pc.cardIsImage) cardTmp.cardType = "image";
            if (pc.cardIsVideo) cardTmp.cardType = "video";
            if (pc.cardIsPdf) cardTmp.cardType = "pdf";
            if (pc.cardIsFile) cardTmp.cardType = "file";
            if (pc.cardIsHTML) cardTmp.cardType = "html";

            return cardTmp;
        }
        /// <summary>
        /// Builds a strip card from a pCard. A bad image path shows the path in a message box and
        /// leaves the card without an image, and a null collection becomes an empty ArrayList.
        /// </summary>
        private PresentationCard getPresentationCard(pCard card)
        {
            PresentationCard pc = new PresentationCard();
            pc.cardID = card.cardID;
            pc.soundFileURI = card.soundFilePath;
            pc.idToJump = card.idToJump;
            pc.isScrollable = card.isScrollable;

            try
            {
                pc.CardImage = new BitmapImage(new Uri(card.imagePath));
            }
            catch (Exception)
            {
                MessageBox.Show(card.imagePath);
            }

            pc.fullImageURL = card.fullImagePath;
            pc.imagesCollection = card.imagesCollection == null ? new ArrayList() : card.imagesCollection;

            pc.Margin = new Thickness(5, 12, 5, 10);

            pc.isCheckBoxVisible = Visibility.Collapsed;
            pc.isDownArrowVisible = Visibility.Collapsed;
            pc.isRedLineVisible = Visibility.Collapsed;
            pc.isImagesCircleVisible = card.isImagesCircleVisible;
            pc.isInfoButtonVisible = true;
            pc.isInfoButtonAlwaysVisible = true;
            pc.isDeleteFromPresentationVisible = Visibility.Visible;
            pc.isSmallRedLineVisible = card.isSmallRedLineVisible;

            pc.InfoButtonClick += PresentationCard_InfoButtonClick;
            pc.DeleteFromShowPresentation += PresentationCard_DefFromButtonClick;

            if (card.cardType == "image") pc.cardIsImage = true;
            if (card.cardType == "video") pc.cardIsVideo = true;
            if (card.cardType == "pdf") pc.cardIsPdf = true;
            if (card.cardType == "file") pc.cardIsFile = true;
            if (card.cardType == "html") pc.cardIsHTML = true;

            // Cards are sized from the strip's rendered height less 24 px, with the same width
            // ratio used elsewhere; getFakeCard uses the same size and margin.
            pc.Height = CardList.ActualHeight - 24;
            pc.Width = pc.Height * 1.759259259259259d;

            pc.SwitchSeconds = card.SwitchSeconds;
            // Only cards with a positive switch interval listen for collection changes.
            if (card.SwitchSeconds > 0)
                pc.CollectionPointerChanged += PresentationCard_CollectionPointerChanged;

            return pc;
        }

        private void PresentationCard_CollectionPointerChanged(object sender, EventArgs e)
        {
            PresentationCard pc = sender as PresentationCard;

            PresentationCard pcToJump = pc.Clone();

            showViewZone(ref pc);

            dataContext.signalOwner = "main";
            dataContext.jumpTo = pcToJump;
        }

        /// <summary>
        /// A placeholder has the same size and margin as a real card, so strip width and scroll
        /// offsets match. It keeps only cardID; the full pCard stays in dCardList under that ID.
        /// </summary>
        private ucMyBorder getFakeCard(string cardID)
        {
            ucMyBorder fakeCard = new ucMyBorder();
            fakeCard.cardID = cardID;
            fakeCard.Height = CardList.ActualHeight - 24;
            fakeCard.Width = fakeCard.Height * 1.759259259259259d;
            fakeCard.Margin = new Thickness(5, 12, 5, 10);

            return fakeCard;
        }

        /// <summary>
        /// Rebuilds the strip from the selected cards only. Duplicate cardIDs each get a strip
        /// entry, but dCardList keeps the first pCard for that ID.
        /// </summary>
        public void fillCardList(List<pCard> selectedCards)
        {
            CardList.Children.Clear();
            svCardList.ScrollToHorizontalOffset(0);
            dCardList.Clear();

            int cont = 0;
            foreach (pCard pc in selectedCards)
            {
                if (pc.isSelected == false)
                    continue;

                if (!dCardList.ContainsKey(pc.cardID))
                    dCardList.Add(pc.cardID, pc);

                //Faz o lazy-load para exibir apenas os primeiros cards na slide, o restante é fake
                if (cont > 10)
                {
                    ucMyBorder fakeCard = getFakeCard(pc.cardID);
                    CardList.Children.Add(fakeCard);
                    continue;
                }
                else
                {
                    PresentationCard pres = getPresentationCard(pc);
                    CardList.Children.Add(pres);
                    cont++;
                }
            }

            //Reset the width of the stackpanel
            CardList.Width = 100;
            // Setting a fixed width and then NaN makes the panel measure itself again, so its
            // automatic width shrinks to the new content.
            CardList.Width = double.NaN;
            CardList.UpdateLayout();

            gProgress.Visibility = Visibility.Collapsed;
            parent.WindowState = WindowState.Maximized;

            Globals.lCards.Clear();
            Globals.lCardsSelectedID = -1;

            fillCategoryCardContainer();

            // With no card in the list there is none to activate.
            if (CardList.Children.Count == 0)
                return;

            // cardCurrentActiveIndex is used as it stands and must be a valid index into the
            // rebuilt strip.
            UIElement uiThumbnailActive = CardList.Children[cardCurrentActiveIndex];

            // If the active position holds a placeholder, a real card is built from dCardList and
            // put in the same slot, so the cast below finds a PresentationCard.
            if (uiThumbnailActive.GetType() == typeof(ucMyBorder))
            {
                ucMyBorder myBorderSelected = (uiThumbnailActive as ucMyBorder);
                PresentationCard pc2Fill = getPresentationCard(dCardList[myBorderSelected.cardID]);
                CardList.Children.Remove(uiThumbnailActive);

                CardList.Children.Insert(cardCurrentActiveIndex, pc2Fill);
            }

            PresentationCard activeCard = CardList.Children[cardCurrentActiveIndex] as PresentationCard;

            activeCard.setActive();
            showViewZone(ref activeCard);
            fillNotesAndCheatSheet(activeCard.cardID);
            drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));
            setSlidesClick();

            foreach (PresentationCard ac in FindVisualChildren<PresentationCard>(CardList))
            {
                ac.InfoButtonClick += PresentationCard_InfoButtonClick;
                ac.MouseLeftButtonUp += PresentationCard_Click;
            }

            // The DataContext is recreated if it is missing, so the stackPanel assignment below
            // has a target.
            if (dataContext == null)
                this.DataContext = new DC_Canvas();

            dataContext.stackPanel = CardList;

            isPresentationChanged = false;

            gProgress.Visibility = Visibility.Collapsed;

            // Centering is delayed by 10 ms so it runs after the rebuilt strip is laid out. The
            // delegate marshals to the UI thread, so it works whichever thread setTimeout calls it
            // on.
            Action centerActiveCard = delegate ()
            {
                this.Dispatcher.Invoke(() =>
                {
                    centerCardInCardList(ref activeCard);
                });
            };

            setTimeout(centerActiveCard, 10);
        }

    }
}
