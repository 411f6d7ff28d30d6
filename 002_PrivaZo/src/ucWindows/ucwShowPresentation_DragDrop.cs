using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static PrivaZo.Classes.Globals;
using static PrivaZo.Classes.pCard;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.IO.Compression;
using NReco.VideoConverter;
using System.Windows.Threading;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Windows.Resources;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Logica di interazione per ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /* _isDown is true when you push down on mouse's button.
         * _isDragging is true only when you push down the mouse's button and you move it (without release it) more than MinimumHorizontalDragDistance*/
        private void sp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isScrolled = false;
            if (!dragButtonGreen)
                return;
            if (e.Source == CardList || e.Source == svCardList)
                return;
            else
            {
                _isDown = true;
                _startPoint = e.GetPosition(CardList);
            }
        }

        private void sp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isScrolled)
            {
                _isScrolled = false;
                e.Handled = true;
            }
            else
            {
                // If the mouse button is up and the drag is not concluded then hide the drop area because the drop didn't occur
                if (CardDropArea.Visibility == Visibility.Visible)
                    CardDropArea.Visibility = Visibility.Hidden;

                // The press is over, so a later move without a pressed button must not start a drag
                _isDown = false;
                // If the mouse button is up before to start drag, then there's not _realDragSource
                if (_realDragSource == null) return;

                // Release the withe MouseCapture
                // It end also the drag
                _isDragging = false;
                _realDragSource.ReleaseMouseCapture();
            }

        }

        private void sp_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // if the button on mouse is down...continue
                if (_isDown)
                {
                    // if mouse is moving a distance more than the minimum drag distance and not yet dragging...
                    if ((!_isDragging) && ((Math.Abs(e.GetPosition(CardList).X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(e.GetPosition(CardList).Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)))
                    {
                        // we are now dragging...
                        _isDragging = true;

                        // sender is the thing that's generated the drag. Probably a PresentationCard
                        _realDragSource = e.Source as PresentationCard;
                        // Not over a card: nothing to drag, so the drag state is cleared again
                        if (_realDragSource == null) { _isDragging = false; return; }

                        // From now the only control that get the activity ability is _realDragSource
                        // Allo other controls are blocked in the Drag operation
                        _realDragSource.CaptureMouse();
                        // The starting index is remembered so that the first DragEnter on the card
                        // itself, which reports the same index, does not trigger a reorder.
                        _startIndexOfDragElement = CardList.Children.IndexOf(_realDragSource);
                        // Make _dummyDragSource dummy! Only for the data transfer
                        _dummyDragSource = new PresentationCard();
                        _dummyDragSource.CardImage = _realDragSource.CardImage;
                        _dummyDragSource.isRedLineVisible = _realDragSource.isRedLineVisible;
                        _dummyDragSource.isCheckBoxVisible = Visibility.Hidden;
                        _dummyDragSource.isDownArrowVisible = Visibility.Hidden;
                        _dummyDragSource.isDeleteButtonVisible = true;
                        _dummyDragSource.isImagesCircleVisible = _realDragSource.isImagesCircleVisible;
                        _dummyDragSource.InfoButtonClick += new RoutedEventHandler(PresentationCard_InfoButtonClick);
                        _dummyDragSource.cardID = _realDragSource.cardID;
                        // DoDragDrop blocks until the drop ends, so the state reset in the
                        // mouse-up and drop handlers runs while this call is still on the stack.
                        DragDrop.DoDragDrop(_dummyDragSource, new DataObject("PresentationCard", _realDragSource, true), DragDropEffects.Copy);
                    }
                }
            }
            catch (Exception ex) { Globals.SaveErrorToFile(ex); }
        }

        private void sp_DragLeave(object sender, DragEventArgs e)
        {
        }

        private int findPCFakeIndex(PresentationCard droptarget)
        {
            // Counts children up to the target card, so the result is a position in
            // CardList.Children that includes ucMyBorder entries; if the card is not found, the
            // result is the total count of cards and borders, which points past the last card.
            int fakeIndex = 0;
            foreach (var c in CardList.Children)
            {
                // A ucMyBorder takes a slot in CardList, so it must be counted for an Insert at
                // the returned index to land next to the right card.
                if (c.GetType() == typeof(ucMyBorder))
                    fakeIndex++;
                if (c.GetType() == typeof(PresentationCard))
                {
                    PresentationCard pc = (PresentationCard)c;
                    if (pc.Equals(droptarget))
                    {
                        return fakeIndex;
                    }
                    else
                        fakeIndex++;
                }
            }
            return fakeIndex;
        }

        /* ATTENTION:
         * Drag-and-Drop done in this way:
                        1. mouse down and drag
                        2. drop on droppable object
                        3. drop happen

            This is not exactly drag-and-drop, because otherwise we should have handled also the drop on the card itself A PresentationCard, of different width
             * and different distance between one card and another. So if the drop insert a PresentationCard it's very difficult to calculate the right place to position
             * the drop.
             * This is because is very difficult to calculate the position if the normal PreventationCard and the CardDropArea
        */

        void sp_DragEnter(object sender, DragEventArgs e)
        {
            // calculate the insert position inside CardList for a small card
            if (e.Data.GetDataPresent("SmallPresentationCard"))
            {
                e.Effects = DragDropEffects.Copy;
                // if the cursor is on a PC, not on a Border...
                PresentationCard pc1 = e.Source as PresentationCard;
                // the initial index value, -1, mean that the source is no PC or Border
                int di = -1;
                // if the Eventsource is the ScrollViewer then the cursor is not over a PC
                if (e.Source.GetType() == typeof(ScrollViewer))
                {
                    // This is only a line to indicate to the user the target drop position
                    Border border = new Border();
                    border.Width = 3;
                    border.Height = CardList.ActualHeight;
                    // A semi-transparent green line 3 pixels wide marks where the card will go; it
                    // is always removed before a new one is inserted, so at most one marker is in
                    // the list.
                    border.Background = new SolidColorBrush(Color.FromArgb(180, 33, 186, 69));
                    double sx = e.GetPosition(svCardList).X;
                    bool isbeforeLastPC = true;
                    foreach (var c in CardList.Children)
                    {
                        // if the target is a PC, but not a border
                        if (c.GetType() == typeof(PresentationCard))
                        {
                            PresentationCard pc = (PresentationCard)c;
                            // Takes the first card whose left edge lies to the right of the
                            // cursor, so the marker goes just before that card.
                            if (pc.TranslatePoint(new Point(0, 0), svCardList).X > sx)
                            {
                                lastDropTarget = pc;
                                di = indexOfCard = CardList.Children.IndexOf(lastDropTarget);
                                isbeforeLastPC = false;
                                break;
                            }
                        }
                    }
                    // the cursor is after the last PC, so the border goes at the end of the CardList
                    if (isbeforeLastPC)
                    {
                        // update lastDropTarget
                        lastDropTarget = CardList.Children.OfType<PresentationCard>().Last<PresentationCard>();
                        // One past the last card, so the marker and a later drop go to the end of
                        // the strip.
                        di = indexOfCard = CardList.Children.IndexOf(lastDropTarget) + 1;
                        lastBorderIndex = di;
                        // erase all the borders contained in the CardList
                        CardList.Children.OfType<Border>().ToList().ForEach(b => CardList.Children.Remove(b));
                        CardList.Children.Add(border);
                    }
                    else
                    {
                        // Steps back one slot for each marker still in the list before the card
                        // when the index is read, because the markers are removed just below.
                        di -= CardList.Children.OfType<Border>().Count(b => CardList.Children.IndexOf(b) < di);
                        lastBorderIndex = di;
                        Console.WriteLine("DragEnter - " + lastBorderIndex.ToString());
                        // erase all the borders contained in the CardList
                        CardList.Children.OfType<Border>().ToList().ForEach(b => CardList.Children.Remove(b));
                        // now insert the new border at the right index
                        CardList.Children.Insert(lastBorderIndex, border);
                    }
                    return;
                }
                // this is only if you are on a PC and you drop again the SmallCard
                if (pc1 != null)
                {
                    lastDropTarget = pc1;
                    // When the pointer is over a card, the index also counts ucMyBorder slots, so
                    // it matches the position used by Insert.
                    indexOfCard = findPCFakeIndex(pc1);
                }
            }
            // reorder of a PresentationCard dragged inside the CardList
            if (e.Data.GetDataPresent("PresentationCard"))
            {
                // An effect that app can appy to cursor during drop operation, we want copy
                e.Effects = DragDropEffects.Copy;
                // targetCard is the PresentationCard where the drag is
                PresentationCard targetCard = e.Source as PresentationCard;
                // find the index of the target inside the CardList
                int index = -1;
                // This index is a raw child position, so markers and borders before the card shift
                // it.
                int fakeIndex = 0;
                foreach (var c in CardList.Children)
                {
                    if (c.Equals(targetCard))
                    {
                        index = fakeIndex;
                        break;
                    }
                    else
                        fakeIndex++;
                }
                // this is necessary because otherwise it fire DragEnter the first time was entered
                if (index != -1 && index != _startIndexOfDragElement)
                {
                    _startIndexOfDragElement = index;
                    dataContext.signalOwner = "main";
                    // The old and new positions are sent to the second screen before the move,
                    // because afterwards the old index can no longer be read from CardList.
                    dataContext.reorderIndexes = new int[2] { CardList.Children.IndexOf(_realDragSource), index };
                    // remove the draggable object from the original position
                    CardList.Children.Remove(_realDragSource);
                    // insert the reference draggable object to the new position
                    CardList.Children.Insert(index, _realDragSource);
                    // if the drag is for the current active card then update the variable for getting the right index after the drop
                    if (_realDragSource.isActive) cardCurrentActiveIndex = index;
                }
            }
        }

        void NewPC_Loaded1(object sender, RoutedEventArgs e)
        {
            PresentationCard newCard = (PresentationCard)sender;
            centerCardInCardList(ref newCard);
            newCard.setActive();
            // remove the handler to avoid recreate the object at every mouse move
            newCard.Loaded -= NewPC_Loaded1;
            dataContext.signalOwner = "main";
            dataContext.cardActiveIndex = cardCurrentActiveIndex;
            lastDropTarget = null;
        }

        void sp_Drop(object sender, DragEventArgs e)
        {
            // Only for presentationCard
            // Check if the data coming is from small card
            if (e.Data.GetDataPresent("SmallPresentationCard"))
            {

                // A card that already has a parent has been inserted by an earlier drop; inserting
                // the same instance twice would throw, so repeated drops are ignored.
                if (newPC.Parent != null)
                    return;
                // erase all the borders contained in the CardList
                CardList.Children.OfType<Border>().ToList().ForEach(b => CardList.Children.Remove(b));
                FromCardDropArea = true;
                newPC.Margin = new Thickness(5, 12, 5, 10);
                // We load the PC cardID
                newPC.cardID = _realDragSource != null ? _realDragSource.cardID : _smallCardDragSource.cardID;
                // Fix MP3 Player restart song
                newPC.soundFileURI = _realDragSource != null && _realDragSource.soundFileURI != "" ? _realDragSource.soundFileURI : _smallCardDragSource.soundFileURI;
                newPC.idToJump = _realDragSource != null && _realDragSource.idToJump != "" ? _realDragSource.idToJump : _smallCardDragSource.idToJump;
                newPC.Height = CardList.ActualHeight - 20;
                // Keeps the card at a fixed aspect ratio taken from its height: for example, a
                // strip 200 high gives a height of 180 and a width of about 316.7.
                newPC.Width = newPC.Height * 1.759259259259259; // the src height have to be the double.The src height because the heigh has not been setted yet
                newPC.isDownArrowVisible = Visibility.Hidden;
                newPC.isRedLineVisible = Visibility.Hidden;
                newPC.isSmallRedLineVisible = Visibility.Visible;
                newPC.isInfoButtonAlwaysVisible = true;
                newPC.isCheckBoxVisible = Visibility.Hidden;
                newPC.isInfoButtonVisible = true;
                newPC.isImagesCircleVisible = newPC.imagesCollection.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                newPC.isDeleteButtonVisible = false;
                newPC.isDeleteFromPresentationVisible = Visibility.Visible;

                newPC.DeleteFromShowPresentation += new RoutedEventHandler(PresentationCard_DefFromButtonClick);
                // it will be called both if drag or mouse click. This avoid trigger preview double time
                newPC.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(PresentationCard_Click);
                newPC.Loaded += new RoutedEventHandler(NewPC_Loaded1);
                // get the lastActive PresentationCard and make it inactive
                PresentationCard pc1 = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                if (pc1 != null)
                    pc1.setInactive();
                cardCurrentActiveIndex = lastBorderIndex;
                // The new card takes the slot where the marker stood, so the index last shown to
                // the user is the one used.
                CardList.Children.Insert(lastBorderIndex, newPC);
                newPC.setActive();
                // if the card iscontains more than one image then show the first one
                if (newPC.imagesCollection.Count > 0)
                {
                    // don't trigger carimagechanged event
                    newPC.imagesCollectionPointer = 0;
                }
                newPC.UpdateLayout();  //special function that calculation all items ActualActualWidth
                // A card may be dropped more than once, so the dictionary keeps only the first
                // copy for each cardID.
                if (!dCardList.ContainsKey(newPC.cardID))
                    dCardList.Add(newPC.cardID, copyPresentationCardToPCard(ref newPC));
                showViewZone(ref newPC);
                // The layout update after the insert lets ActualWidth values be correct before
                // lazy loading and centring use them.
                LazyLoadPresentationCard();
                CardList.UpdateLayout();  //special function that calculation all items ActualActualWidth
                // Reset the control to contain again other small cards
                CardDropArea.Visibility = Visibility.Hidden;
                isSmallCardDropped = true;
                // Load the cardId, so using the unique number Id of the card it will be  able to find the correct Notes and Sheets, from db, corresponding to the card
                fillNotesAndCheatSheet(newPC.cardID);
                // create a newPCard object to communicate to parent what is the new PresentationCard to add
                newPCard newCard1 = new newPCard(newPC, cardCurrentActiveIndex);
                // the DataContext is the coordination object between main and secondary windows
                dataContext.signalOwner = "main";
                // Setting this property is what tells the second window to add the card, so
                // signalOwner must be set before it.
                dataContext.NewPresentationCard = newCard1;
            }
            // Only for presentationCard
            // Check if the data coming is still from presentation card
            if (e.Data.GetDataPresent("PresentationCard")){
                // Release the withe MouseCapture 
                // It end also the drag 
                _isDown = false;
                _isDragging = false;
                // The reorder happened during DragEnter, so the drop only has to end the capture
                // started in sp_PreviewMouseMove.
                _realDragSource.ReleaseMouseCapture();
            }
            // Any drop marks the presentation as changed, even one that was ignored above.
            isPresentationChanged = true;
        }
        private void PresentationCard_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!dragButtonGreen)
                {
                    // if the user want to insert a card when it's near the last card even if the mouse is
                    // over the screen the app will have to handle Drop and DragEnter and calculate the posizion correctlty
                    // atm this is not supported so it is disabled
                    return;
                }
                // The sender is the PresentationCard! The pc source. We clone it
                _smallCardDragSource = (PresentationCard)sender;
                _realDragSource = null;
                // A fresh card is built on each drag so the panel card stays in place; the image
                // collection is shared with the small card, not copied.
                newPC = new PresentationCard();
                newPC.cardID = _smallCardDragSource.cardID;
                newPC.CardImage = _smallCardDragSource.CardImage;
                newPC.isRedLineVisible = _smallCardDragSource.isRedLineVisible;
                newPC.isCheckBoxVisible = Visibility.Hidden;
                newPC.isDownArrowVisible = Visibility.Hidden;
                newPC.isDeleteButtonVisible = true;
                newPC.isImagesCircleVisible = _smallCardDragSource.isImagesCircleVisible;
                newPC.imagesCollection = _smallCardDragSource.imagesCollection;
                newPC.fullImageURL = _smallCardDragSource.fullImageURL;
                newPC.cardIsImage = _smallCardDragSource.cardIsImage;
                newPC.cardIsFile = _smallCardDragSource.cardIsFile;
                newPC.cardIsHTML = _smallCardDragSource.cardIsHTML;
                newPC.cardIsPdf = _smallCardDragSource.cardIsPdf;
                newPC.cardIsVideo = _smallCardDragSource.cardIsVideo;
                // news added to fix mp3 player bugs
                newPC.soundFileURI = _smallCardDragSource.soundFileURI;
                newPC.isScrollable = _smallCardDragSource.isScrollable;
                // added for quiz
                newPC.idToJump = _smallCardDragSource.idToJump;
                newPC.InfoButtonClick += new RoutedEventHandler(PresentationCard_InfoButtonClick);

                // show the drop area where you can drop card in the right position
                CardDropArea.Visibility = Visibility.Visible;
                // sender is the SmallPresentationCard - PresentationSource beacuse thi data is from a SmallPresentationCard
                DragDropEffects de = DragDrop.DoDragDrop(_smallCardDragSource, new DataObject("SmallPresentationCard", newPC, true), DragDropEffects.Copy);
                // this is only for warning you have started the droping before that the card is dropped on the mainscreen - if yes then it must set as false
                isSmallCardDropped = false;
            }

        }

        private void CardDropArea_DragEnter(object sender, DragEventArgs e)
        {
            isCardDropAreaDropEnter = true;
        }
        private void CardDropArea_DragLeave(object sender, DragEventArgs e)
        {
            isCardDropAreaDropEnter = false;
        }
        private void PresentationContent_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // The user can release the mouse over ScrollViewer so outside the CardList but the app have to manage this event
            if ((e.KeyStates == 0) && (!isCardDropAreaDropEnter))
            {
                // erase all the borders contained in the CardList
                CardList.Children.OfType<Border>().ToList().ForEach(b => CardList.Children.Remove(b));
                // Reset the control to contain again other small cards
                CardDropArea.Visibility = Visibility.Hidden;

            }
        }

        void sp_DragOver(object sender, DragEventArgs e)
        {
            // create a fake pc to get the right fake index inside CardList
            if (e.Data.GetDataPresent("SmallPresentationCard"))
            {
                // add another border for the new thumb
                Border b = new Border();
                b.Width = 3;
                b.Height = CardList.ActualHeight;
                // This is only a line to indicate to the user the target drop position
                b.Background = new SolidColorBrush(Color.FromArgb(180, 33, 186, 69));
                // the initial index value, -1, mean that the source is no PC or Border
                int di = -1;
                // if the Eventsource is different from the cardlist then the cursor is beyond the last PC. This happen when "toBorder" - bug in xaml is resolved
                if (e.Source.GetType() == typeof(ScrollViewer))
                {
                    // the current position of the mouse
                    double sx = e.GetPosition(svCardList).X;
                    bool isbeforeLastPC = true;
                    foreach (PresentationCard c in CardList.Children.OfType<PresentationCard>())
                    {
                        // if the target is a PC, but not a border 
                        if (c.GetType() == typeof(PresentationCard))
                        {
                            PresentationCard pc = c;
                            // Uses >= where sp_DragEnter uses >, so a cursor placed exactly on a
                            // card edge picks that card here.
                            if (pc.TranslatePoint(new Point(0, 0), svCardList).X >= sx)
                            {
                                lastDropTarget = pc;
                                // The result counts ucMyBorder slots but also the old marker
                                // Border, which is removed just below, so the saved index can sit
                                // one slot past the intended gap.
                                di = indexOfCard = findPCFakeIndex(lastDropTarget);
                                isbeforeLastPC = false;

                                break;
                            }

                        }
                    }
                    // ATTENTION: if you insert a drop over the latest a Fake border have been created and temporary inserted
                    // This mean that you have insert the drop on a Border also the cursor is over a PC
                    // the main problem is the index of the Source at the end of the CardList. So we have to add a Fake Border!
                    if (isbeforeLastPC)
                    {
                        // update lastDropTarget
                        lastDropTarget = CardList.Children.OfType<PresentationCard>().Last<PresentationCard>();
                        // now create a Fake Border at the end of the CardList
                        di = indexOfCard = CardList.Children.IndexOf(lastDropTarget) + 1;
                        lastBorderIndex = di;
                        // erase all the borders contained in the CardList
                        CardList.Children.OfType<Border>().ToList().ForEach(b1 => CardList.Children.Remove(b1));
                        CardList.Children.Add(b);
                    }
                    else
                    {
                        lastBorderIndex = di;
                        // erase all the borders contained in the CardList
                        CardList.Children.OfType<Border>().ToList().ForEach(b1 => CardList.Children.Remove(b1));
                        // now insert the fake and new border at the righe index
                        CardList.Children.Insert(lastBorderIndex, b);
                    }
                }
                else if (e.Source.GetType() == typeof(PresentationCard))
                {
                    PresentationCard targetCard = e.Source as PresentationCard;
                    targetCard.AllowDrop = true;
                    // try to understand if the Source is from the cardlist
                    di = findPCFakeIndex(targetCard);
                    // The right half of a card puts the marker after it and the left half puts it
                    // before it.
                    if (e.GetPosition(targetCard).X >= (targetCard.ActualWidth / 2))
                        di++;

                    // if we have to really insert the target
                    if (lastBorderIndex != di && di != -1)
                    {
                        // Ok, take the last bordere index
                        lastBorderIndex = di;
                        // erase borders in list
                        CardList.Children.OfType<Border>().ToList<Border>().ForEach(b1 => CardList.Children.Remove(b1));
                        // Insert at specific pos the border
                        CardList.Children.Insert(lastBorderIndex, b);
                    }
                }
            }
        }

        private void RightExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // right width is null - show stack now
            if (RightToolBox.ActualWidth == 0)
            {
                isCanvasActivated = true;
                ActivateCanvasForDraw();
                gridCanvas.Visibility = Visibility.Visible;
                // sync canvas and image
                SyncCanvasSizeImage();

                // set the default cursor and mouse style
                drawCanvas.Cursor = Cursors.Cross;
                // select the brush tristate button - fix a bug where brush button is not selcted when you open right panel first time
                if (lastSelectedBrush != drwBrush)
                {
                    lastSelectedBrush.IsActive = false;
                    lastSelectedBrush = drwBrush;
                    lastSelectedBrush.IsActive = true;
                }
                // The panel opens at a fixed width of 150, whatever width it had before.
                RightToolBox.Width = new GridLength(150);
                RightExpanderIcon.Data = (Geometry)App.Current.Resources["eArrowToRight"];

                dataContext.signalOwner = "main";
                dataContext.ShowHideCanvas = true;
            }
            else
            {
                HideDrawPanel();
                dataContext.signalOwner = "main";
                // When the panel closes, the second screen is told to clear its drawing as well as
                // hide the canvas.
                dataContext.NotifyPropertyChanged("ClearAll");
                dataContext.ShowHideCanvas = false;
            }
        }

        private void LeftExpander_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LeftExpander.Visibility = Visibility.Hidden;
            gsLeftExpander.Visibility = Visibility.Visible;
            // open the panel of the active button
            if (ButtonNotes.isActive)
                ShowHideNotesContainer(true);
            else if (ButtonSearch.isActive)
                ShowHideSearchContainer(true);
            else if (ButtonTheme.isActive)
                ShowHideThemeContainer(true);
            else
                ShowHideNotesContainer(true);
        }

        private void ShowHideNotesContainer(bool Show = true)
        {
            // Uses the non-short-circuit & on two bools, which has the same result as &&; a call
            // with Show false always runs the hide branch.
            if (NotesContainer.Visibility == Visibility.Hidden & Show)
            {
                // if the Width is setted as 0 try to set a start value otherwise it stays at 0
                if (PanelsContainer.ActualWidth == 0)
                    PanelsContainer.Width = new GridLength(leftPanelStartWidth);
                else
                    PanelsContainer.Width = new GridLength(PanelsContainer.ActualWidth);
                // set lazy of the largest notesContainer panel
                PanelsContainer.MaxWidth = this.ActualWidth / 2;
                NotesContainer.Visibility = Visibility.Visible;
                SearchContainer.Visibility = Visibility.Hidden;
                ThemeContainer.Visibility = Visibility.Hidden;
                LeftExpander.Visibility = Visibility.Hidden;
                gsLeftExpander.Visibility = Visibility.Visible;
            }
            else
            {
                NotesContainer.Visibility = Visibility.Hidden;
                PanelsContainer.Width = new GridLength(0);
                LeftExpander.Visibility = Visibility.Visible;
                gsLeftExpander.Visibility = Visibility.Hidden;
            }
        }
        private void ShowHideSearchContainer(bool Show = true)
        {
            if (SearchContainer.Visibility == Visibility.Hidden & Show)
            {
                // if the Width is setted as 0 try to set a start value otherwise it stays at 0
                if (PanelsContainer.ActualWidth == 0)
                    PanelsContainer.Width = new GridLength(leftPanelStartWidth);
                else
                    PanelsContainer.Width = new GridLength(PanelsContainer.ActualWidth);
                // set lazy of the largest notesContainer panel
                PanelsContainer.MaxWidth = this.ActualWidth / 2;
                SearchContainer.Visibility = Visibility.Visible;
                NotesContainer.Visibility = Visibility.Hidden;
                ThemeContainer.Visibility = Visibility.Hidden;
                LeftExpander.Visibility = Visibility.Hidden;
                gsLeftExpander.Visibility = Visibility.Visible;
            }
            else
            {
                SearchContainer.Visibility = Visibility.Hidden;
                PanelsContainer.Width = new GridLength(0);
                LeftExpander.Visibility = Visibility.Visible;
                gsLeftExpander.Visibility = Visibility.Hidden;
                // this is necessary to get the focus to textbox search in the search panel
                FrameworkElement parent = (FrameworkElement)tbPresentationScreenSearch.Parent;
                // Walks up from the text box to the first ancestor that can take focus, stopping
                // at one that is not an IInputElement.
                while (parent != null && parent is IInputElement && !((IInputElement)parent).Focusable)
                {
                    parent = (FrameworkElement)parent.Parent;
                }

                DependencyObject scope = FocusManager.GetFocusScope(tbPresentationScreenSearch);
                // A null parent, or one that is not an IInputElement, gives a null element, which
                // clears the focus in that scope.
                FocusManager.SetFocusedElement(scope, parent as IInputElement);
            }
        }
        private void ShowHideThemeContainer(bool Show = true)
        {
            if (ThemeContainer.Visibility == Visibility.Hidden & Show)
            {
                // if the Width is setted as 0 try to set a start value otherwise it stays at 0
                if (PanelsContainer.ActualWidth == 0)
                    PanelsContainer.Width = new GridLength(leftPanelStartWidth);
                else
                    PanelsContainer.Width = new GridLength(PanelsContainer.ActualWidth);
                // set lazy of the largest notesContainer panel
                PanelsContainer.MaxWidth = this.ActualWidth / 2;
                ThemeContainer.Visibility = Visibility.Visible;
                SearchContainer.Visibility = Visibility.Hidden;
                NotesContainer.Visibility = Visibility.Hidden;
                LeftExpander.Visibility = Visibility.Hidden;
                gsLeftExpander.Visibility = Visibility.Visible;
            }
            else
            {
                PanelsContainer.Width = new GridLength(0);
                ThemeContainer.Visibility = Visibility.Hidden;
                LeftExpander.Visibility = Visibility.Visible;
                gsLeftExpander.Visibility = Visibility.Hidden;
            }
        }

        private void DrawingOnOff_MouseClick(object sender, RoutedEventArgs e)
        {
            ActivateDisactivateCanvasForDraw();
            // Set the value to the dataContext objet in order to comunicate between windows
            dataContext.signalOwner = "main";
            dataContext.DrawingOnOff = DrawingOnOff.isActive;
        }

        private void ucColorButton_MouseClick(object sender, RoutedEventArgs e)
        {
            textBoxEndEdit();
            ucColorButton colorButton = (ucColorButton)sender;
            // The Tag must hold a colour string that ColorConverter can parse, or this throws
            // before either value is set.
            BrushColor.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorButton.Tag.ToString()));
            lastSelectedColor = (Color)ColorConverter.ConvertFromString(colorButton.Tag.ToString());
        }

        private void CategoryClick(object sender, MouseButtonEventArgs e)
        {
            Label l = (Label)sender;
            StackPanel stack = (StackPanel)l.Parent;
            // Only the first StackPanel under the label's parent is toggled, because the loop
            // breaks after one pass.
            foreach (var sp in FindVisualChildren<StackPanel>(stack))
            {
                // hide also previews expanded object
                if (lastExpandedObject != null && lastExpandedObject != sp)
                {
                    lastExpandedObject.Visibility = Visibility.Collapsed;
                }
                // if you can see it, expand it - otherwise hide it
                if (sp.Visibility == Visibility.Collapsed)
                {
                    lastExpandedObject = sp;
                    sp.Visibility = Visibility.Visible;
                }
                else
                {
                    lastExpandedObject = null;
                    sp.Visibility = Visibility.Collapsed;
                }
                break;
            }
        }

        public void OpenSecondScreen(double top, double left, double width, double height, WindowState ws, WindowStyle style, ResizeMode rm, bool topmost)
        {
            // the secondary window is kept globally so that it can be reached from the other windows
            Globals.windowShowPresentation2 = new wShowPresentation2();
            Globals.windowShowPresentation2.DataContext = this.DataContext;
            // release the global reference when the secondary window is closed
            Globals.windowShowPresentation2.Closed += (object sender1, EventArgs e1) => { Globals.windowShowPresentation2 = null; };
            // don't wait SourceInitialized, but set it here - bug solved
            Globals.windowShowPresentation2.Top = top;
            Globals.windowShowPresentation2.Left = left;
            Globals.windowShowPresentation2.Width = width;
            Globals.windowShowPresentation2.Height = height;
            Globals.windowShowPresentation2.SourceInitialized += (snd, arg) =>
            {
                // The window may be closed before its source is initialised, in which case the
                // global is already null.
                if (Globals.windowShowPresentation2 == null) return;
                Globals.windowShowPresentation2.setMainImage = null;
                Globals.windowShowPresentation2.WindowState = ws;
                Globals.windowShowPresentation2.WindowStyle = style;
                Globals.windowShowPresentation2.ResizeMode = rm;
                Globals.windowShowPresentation2.Topmost = topmost;
            };
            Globals.windowShowPresentation2.Show();
            // Runs after Show, so the second window is created before it receives the active
            // index.
            Globals.windowShowPresentation2.setCardCurrentActiveIndex(this.cardCurrentActiveIndex);
            dataContext.signalOwner = "main";
            // The mirror gets the current image only when MainImage.Source is a BitmapImage; any
            // other source type sends null.
            dataContext.externalImage = MainImage.Source as BitmapImage;
            // Sync the canvas with the image
            SyncCanvasSizeImage();
            // Set the video at the start time
            meVideoPlayer.Position = new TimeSpan(0);
            // Get values from the buttons pressed in the main window and assign to the sencond
            dataContext.signalOwner = "main";
            dataContext.buttonDrawingIsActive = DrawingOnOff.isActive;
            dataContext.isCanvasActivated = isCanvasActivated;
        }

    }
}
