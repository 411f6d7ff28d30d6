/*
 * Handles input for the presentation view: the sound and full-screen toggles, the white screen,
 * note heading sizes, card drops, moving between cards by click, arrow or image step, jump-to
 * cards loaded from the database, a running timer and the toolbar panels. Every card change goes
 * through ChangeCurrentActiveCard, which settles which PresentationCard is active through
 * ActivateCard and then calls showViewZone to switch the main area between the image, video and
 * browser views. Before each write to a dataContext property, signalOwner is set to "main".
 * Handlers share and update fields such as cardCurrentActiveIndex, newPC, dCardList, soundOn and
 * isVideoPlaying.
 */
using CefSharp.Wpf;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data.Entity.Migrations;
using System.IO;
using System.Windows.Media.Animation;
using System.Management;

using NReco.VideoConverter;
using System.Windows.Threading;

namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {

        #region Sound_OnOff
        /// <summary>
        /// Each call inverts soundOn, so two calls restore the earlier state. The video player's
        /// mute follows the new value, and showViewZone reads soundOn both for sound auto-play and
        /// for muting a newly loaded video.
        /// </summary>
        private void setSoundOnOff()
        {
            soundOn = !soundOn;
            meVideoPlayer.IsMuted = !soundOn;
            if (soundOn)
            {
                // The chained assignment gives the normal and hover states the same brush, so the
                // button shows no hover change and its colour alone shows the current sound state.
                bSoundOnOff.NormalBackground = bSoundOnOff.MouseOverBackground = bSoundOnOff.MouseOverBorder = bSoundOnOff.NormalBorder = soundOnBrush;
                bSoundOnOff.VectorIcon = Geometry.Parse(soundOnIcon);
            }
            else
            {
                bSoundOnOff.NormalBackground = bSoundOnOff.MouseOverBackground = bSoundOnOff.MouseOverBorder = bSoundOnOff.NormalBorder = soundOffBrush;
                bSoundOnOff.VectorIcon = Geometry.Parse(soundOffIcon);
            }
        }
        private void bSoundOnOff_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setSoundOnOff();
        }
        #endregion
        #region Full_screen
        /// <summary>
        /// Going full screen saves the main window's state, style and resize mode into fields,
        /// removes the window chrome, makes the window topmost and collapses the toolbar,
        /// splitters, bottom slider and side panels. It shows the overlay buttons for the slide
        /// list, drawing and notes in their place. Leaving full screen restores the saved window
        /// settings and fixed layout sizes. The saved fields are written only on entering, so
        /// leaving depends on an earlier entry.
        /// </summary>
        private void bFullScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isFullScreen = !isFullScreen;
            // parent is looked up again on every click, so both branches act on the current main
            // window.
            parent = Globals.windowMainScreen;
            if (isFullScreen)
            {
                // Go to full screen
                mWindowState = parent.WindowState;
                mWindowStyle = parent.WindowStyle;
                mResizeMode = parent.ResizeMode;

                // bNeedToClearUI stays false while the control is hidden, the window is changed
                // and the control is shown again. It is set back to true only after the control is
                // visible.
                bNeedToClearUI = false;
                this.Visibility = Visibility.Hidden;
                parent.WindowState = WindowState.Maximized;
                parent.WindowStyle = WindowStyle.None;
                parent.ResizeMode = ResizeMode.NoResize;
                parent.Topmost = true;
                this.Visibility = Visibility.Visible;
                bNeedToClearUI = true;

                LeftExpander.Visibility = Visibility.Hidden;
                // Zero sizes collapse the grid column and row definitions. MinHeight must also
                // drop to 0, or the bottom row would keep the 130 pixels it has in windowed mode.
                cdToolBar.Width = new GridLength(0);

                gsLeftExpander.Visibility = Visibility.Hidden;
                cdRightExpander.Width = new GridLength(0);

                rdBottomSplitter.Height = new GridLength(0);
                rdBottomSlider.Height = new GridLength(0);
                rdBottomSlider.MinHeight = 0;

                bShowSlideList.Visibility = Visibility.Visible;
                bShowDrawPanel.Visibility = Visibility.Visible;
                bShowNotes.Visibility = Visibility.Visible;

                parent.getTopMenu.Visibility = Visibility.Hidden;
                this.MainContainer.Margin = new Thickness(0);

                // false is passed here and true on leaving, so the content offset follows whether
                // the main window's top menu is shown.
                parent.SetContentTopOffsetForMenu(false);

                PanelsContainer.Width = new GridLength(0);
                gProgress.Visibility = Visibility.Hidden;
            }
            else
            {
                // Back to windowed state
                parent.WindowState = mWindowState;
                parent.WindowStyle = mWindowStyle;
                parent.ResizeMode = mResizeMode;
                parent.Topmost = false;

                LeftExpander.Visibility = Visibility.Visible;
                // 64 and 15 pixels are the fixed windowed widths of the toolbar column and the
                // right expander column.
                cdToolBar.Width = new GridLength(64);

                gsLeftExpander.Visibility = Visibility.Hidden;
                cdRightExpander.Width = new GridLength(15);

                rdBottomSplitter.Height = new GridLength(15);
                // A stored height of 0 means unset and falls back to 130. A stored 200 gives 200.
                // With MinHeight 130, a stored 100 still renders at 130.
                rdBottomSlider.Height = new GridLength(teacher_settings.sp_bottompanel_height != 0 ? teacher_settings.sp_bottompanel_height : 130);
                rdBottomSlider.MinHeight = 130;

                bShowSlideList.Visibility = Visibility.Hidden;
                bShowDrawPanel.Visibility = Visibility.Hidden;
                bShowNotes.Visibility = Visibility.Hidden;
                // NotesTopPanel is hidden only when leaving full screen. Entering leaves it as it
                // was.
                NotesTopPanel.Visibility = Visibility.Hidden;

                parent.getTopMenu.Visibility = Visibility.Visible;
                this.MainContainer.Margin = new Thickness(0);

                // Set top Content offset
                parent.SetContentTopOffsetForMenu(true);
            }

        }
        #endregion

        #region Colour_Picker
        /// <summary>
        /// Clears the drawing layer and disables the eraser. It then hides or shows the image,
        /// browser and video layers through opacity rather than visibility, so they keep their size
        /// and place in the layout. Finally it publishes the white-screen state to dataContext.
        /// </summary>
        private void WhiteScreen_MouseClick(object sender, RoutedEventArgs e)
        {
            drawCanvas.Children.Clear();
            drwErase.IsDisabled = true; // Erase all => erase tool disabled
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
            dataContext.signalOwner = "main";
            dataContext.whiteScreen = WhiteScreen.isActive;
        }
        #endregion Colour_Picker

        #region NoteStage_Plus_Minus
        /// <summary>
        /// Each of the four buttons is matched by name. H1Text changes its FontSize by one point.
        /// H2Text holds markup, so its size is rebuilt as an inline style around txtH2Text. For
        /// example, with iH2TextFontSize at 20, plus gives "&lt;p
        /// style='font-size:21px'&gt;…&lt;/p&gt;". Any other button name changes nothing.
        /// </summary>
        private void PlusMinusClick(object sender, MouseButtonEventArgs e)
        {
            ucCircleButton b = (ucCircleButton)sender;
            if (b.Name == "NSPH1BPlus")
            {
                H1Text.FontSize++;
            }
            if (b.Name == "NSPH1BMinus")
            {
                H1Text.FontSize--;
            }
            if (b.Name == "NSPH2BPlus")
            {
                iH2TextFontSize++;
                H2Text.Text = "";
                H2Text.Text = String.Format("<p style='font-size:{0}px'>{1}</p>", iH2TextFontSize, txtH2Text);
            }
            if (b.Name == "NSPH2BMinus")
            {
                iH2TextFontSize--;
                H2Text.Text = "";
                H2Text.Text = String.Format("<p style='font-size:{0}px'>{1}</p>", iH2TextFontSize, txtH2Text);
            }
        }
        #endregion

        #region CardDropArea_CardList_EventHandlers

        /// <summary>
        /// This is a one-shot LayoutUpdated handler. After a layout pass it centres newPC and
        /// unsubscribes itself, so it does not run on every later pass. It then runs the click path
        /// with the card after the current one as previous and the current one as the target. If
        /// that previous index is past the end, ChangeCurrentActiveCard steps it back by one.
        /// </summary>
        private void CardList_LayoutUpdated1(object sender, EventArgs e)
        {
            centerCardInCardList(ref newPC);
            CardList.LayoutUpdated -= CardList_LayoutUpdated1;
            ChangeCurrentActiveCard(cardCurrentActiveIndex + 1, cardCurrentActiveIndex, true);
        }

        /// <summary>
        /// The drop is accepted only for the "SmallPresentationCard" format. The card itself is
        /// taken from the newPC field, not from e.Data. Width is derived from the list height: an
        /// ActualHeight of 128 gives (128 - 20) * 1.759259259259259 = 190, the same width used for
        /// jump-to cards.
        /// </summary>
        private void CardDropArea_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("SmallPresentationCard"))
            {
                FromCardDropArea = true; // To prevent the openning of notes
                drawCanvas.Children.Clear();
                drwErase.IsDisabled = true; // Erase all => erase tool disabled
                newPC.Width = (CardList.ActualHeight - 20) * 1.759259259259259;
                newPC.Margin = new Thickness(5, 12, 5, 10);
                Binding hBinding = new Binding();
                // The binding looks for the first StackPanel ancestor, so it can resolve only
                // after the card is inserted into the visual tree.
                hBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(StackPanel), 1);
                hBinding.Path = new PropertyPath("ActualHeight-20");
                newPC.SetBinding(HeightProperty, hBinding);
                newPC.isDownArrowVisible = Visibility.Hidden;
                newPC.isRedLineVisible = Visibility.Hidden;
                newPC.isSmallRedLineVisible = Visibility.Visible;
                newPC.isInfoButtonAlwaysVisible = true;
                newPC.isCheckBoxVisible = Visibility.Hidden;
                newPC.isInfoButtonVisible = true;
                newPC.isDeleteButtonVisible = false;
                newPC.isImagesCircleVisible = (newPC.imagesCollection.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                // The previous card is read and deactivated before cardCurrentActiveIndex moves,
                // so setInactive reaches the card that was active.
                PresentationCard previousCard = CardList.Children[cardCurrentActiveIndex] as PresentationCard;

                previousCard.setInactive();

                // The dropped card is inserted right after the current one and becomes the new
                // active index. CardList.Children[cardCurrentActiveIndex] must be a
                // PresentationCard before this point, or previousCard is null.
                cardCurrentActiveIndex = cardCurrentActiveIndex + 1;

                // PresentationCard_Click ignores its next call while FromCardDropArea is true and
                // then clears the flag.
                newPC.PreviewMouseLeftButtonUp += PresentationCard_Click;

                // NewPC_Loaded unsubscribes itself on the first Loaded event, so later reloads of
                // the same card do not publish it again.
                newPC.Loaded += NewPC_Loaded;

                CardList.Children.Insert(cardCurrentActiveIndex, newPC);

                // dCardList is keyed by cardID. Dropping a card whose ID is already stored still
                // inserts the element but keeps the first stored copy.
                if (!dCardList.ContainsKey(newPC.cardID))
                    dCardList.Add(newPC.cardID, copyPresentationCardToPCard(ref newPC));

                // With a non-empty collection, the pointer starts at 0, so showViewZone shows the
                // first collection image instead of fullImageURL.
                if (newPC.imagesCollection.Count > 0)
                {
                    newPC.imagesCollectionPointer = 0;
                }
                // The new card is measured before setActive and showViewZone run on it.
                newPC.UpdateLayout();
                newPC.setActive();

                showViewZone(ref newPC);

                LazyLoadPresentationCard();
            }
        }

        /// <summary>
        /// cardCurrentActiveIndex already points at the inserted card, because the drop handler
        /// incremented it before inserting. The new card is published as a newPCard with that index
        /// and centred once its layout exists. Notes and the cheat sheet are filled for its cardID,
        /// the drop area is hidden, and the presentation is marked as changed.
        /// </summary>
        private void NewPC_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationCard pc = (PresentationCard)sender;
            pc.Loaded -= NewPC_Loaded;
            newPCard np = new newPCard(pc, cardCurrentActiveIndex);
            dataContext.signalOwner = "main";
            dataContext.NewPresentationCard = np;

            centerCardInCardList(ref pc);
            fillNotesAndCheatSheet(pc.cardID);
            CardDropArea.Visibility = System.Windows.Visibility.Hidden;
            dataContext.signalOwner = "main";
            dataContext.cardActiveIndex = cardCurrentActiveIndex;
            isPresentationChanged = true;
        }
        #endregion

        #region Card_List_Events

        /// <summary>
        /// The type flags are checked one after another: image, then video, then pdf or html. If
        /// more than one is set, the later block decides which views are visible. A card with only
        /// cardIsFile set changes no view, so the previous content stays. Any exception is logged
        /// with Globals.SaveErrorToFile, and views already changed stay as they are.
        /// </summary>
        private void showViewZone(ref PresentationCard pc)
        {
            try
            {
                // An empty soundFileURI or idToJump means the card has none, and the matching
                // button is collapsed.
                bSound.Visibility = ((pc.soundFileURI == "") ? Visibility.Collapsed : Visibility.Visible);
                bJump.Visibility = ((pc.idToJump == "") ? Visibility.Collapsed : Visibility.Visible);


                if (bSound.Visibility == Visibility.Visible
                    && Globals.isAutoPlaySound == 1
                    && soundOn == true)  // play sound when file not null and autoplaysound on
                {
                    // The sound path is appended to the application base directory.
                    // SoundPlayer.Play returns at once and plays asynchronously, and sp keeps the
                    // player in a field.
                    sp = new System.Media.SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + pc.soundFileURI);
                    sp.Play();
                }

                // MainImage cardIsImage
                if (pc.cardIsImage)
                {
                    wbMainHTML.Visibility = Visibility.Hidden;
                    bVideoPlayPause.Visibility = meVideoPlayer.Visibility = Visibility.Hidden;
                    videoPlayerOverlay.Visibility = Visibility.Hidden;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Visible;

                    // The collection index must lie within imagesCollection. Otherwise the indexer
                    // throws and the catch below logs the error.
                    if (pc.imagesCollection.Count == 0)
                        MainImage.Source = new BitmapImage(new Uri(pc.fullImageURL));
                    else
                        MainImage.Source = new BitmapImage(new Uri(pc.imagesCollection[pc.imagesCollectionPointer].ToString()));

                    SyncCanvasSizeImage();

                    // Only the value 1 enables vertical scrolling. Any other value disables it.
                    if (pc.isScrollable == 1)
                        svMainImage.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    else
                        svMainImage.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    // ScrollToTop is queued at Background priority, so it runs after the new
                    // source has been laid out. Each new image therefore starts at its top instead
                    // of keeping the previous offset.
                    svMainImage.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        svMainImage.ScrollToTop();
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    // Stopping here means a video from an earlier card does not keep playing
                    // behind the image.
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;

                }

                // MainImage cardIsVideo
                if (pc.cardIsVideo)
                {
                    wbMainHTML.Visibility = Visibility.Hidden;
                    videoPlayerOverlay.Visibility = Visibility.Hidden;
                    bVideoPlayPause.Visibility = Visibility.Visible;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Hidden;

                    // Only the value 0 plays the video in this view. Any other value shows
                    // videoPlayerOverlay and sets only the icon and isVideoPlaying. The local
                    // player is neither given a source nor started.
                    if (Globals.isVideoPlayOnlyInSecondScreen == 0)
                    {
                        meVideoPlayer.Visibility = Visibility.Visible;
                        meVideoPlayer.Source = new Uri(pc.fullImageURL);
                        meVideoPlayer.IsMuted = !soundOn;
                        // The icon starts as pause. The non-autoplay branch replaces it with play,
                        // so the icon shows the action the button would take.
                        bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;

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
                    else
                    {
                        videoPlayerOverlay.Visibility = Visibility.Visible;
                        bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PauseCircle;

                        if (Globals.isAutoPlayVideos == 1)
                        {
                            isVideoPlaying = true;
                        }
                        else
                        {
                            bVideoPlayPause.ButtonIcon = FontAwesome.WPF.FontAwesomeIcon.PlayCircle;
                            isVideoPlaying = false;
                        }
                    }
                }

                // MainImage cardIsPdf
                if (pc.cardIsPdf || pc.cardIsHTML)
                {
                    wbMainHTML.Visibility = Visibility.Visible;
                    videoPlayerOverlay.Visibility = Visibility.Hidden;
                    meVideoPlayer.Visibility = bVideoPlayPause.Visibility = Visibility.Hidden;
                    svMainImage.Visibility = MainImage.Visibility = Visibility.Hidden;

                    // Forward slashes become backslashes, so the address is used as a Windows file
                    // path.
                    wbMainHTML.Address = pc.fullImageURL.Replace("/", "\\").Replace("\n", ""); //.Replace("\n", "") -- this is done to fix file not find bug

                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }

                // A full collection and a wait for finalizers run on every call, and both block
                // the UI thread until they finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }

        /// <summary>
        /// TranslatePoint gives the card's left edge in CardList coordinates. The card is centred
        /// by subtracting half the viewport width minus half the card width. Example: x = 1000,
        /// card width 190 and viewport 800 give 1000 - (400 - 95) = 695. ScrollViewer clamps
        /// offsets outside its range. UpdateLayout runs first so that positions reflect recent
        /// insertions.
        /// </summary>
        private void centerCardInCardList(ref PresentationCard pcTmp)
        { //pcTmp - current active card 
            CardList.UpdateLayout();
            double x, halfCardWidth, halfViewportWidth;
            Point relativePoint = new Point();
            relativePoint = pcTmp.TranslatePoint(relativePoint, CardList);
            x = relativePoint.X;
            halfCardWidth = pcTmp.ActualWidth / 2;
            halfViewportWidth = svCardList.ActualWidth / 2;
            x = x - (halfViewportWidth - halfCardWidth);
            svCardList.ScrollToHorizontalOffset(x);
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // _isScrolled is reset at Background priority, after the scroll request has been
                // processed.
                _isScrolled = false;
            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// If the element at prevIndex is a ucMyBorder placeholder, it is swapped for a
        /// PresentationCard rebuilt from dCardList. The click path activates newIndex, shows that
        /// card, publishes the change and returns. The arrow path either steps through the card's
        /// images or moves to another card, then shows the result and publishes it after the try
        /// block.
        /// </summary>
        public void ChangeCurrentActiveCard(int prevIndex, int newIndex, bool isClickCard)
        {
            PresentationCard pcTmp;
            // Only one step back is taken. For example, with 5 children, a prevIndex of 5 becomes
            // 4. CardList_LayoutUpdated1 relies on this when it passes the current index plus one.
            if (prevIndex >= CardList.Children.Count) prevIndex--;
            if (CardList.Children[prevIndex].GetType().Name == "ucMyBorder")
            {
                ucMyBorder umb = CardList.Children[prevIndex] as ucMyBorder;
                // umb.cardID must be a key in dCardList. This lookup sits outside the try block,
                // so a missing key is not logged here.
                pcTmp = getPresentationCard(dCardList[umb.cardID]);
                CardList.Children.Remove(umb);
                CardList.Children.Insert(prevIndex, pcTmp);
                CardList.UpdateLayout();
            }
            else
                pcTmp = CardList.Children[prevIndex] as PresentationCard;
            try
            {
                VideoProgress.Visibility = Visibility.Hidden;
                // The player is stopped only when it is visible. When the overlay shows instead,
                // the player is not touched.
                if (meVideoPlayer.Visibility == Visibility.Visible)
                    meVideoPlayer.Stop();
                drawCanvas.Children.Clear();
                drwErase.IsDisabled = true; // Erase all => erase tool disabled

                if (isClickCard)
                {
                    // activateCardAt replaces pcTmp with the newly active card, so showViewZone
                    // shows the target card and not the previous one.
                    activateCardAt(ref newIndex);

                    MainImage.Focus();
                    showViewZone(ref pcTmp);
                    dataContext.signalOwner = "main";
                    dataContext.cardPrevIndex = prevIndex;
                    dataContext.isCardClicked = isClickCard;
                    dataContext.cardActiveIndex = newIndex;
                    return;
                }

                callFromContext = false;
                if (pcTmp.imagesCollection.Count > 0)
                {
                    // A move of more than one position goes straight to newIndex without stepping
                    // through images.
                    if (!(Math.Abs(newIndex - prevIndex) == 1) | isClickCard)
                        activateCardAt(ref newIndex);
                    else
                    {
                        // Example: with 3 images and pointer 2, pressing right makes the pointer
                        // 3. That is out of range, so activateCardAt moves to the next card. Otherwise
                        // newIndex is reset to prevIndex so the same card stays active.
                        pcTmp.imagesCollectionPointer += newIndex - prevIndex;
                        // When activateCardAt switches cards, ActivateCard resets the pointer to 0.
                        if (pcTmp.imagesCollectionPointer < 0 || pcTmp.imagesCollectionPointer > pcTmp.imagesCollection.Count - 1)
                            activateCardAt(ref newIndex);
                        else
                            newIndex = prevIndex;
                    }
                }
                else
                {
                    // An index past the end returns early and skips showViewZone and the
                    // dataContext writes below. For example, from index 4 of 5 cards, right gives
                    // 5 and nothing changes.
                    if (!(newIndex < CardList.Children.Count)) return;
                    activateCardAt(ref newIndex);
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

            // This also runs after an exception was logged, using whatever pcTmp held last.
            showViewZone(ref pcTmp);
            dataContext.signalOwner = "main";
            dataContext.cardPrevIndex = prevIndex;
            dataContext.isCardClicked = false;
            // The image pointer is published alongside the index, so dataContext receives both the
            // card and the image within it.
            dataContext.imagesCollectionPointer = pcTmp.imagesCollectionPointer;
            dataContext.cardActiveIndex = newIndex;

            // Activates the card at newIndex and takes it as pcTmp.
            void activateCardAt(ref int newIndex)
            {
                // pcTmp is captured by the local function, so assigning activation.card back
                // updates the variable the enclosing method uses afterwards.
                var activation = new CardActivation { card = pcTmp, owner = this, newIndex = newIndex };
                ActivateCard(ref activation);
                pcTmp = activation.card;
            }
        }

        /// <summary>
        /// The afterFragen and FromCardDropArea flags each cause one click to be ignored and are
        /// then cleared. An index of -1 is treated as 0. The sender's position in CardList becomes
        /// the target, and IndexOf returns -1 if the sender is not a child.
        /// </summary>
        private void PresentationCard_Click(object sender, MouseEventArgs e)
        {
            if (afterFragen)
            {
                afterFragen = false;
                return;
            }

            if (FromCardDropArea)
            {
                FromCardDropArea = false;
                return;
            }

            if (cardCurrentActiveIndex == -1)
                cardCurrentActiveIndex = 0;

            dataContext.signalOwner = "main";
            dataContext.cardPrevIndex = cardCurrentActiveIndex;
            dataContext.isCardClicked = true;
            dataContext.cardActiveIndex = CardList.Children.IndexOf((sender as PresentationCard));

            ChangeCurrentActiveCard(cardCurrentActiveIndex, CardList.Children.IndexOf((sender as PresentationCard)), true);
        }

        /// <summary>
        /// Any direction other than "right" is treated as left. Moving right stops only when the
        /// current card is the last one and its image pointer is on its last image. Example: the
        /// last card, 3 images, pointer at 1, still moves, and ChangeCurrentActiveCard advances the
        /// pointer to 2.
        /// </summary>
        private void ChangeActiveCardByDirection(string direction)
        {
            int prevIndex = cardCurrentActiveIndex;
            PresentationCard pcTmp = CardList.Children[prevIndex] as PresentationCard;
            try
            {
                if (direction == "right")
                {
                    if ((cardCurrentActiveIndex + 1 >= CardList.Children.Count) && !(pcTmp.imagesCollectionPointer < pcTmp.imagesCollection.Count - 1))
                        return;
                    ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex + 1, false);
                }
                else
                {
                    if ((cardCurrentActiveIndex == 0) && pcTmp.imagesCollectionPointer == 0)
                        return;
                    ChangeCurrentActiveCard(cardCurrentActiveIndex, cardCurrentActiveIndex - 1, false);
                }
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }

        }

        /// <summary>
        /// Buttons are told apart by name. Any name not listed falls through to the left-arrow
        /// move.
        /// </summary>
        private void Arrows_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucCircleButton cb = sender as ucCircleButton;
            if (cb.Name == "bSound")
            {
                try
                {
                    // Any failure to load or play the sound is swallowed.
                    PresentationCard pCur = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                    sp = new System.Media.SoundPlayer(AppDomain.CurrentDomain.BaseDirectory + pCur.soundFileURI);
                    sp.Play();
                }
                catch { } // No sound, Do nothing
            }
            else if (cb.Name == "bJump")
            {
                // Builds a temporary card for idToJump from the database. The card is not inserted
                // into CardList. It is shown in the main area and handed to dataContext as a
                // clone. The id must match a media element that has at least one version, or me or
                // mev is null.
                PresentationCard pCur = CardList.Children[cardCurrentActiveIndex] as PresentationCard;

                string id = pCur.idToJump;
                Classes.media_elements me = Globals.dbcontext.media_elements.Where(mes => mes.id == id).FirstOrDefault();
                // The newest version is chosen by the highest major number, then the highest minor
                // number. For example, version 2.1 wins over 1.9.
                Classes.media_element_versions mev = Globals.dbcontext.media_element_versions.Where(m => m.media_element_id == id).OrderByDescending(x => x.major).ThenByDescending(x => x.minor).FirstOrDefault();
                PresentationCard pcTmp = new PresentationCard();
                pcTmp.cardID = me.id;
                pcTmp.soundFileURI = ((mev.sound_file_de == null) ? "" : mev.sound_file_de);
                pcTmp.idToJump = ((mev.jump_to_media_element_id == null) ? "" : mev.jump_to_media_element_id);
                BitmapImage pcImageTmp;
                // Paths starting with "modules" are relative to the application folder. Other
                // paths are used as given.
                if (mev.preview_image_de.StartsWith("modules"))
                {
                    pcImageTmp = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + mev.preview_image_de));
                }
                else
                    pcImageTmp = new BitmapImage(new Uri(mev.preview_image_de));
                pcTmp.CardImage = pcImageTmp;
                bool showImagesCircle = false;
                // A non-empty file_path_de is used as the main file. Otherwise the file_path of
                // the first deserialized collection item is used. If deserializing fails, the
                // string is repaired with Globals.repairSerializedString and parsed once more, and
                // a second failure is not caught here.
                if (mev.file_path_de != "")
                {
                    if (mev.preview_image_de.StartsWith("modules"))
                        pcTmp.fullImageURL = AppDomain.CurrentDomain.BaseDirectory + mev.file_path_de;
                    else
                        pcTmp.fullImageURL = mev.file_path_de;
                }
                else
                {
                    Conversive.PHPSerializationLibrary.Serializer serializer = new Conversive.PHPSerializationLibrary.Serializer();
                    ArrayList al;
                    try { al = (ArrayList)serializer.Deserialize(mev.collection_items_de); }
                    catch
                    {
                        // The repaired string is written back into the entity's property, so the
                        // later collection parse reads the repaired value.
                        mev.collection_items_de = Globals.repairSerializedString(mev.collection_items_de);
                        al = (ArrayList)serializer.Deserialize(mev.collection_items_de);
                    }
                    Hashtable h = (Hashtable)al[0];
                    pcTmp.fullImageURL = h["file_path"].ToString();
                }

                // Collection item urls
                if (mev.collection_items_de != "")
                {
                    try
                    {
                        Conversive.PHPSerializationLibrary.Serializer collectionSerializer = new Conversive.PHPSerializationLibrary.Serializer();
                        ArrayList collectionCollection;
                        try { collectionCollection = (ArrayList)collectionSerializer.Deserialize(mev.collection_items_de); }
                        catch
                        {
                            mev.collection_items_de = Globals.repairSerializedString(mev.collection_items_de);
                            collectionCollection = (ArrayList)collectionSerializer.Deserialize(mev.collection_items_de);
                        }
                        for (int i = 0; i < collectionCollection.Count; i++)
                        {
                            Hashtable ht = (Hashtable)collectionCollection[i];
                            pcTmp.imagesCollection.Add(AppDomain.CurrentDomain.BaseDirectory + "\\" + ht["file_path"].ToString());
                        }
                        showImagesCircle = true; // collection not null (at least 1 image to show) show button images
                    }
                    catch { }
                }
                pcTmp.Margin = new Thickness(5, 12, 5, 10);
                // Height comes from CardList.Height rather than ActualHeight, and the width is a
                // fixed 190.
                pcTmp.Height = CardList.Height - 20;
                pcTmp.Width = 190;
                pcTmp.isCheckBoxVisible = Visibility.Collapsed;
                pcTmp.isDownArrowVisible = Visibility.Collapsed;
                pcTmp.isRedLineVisible = Visibility.Collapsed;
                pcTmp.isImagesCircleVisible = (showImagesCircle) ? Visibility.Visible : Visibility.Collapsed;
                pcTmp.isInfoButtonVisible = true;
                pcTmp.isInfoButtonAlwaysVisible = true;
                pcTmp.isSmallRedLineVisible = Visibility.Collapsed;
                pcTmp.InfoButtonClick += PresentationCard_InfoButtonClick;
                // Each recognised type string sets one flag. An unrecognised type leaves every
                // flag false, so showViewZone changes no view.
                Classes.media_types mt = Globals.dbcontext.media_types.AsNoTracking().Where(mt1 => mt1.id == me.media_type_id).FirstOrDefault();
                if (mt.id.ToString() == "")
                    pcTmp.cardIsImage = true;
                else
                {
                    if (mt.type == "image") pcTmp.cardIsImage = true;
                    if (mt.type == "video") pcTmp.cardIsVideo = true;
                    if (mt.type == "pdf") pcTmp.cardIsPdf = true;
                    if (mt.type == "file") pcTmp.cardIsFile = true;
                    if (mt.type == "html") pcTmp.cardIsHTML = true;
                }


                // showViewZone sets both buttons again right after this, from the target card's
                // soundFileURI and idToJump.
                bSound.Visibility = bJump.Visibility = Visibility.Collapsed;

                // The clone is taken before showViewZone, so dataContext receives a separate copy
                // of the card.
                PresentationCard jump_to = pcTmp.Clone();

                showViewZone(ref pcTmp);

                dataContext.signalOwner = "main";
                dataContext.jumpTo = jump_to;


            }
            else if (cb.Name == "bVideoPlayPause")
            {
                videoPlayPause();
            }
            else if (cb.Name == "bRightSlideArrow")
            {
                ChangeActiveCardByDirection("right");
            }
            else
            {
                ChangeActiveCardByDirection("left");
            }
        }
        #endregion Card_List_Events

        #region Timer_Events
        /// <summary>
        /// Each tick adds one second. The label is formatted as hh:mm:ss: 3725 seconds gives
        /// 01:02:05. The label is updated even when dataContext is null, and only publishing is
        /// skipped.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            totalSeconds++;
            int hours = (int)totalSeconds / 3600;
            int mins = (int)(totalSeconds % 3600) / 60;
            int secs = (int)totalSeconds % 60;
            lTimer.Content = hours.ToString().PadLeft(2, '0') + ":" + mins.ToString().PadLeft(2, '0') + ":" + secs.ToString().PadLeft(2, '0');
            if (dataContext == null)
                return;
            dataContext.signalOwner = "main";
            dataContext.DCTimer = lTimer.Content.ToString();
        }
        #endregion Timer_Events

        #region Tool bar buttons
        /// <summary>
        /// The Notes, Search and Theme buttons exclude one another. Each one marks itself active,
        /// deactivates the other two, hides their containers and then shows its own.
        /// ButtonRunPrograms opens the CMRunPrograms context menu to the right of the button,
        /// offset by 16 pixels.
        /// </summary>
        private void ButtonForContainers_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ucCircleButton cb = (ucCircleButton)sender;
            if (cb.Name == "ButtonRunPrograms")
            {
                ContextMenu cm = this.FindResource(@"CMRunPrograms") as ContextMenu;
                cm.PlacementTarget = cb;
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                cm.VerticalOffset = 0;
                cm.HorizontalOffset = 16;
                cm.IsOpen = true;
                cm.HasDropShadow = true;
            }
            if (cb.Name == "ButtonNotes")
            {
                cb.isActive = true;
                ButtonSearch.isActive = false;
                ButtonTheme.isActive = false;
                ShowHideSearchContainer(false);
                ShowHideThemeContainer(false);
                ShowHideNotesContainer(true);
            }
            if (cb.Name == "ButtonSearch")
            {
                cb.isActive = true;
                ButtonNotes.isActive = false;
                ButtonTheme.isActive = false;
                ShowHideNotesContainer(false);
                ShowHideThemeContainer(false);
                ShowHideSearchContainer(true);
            }
            if (cb.Name == "ButtonTheme")
            {
                cb.isActive = true;
                ButtonNotes.isActive = false;
                ButtonSearch.isActive = false;
                ShowHideNotesContainer(false);
                ShowHideSearchContainer(false);
                ShowHideThemeContainer(true);
            }
        }



        /// <summary>
        /// A chapter ID whose first six characters are "folder" loads main folder slides, with the
        /// counter reset and the list scrolled to the top. Any other ID loads lecture slides and is
        /// stored as selectedThemeChapterID. The ID must have at least six characters for
        /// Substring(0, 6).
        /// </summary>
        private void TextWithColorBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextWithColorBox twcb = (TextWithColorBox)sender;
            bchapterToggler.Content = twcb.Text;
            gChapters.Visibility = Visibility.Hidden;
            string chapterId = twcb.chapterID;
            wpSlides.Children.Clear();
            #region Fill lecture slides
            if (chapterId.Substring(0, 6) != "folder")
            {
                selectedThemeChapterID = chapterId;
                fillSlides(chapterId, false);
            }
            #endregion Fill lecture slides
            #region Fill main folder slides folder
            else
            {
                mainMediaCounter = 0;
                svWPSlides.ScrollToTop();
                fillMainSlides(chapterId);
            }
            #endregion Fill main folder slides folder

            wpSlides.UpdateLayout(); //Very important! Needed for setSlidesClick to work
            setSlidesClick();
            gSlides.Visibility = Visibility.Visible;
        }
        #endregion Tool bar buttons
    }
}
