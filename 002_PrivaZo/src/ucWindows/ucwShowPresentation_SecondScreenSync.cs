/*
 * Builds the category sidebar from three fixed entries plus database rows, and mirrors
 * presentation activity by reacting to change signals from a shared DC_Canvas object. The signal
 * handler reads the sender's state and applies it here: browser address, white screen, video
 * state, active card, card order, and the drawing shapes. Drawing follows a fixed order of
 * signals. Repeated Draw* signals build one in-progress shape, kept in a field (rect, elip, arrow,
 * currentPath, tb), and the matching *Done signal wraps that shape in a selectable ContentControl.
 * Remote coordinates are rescaled by the ratio of the stored miSecondScreen size to the local
 * canvas size. The file also holds keyboard shortcuts, saving the card order to Globals, touch
 * dragging of cards and horizontal wheel scrolling.
 */
using CefSharp.Wpf;
using FontAwesome.WPF;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Threading;
using System.IO.Compression;
using NReco.VideoConverter;
using PrivaZo.Classes;
using PrivaZo.UserControls;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// Interaktionslogik für ucwShowPresentation.xaml
    /// </summary>
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// Rebuilds CategoryContainer from scratch, with each group preceded by a toolbar-style
        /// separator. The first group holds three fixed own-media entries; after it comes one group
        /// per top-level module chapter with its subchapters. Any exception is logged through
        /// Globals.SaveErrorToFile, and whatever was added before the failure stays in the
        /// container.
        /// </summary>
        private void fillCategoryCardContainer()
        {
            try
            {
                // Clearing first makes the method repeatable; without it, each call would append
                // another copy of every group.
                CategoryContainer.Children.Clear();

                Separator topSeparator = new Separator();
                // ToolBar.SeparatorStyleKey gives the separator the thin toolbar look instead of
                // the default separator style.
                topSeparator.Style = (Style)FindResource(ToolBar.SeparatorStyleKey);
                CategoryContainer.Children.Add(topSeparator);

                StackPanel spAdded = new StackPanel();

                Label lAdded = new Label();
                lAdded.Content = "Eigene Medieninhalte";
                lAdded.FontWeight = FontWeights.SemiBold;
                lAdded.Margin = new Thickness(15, 7, 0, 7);
                lAdded.Padding = new Thickness(0);
                lAdded.FontFamily = new System.Windows.Media.FontFamily("Arial");
                lAdded.FontSize = 14;
                lAdded.Cursor = Cursors.Hand;
                // The label is the clickable group header routed to CategoryClick. The sub panel
                // under it starts collapsed, so its entries only appear once something changes
                // that Visibility.
                lAdded.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(CategoryClick);

                StackPanel spAddedSub = new StackPanel();
                spAddedSub.Margin = new Thickness(15, 0, 0, 0);
                spAddedSub.Visibility = Visibility.Collapsed;

                // The two arrays are parallel: index i pairs a title with a hex color, and the
                // loop bound of 3 must match their length.
                string[] arrTitle = { "Eigene Medieninhalte", "Weißwand", "Magnettafel" };
                string[] arrColors = { "#f2a639", "#007cc6", "#30842f" };

                for (int i = 0; i < 3; i++)
                {
                    TextWithColorBox tb = new TextWithColorBox();
                    tb.Text = arrTitle[i];
                    tb.BoxColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arrColors[i]));
                    // The fixed entries get synthetic IDs instead of database chapter IDs; i = 0
                    // gives "folder1" and i = 2 gives "folder3".
                    tb.chapterID = "folder" + (i + 1);

                    spAddedSub.Children.Add(tb);
                }

                spAdded.Children.Add(lAdded);
                spAdded.Children.Add(spAddedSub);

                CategoryContainer.Children.Add(spAdded);

                // Returns one row per top-level chapter (parent_id IS NULL) of the modules listed
                // in Globals.sAccessedIDS, ordered by chapter sort. The ID list is placed into the
                // IN clause as given, so it must already be in SQL list form. The column c.id is
                // the chapter ID that the subchapter query uses as its parent.
                List<Dictionary<String, String>> modules = db.Execute("SELECT m.image, m.caption, c.id, m.id as mid FROM modules m INNER JOIN chapters c ON m.id=c.module_id WHERE c.parent_id IS NULL AND m.id IN (" + Globals.sAccessedIDS + ") ORDER BY c.sort");

                for (int i = 0; i < modules.Count; i++)
                {
                    Dictionary<String, String> module = modules[i];

                    Separator seperator = new Separator();
                    seperator.Style = (Style)FindResource(ToolBar.SeparatorStyleKey);
                    CategoryContainer.Children.Add(seperator);

                    StackPanel sp1 = new StackPanel();

                    Label label1 = new Label();
                    label1.Content = module["caption"];
                    label1.FontWeight = FontWeights.SemiBold;
                    label1.Margin = new Thickness(15, 7, 0, 7);
                    label1.Padding = new Thickness(0);
                    label1.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    label1.FontSize = 14;
                    label1.Cursor = Cursors.Hand;
                    label1.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(CategoryClick);

                    StackPanel sp2 = new StackPanel();
                    sp2.Margin = new Thickness(15, 0, 0, 0);
                    sp2.Visibility = Visibility.Collapsed;

                    // Loads the subchapters of this top-level chapter that are not hidden, not
                    // deactivated and not user-created. Single quotes in the ID are doubled so the
                    // value stays inside the SQL literal, and a null ID becomes an empty literal.
                    List<Dictionary<String, String>> chapters = db.Execute("SELECT * FROM chapters WHERE parent_id='" + (module["id"] ?? "").Replace("'", "''") + "' AND is_hidden=0 AND is_deactivated=0 AND is_created_by_user=0 ORDER BY sort");

                    for (int d = 0; d < chapters.Count; d++)
                    {
                        Dictionary<String, String> chapter = chapters[d];

                        TextWithColorBox tb = new TextWithColorBox();
                        // Entries are numbered from 1 in query order; the third row, for example,
                        // reads "3 " followed by its title_de value.
                        tb.Text = (d + 1).ToString() + " " + chapter["title_de"];
                        // getColorAttribute turns the stored color into a string for
                        // ColorConverter. If that string cannot be parsed, ConvertFromString
                        // throws and the catch below stops the whole rebuild partway.
                        tb.BoxColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(getColorAttribute(chapter["color"])));
                        tb.chapterID = chapter["id"];

                        sp2.Children.Add(tb);
                    }

                    sp1.Children.Add(label1);
                    sp1.Children.Add(sp2);

                    CategoryContainer.Children.Add(sp1);
                }
            }
            catch (Exception eee)
            {
                Globals.SaveErrorToFile(eee);
            }
        }

        /// <summary>
        /// Applies signals raised by the shared DC_Canvas to this view; PropertyName picks the
        /// action and the data comes from the sender. Signals whose signalOwner is "main" are
        /// ignored, so this instance does not re-apply changes it raised itself.
        /// </summary>
        private void dataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This local variable shadows the field of the same name; the cases that write
            // this.dataContext (jumpTo, lastObjectSelected, lastControlName) read the field
            // instead.
            DC_Canvas dataContext = sender as DC_Canvas;

            //wenn das Signal der eigene Monitor gesendet hat
            if (dataContext.signalOwner == "main") return;

            //Änderung der pos der Elemente beim zweiten Monitor berücksichtigen
            double cw = drawCanvas.ActualWidth;
            // The scale factors map remote coordinates into this canvas: tw = w / cw and th = h /
            // ch, and remote values are divided by them. For example, w = 1920 and cw = 960 give
            // tw = 2, so a remote left of 400 becomes 200 here.
            double ch = drawCanvas.ActualHeight;
            double w = dataContext.miSecondScreen.Width;
            double h = dataContext.miSecondScreen.Height;

            double tw, th;

            // An unmeasured canvas or a zero stored size falls back to a factor of 1, which avoids
            // dividing by zero and leaves coordinates unscaled.
            if (cw > 0 && w > 0)
                tw = w / cw;
            else
                tw = 1;

            if (ch > 0 && h > 0)
                th = h / ch;
            else
                th = 1;

            // A new wrapper is created for every signal, but only the *Done cases add it to the
            // canvas. It gets DesignerItemStyle only when the select tool drwSelect was the last
            // brush chosen.
            ContentControl cc = new ContentControl();
            if (lastSelectedBrush == drwSelect) cc.Style = (Style)FindResource("DesignerItemStyle");
            // The remote element being resized, moved or rotated; the Item* cases copy its size,
            // position or transform.
            ContentControl selectedElement = this.dataContext.lastObjectSelected as ContentControl;

            try
            {
                switch (e.PropertyName)
                {
                    case "browserURLChanged":
                        // Assigning Address makes the embedded browser navigate to the URL held by
                        // the sender.
                        wbMainHTML.Address = dataContext.browserURL;
                        break;
                    case "CanvasSaved":
                        // The load button is enabled and green only while this canvas has drawn
                        // children; otherwise it is grey and disabled.
                        if (drawCanvas.Children.Count > 0)
                        {
                            drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF21BA45"));
                            drwLoad.IsDisabled = false;
                        }
                        else
                        {
                            drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));
                            drwLoad.IsDisabled = true;
                        }
                        break;
                    case "LoadCanvas":

                        // Loads the saved drawing for the active card from
                        // cachePath\dbcache\<teacherID>\saved\<cardID>.xml. If that slot holds a
                        // placeholder, the as-cast yields null, and reading cardID throws into the
                        // outer catch.
                        PresentationCard card = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                        string sDirPath = Globals.cachePath + "dbcache\\" + Globals.teacherID + "\\saved";
                        string sFilePath = sDirPath + "/" + card.cardID + ".xml";
                        bLoadCanvas(sFilePath);

                        break;
                    case "DrawingOnOff":
                        DrawingOnOff.isActive = dataContext.DrawingOnOff;
                        ActivateDisactivateCanvasForDraw();
                        break;
                    case "WhiteScreen":
                        // Both toggle directions clear the drawings. Content is hidden through
                        // opacity 0 rather than Visibility, so the elements keep their place in
                        // the layout.
                        drawCanvas.Children.Clear();

                        WhiteScreen.isActive = dataContext.whiteScreen;
                        if (dataContext.whiteScreen)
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
                        // The canvas is resized to match the image only after it becomes visible.
                        SyncCanvasSizeImage();
                        break;
                    case "HideCanvas":
                        gridCanvas.Visibility = Visibility.Collapsed;
                        HideDrawPanel();
                        break;
                    case "VideoPlayPause":
                        // isVideoPlaying mirrors the remote state so that the F5 and period
                        // shortcuts in Window_PreviewKeyUp choose the right action.
                        isVideoPlaying = dataContext.videoPlayPause;
                        if (dataContext.videoPlayPause)
                        {
                            bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PauseCircle;
                            meVideoPlayer.Play();
                        }
                        else
                        {
                            bVideoPlayPause.ButtonIcon = FontAwesomeIcon.PlayCircle;
                            meVideoPlayer.Pause();
                        }
                        break;
                    case "SetVideoPosition":
                        double dTime = dataContext.videoPosition;
                        // videoPosition is in ticks and is scaled to the progress bar. For
                        // example, 30 s into a 120 s video with Maximum 100 gives 25. This needs
                        // an opened medium whose NaturalDuration has a TimeSpan; otherwise it
                        // throws into the outer catch.
                        VideoProgress.Value = (dTime / meVideoPlayer.NaturalDuration.TimeSpan.Ticks) * VideoProgress.Maximum;
                        meVideoPlayer.Position = new TimeSpan(((long)dTime));
                        break;
                    case "Pause":
                        gridPause.Visibility = Visibility.Visible;
                        break;
                    case "Resume":
                        gridPause.Visibility = Visibility.Hidden;
                        break;
                    case "ChangeCard":
                        // Drawings belong to the card being left, so they are cleared, and the
                        // eraser is disabled because nothing is left to erase.
                        drawCanvas.Children.Clear();
                        drwErase.IsDisabled = true;

                        cardCurrentActiveIndex = dataContext.cardActiveIndex;

                        PresentationCard cardPrev = CardList.Children[dataContext.cardPrevIndex] as PresentationCard;

                        //wenn die karte selber angeklickt wird
                        if (dataContext.cardPrevIndex == cardCurrentActiveIndex)
                        {
                            cardPrev.imagesCollectionPointer = dataContext.imagesCollectionPointer;
                            showViewZone(ref cardPrev);
                            return;
                        }

                        cardPrev.setInactive();

                        var controlAtIndex = CardList.Children[cardCurrentActiveIndex];
                        // A ucMyBorder in the target slot is a placeholder. It is replaced by a
                        // full PresentationCard built from dCardList by cardID, inserted at the
                        // same index so indexes stay aligned with the sender's.
                        if (controlAtIndex.GetType() == typeof(ucMyBorder))
                        {
                            ucMyBorder fakeCard = (ucMyBorder)controlAtIndex;
                            cardPrev = getPresentationCard(dCardList[fakeCard.cardID]);
                            CardList.Children.Remove(fakeCard);

                            CardList.Children.Insert(cardCurrentActiveIndex, cardPrev);
                        }

                        // Re-reading the slot makes cardPrev refer to the newly active card,
                        // whether it was already there or was just inserted.
                        cardPrev = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
                        cardPrev.imagesCollectionPointer = dataContext.imagesCollectionPointer;
                        cardPrev.setActive();

                        // The flag is raised before showViewZone, so that call runs with
                        // callFromContext set.
                        callFromContext = true;
                        showViewZone(ref cardPrev);
                        fillNotesAndCheatSheet(cardPrev.cardID);
                        centerCardInCardList(ref cardPrev);

                        break;
                    case "JumpTo":
                        PresentationCard jumpCard = this.dataContext.jumpTo;

                        showViewZone(ref jumpCard);
                        break;
                    case "ReorderCards":

                        // reorderIndexes holds the source index and the target index. The card is
                        // removed and then inserted at the target within the shortened list, so
                        // [0, 3] moves the first card to position 3. A placeholder at the source
                        // fails the cast, and the reorder is skipped.
                        int[] iIndexes = dataContext.reorderIndexes;

                        PresentationCard cardReorder = CardList.Children[iIndexes[0]] as PresentationCard;
                        if (cardReorder == null) break;

                        CardList.Children.Remove(cardReorder);
                        CardList.Children.Insert(iIndexes[1], cardReorder);

                        break;
                    case "DrawRectangle":
                        //Checking if the object is already exists
                        if (rect == null || rect.Name != dataContext.rect.Name)
                            rect = (Rectangle)Clone(dataContext.rect);
                        if (!drawCanvas.Children.Contains(rect))
                            drawCanvas.Children.Add(rect);

                        Canvas.SetLeft(rect, Canvas.GetLeft(dataContext.rect) / tw);
                        Canvas.SetTop(rect, Canvas.GetTop(dataContext.rect) / th);
                        // The size comes from ShapeSize, given the remote Width and ActualWidth,
                        // and is divided by the scale factor like the position.
                        rect.Width = ShapeSize(dataContext.rect.Width, dataContext.rect.ActualWidth) / tw;
                        rect.Height = ShapeSize(dataContext.rect.Height, dataContext.rect.ActualHeight) / th;

                        break;
                    case "DrawCircle":
                        // Follows the same reuse-by-Name pattern as the rectangle case.
                        if (elip == null || elip.Name != dataContext.elip.Name)
                            elip = (Ellipse)Clone(dataContext.elip);
                        if (!drawCanvas.Children.Contains(elip))
                            drawCanvas.Children.Add(elip);

                        Canvas.SetLeft(elip, Canvas.GetLeft(dataContext.elip) / tw);
                        Canvas.SetTop(elip, Canvas.GetTop(dataContext.elip) / th);
                        elip.Width = ShapeSize(dataContext.elip.Width, dataContext.elip.ActualWidth) / tw;
                        elip.Height = ShapeSize(dataContext.elip.Height, dataContext.elip.ActualHeight) / th;

                        break;
                    case "DrawArrow":
                        if (arrow == null || arrow.Name != dataContext.arrow.Name)
                            arrow = (ArrowLine)Clone(dataContext.arrow);
                        if (!drawCanvas.Children.Contains(arrow))
                            drawCanvas.Children.Add(arrow);

                        // The arrow has no Canvas position of its own; each endpoint is scaled
                        // separately.
                        arrow.X1 = dataContext.arrow.X1 / tw;
                        arrow.Y1 = dataContext.arrow.Y1 / th;
                        arrow.X2 = dataContext.arrow.X2 / tw;
                        arrow.Y2 = dataContext.arrow.Y2 / th;

                        break;
                    case "DrawBrush":
                        if (currentPath == null || currentPath.Name != dataContext.currentPath.Name)
                            currentPath = (System.Windows.Shapes.Path)Clone(dataContext.currentPath);
                        if (!drawCanvas.Children.Contains(currentPath))
                            drawCanvas.Children.Add(currentPath);

                        // The figure is cloned so that rescaling its points does not change the
                        // sender's figure. Each point is divided by the scale factors, so a remote
                        // segment at (300, 90) with tw = 2 and th = 1.5 lands at (150, 60).
                        brush = dataContext.brush.Clone();

                        brush.StartPoint = new Point(dataContext.brush.StartPoint.X / tw, dataContext.brush.StartPoint.Y / th);
                        foreach (System.Windows.Media.LineSegment segment in brush.Segments)
                        {
                            segment.Point = new Point(segment.Point.X / tw, segment.Point.Y / th);
                        }

                        currentPath.Data = new PathGeometry { Figures = { brush } };
                        // currentFigure keeps the scaled figure for BrushDone, which passes it to
                        // ConvertPathToImage.
                        currentFigure = brush;

                        currentPath.Width = dataContext.currentPath.ActualWidth / tw;
                        currentPath.Height = dataContext.currentPath.ActualHeight / th;

                        break;
                    case "StartTextEdit":

                        // Finds the local wrapper whose Name matches the remote one and starts
                        // editing the first match only.
                        foreach (ContentControl wrapper in FindVisualChildren<ContentControl>(drawCanvas))
                        {
                            if (wrapper.Name == dataContext.ccForTb.Name)
                            {
                                StartEditText(wrapper);
                                break;
                            }
                        }

                        break;
                    case "DrawText":
                        if (tb == null || tb.Name != dataContext.tb.Name)
                        {
                            // The Name is copied explicitly after cloning because the lookup below
                            // matches text boxes by Name.
                            tb = (TextBox)Clone(dataContext.tb);
                            tb.Name = dataContext.tb.Name;
                        }

                        bool bControlAlreadyAdded = false;
                        // The visual-tree search also finds text boxes already nested inside
                        // wrappers. If one with this Name exists, that instance replaces the
                        // clone, so the text lands in the visible box.
                        foreach (TextBox addedTb in FindVisualChildren<TextBox>(drawCanvas))
                        {
                            if (addedTb.Name == tb.Name)
                            {
                                bControlAlreadyAdded = true;
                                tb = addedTb;
                                break;
                            }
                        }

                        if (!bControlAlreadyAdded)
                        {
                            drawCanvas.Children.Add(tb);
                        }

                        ContentControl ccForTb;
                        // A TextBox inside a Viewbox is already wrapped, and its wrapper is found
                        // through Viewbox → Grid → ContentControl. If the Viewbox's parent is not
                        // a Grid, the as-cast gives null, accessing its Parent throws, and the
                        // catch falls back to Viewbox → ContentControl.
                        if (tb.Parent is Viewbox)
                        {
                            try
                            {
                                ccForTb = (((tb.Parent as Viewbox).Parent as Grid).Parent as ContentControl);
                            }
                            catch
                            {
                                ccForTb = (tb.Parent as Viewbox).Parent as ContentControl;
                            }
                        }
                        else
                        {
                            // An unwrapped text box is placed directly on the canvas. Its font
                            // size is twice the local BrushSize value, divided by tw.
                            Canvas.SetLeft(tb, Canvas.GetLeft(dataContext.tb) / tw);
                            Canvas.SetTop(tb, Canvas.GetTop(dataContext.tb) / th);
                            tb.FontSize = (BrushSize.Value * 2) / tw;
                        }

                        // TbDC_TextChanged is detached before the mirrored text is assigned, so
                        // the assignment does not fire it; it is not attached again here.
                        tb.TextChanged -= TbDC_TextChanged;
                        tb.Text = dataContext.tb.Text;

                        if (tb.Parent is Viewbox)
                        {
                            try
                            {
                                ccForTb = (((tb.Parent as Viewbox).Parent as Grid).Parent as ContentControl);
                            }
                            catch
                            {
                                ccForTb = (tb.Parent as Viewbox).Parent as ContentControl;
                            }

                            // The wrapper width changes only when the longest line length changes,
                            // in steps of ContentControlWidthStep per character; the height is
                            // lines × ContentControlHeightStep. For example, a 12-character line
                            // with a step of 10 gives a width of 120, and 3 lines with a step of
                            // 20 give a height of 60.
                            int iMaxLenString = findMaxStringLength(tb);
                            if (iMaxLenString != TextBoxLastLongestLength)
                            {
                                TextBoxLastLongestLength = iMaxLenString;
                                double dStepWidth = TextBoxLastLongestLength * ContentControlWidthStep;
                                ccForTb.Width = dStepWidth;
                            }

                            int iLines = tb.LineCount;
                            ccForTb.Height = iLines * ContentControlHeightStep;
                        }

                        break;
                    case "RectangleDone":
                        // Finishing a shape moves it off the canvas into the wrapper at the same
                        // position and size. Its own size becomes NaN so it fills the wrapper, and
                        // hit testing is turned off so clicks reach the wrapper.
                        if (rect == null) break;

                        Canvas.SetTop(cc, Canvas.GetTop(rect));
                        Canvas.SetLeft(cc, Canvas.GetLeft(rect));
                        cc.Width = rect.ActualWidth;
                        cc.Height = rect.ActualHeight;
                        drawCanvas.Children.Remove(rect);
                        rect.Width = Double.NaN;
                        rect.Height = Double.NaN;

                        rect.IsHitTestVisible = false;
                        cc.Content = rect;
                        // The "uc_" prefix plus the shape's Name is the key that EraseLast and the
                        // Item* cases match against lastControlName.
                        cc.Name = "uc_" + rect.Name;

                        // Clicking a wrapper deselects all others, marks this one selected,
                        // records it as lastControlSelected and enables the eraser.
                        cc.PreviewMouseLeftButtonDown += delegate (object cc_, MouseButtonEventArgs args)
                        {
                            deselectAllContentControls();
                            Selector.SetIsSelected((Control)cc_, true);
                            lastControlSelected = (ContentControl)cc_;
                            drwErase.IsDisabled = false;
                        };

                        drawCanvas.Children.Add(cc);

                        break;
                    case "CircleDone":
                        // The wrapping steps are the same as for the rectangle, using the elip
                        // field.
                        Canvas.SetTop(cc, Canvas.GetTop(elip));
                        Canvas.SetLeft(cc, Canvas.GetLeft(elip));
                        cc.Width = elip.ActualWidth;
                        cc.Height = elip.ActualHeight;
                        drawCanvas.Children.Remove(elip);
                        elip.Width = Double.NaN;
                        elip.Height = Double.NaN;

                        elip.IsHitTestVisible = false;
                        cc.Content = elip;
                        cc.Name = "uc_" + elip.Name;

                        cc.PreviewMouseLeftButtonDown += delegate (object cc_, MouseButtonEventArgs args)
                        {
                            deselectAllContentControls();
                            Selector.SetIsSelected((Control)cc_, true);
                            lastControlSelected = (ContentControl)cc_;
                            drwErase.IsDisabled = false;
                        };

                        drawCanvas.Children.Add(cc);
                        break;
                    case "ArrowDone":
                        // The wrapper is the endpoints' bounding box padded by 3 on each side; X1
                        // = 50 and X2 = 150 give a left of 47 and a width of 106.
                        Canvas.SetTop(cc, Math.Min(arrow.Y1, arrow.Y2) - 3);
                        Canvas.SetLeft(cc, Math.Min(arrow.X1, arrow.X2) - 3);
                        cc.Width = Math.Max(arrow.X1, arrow.X2) - Math.Min(arrow.X1, arrow.X2) + 6;
                        cc.Height = Math.Max(arrow.Y1, arrow.Y2) - Math.Min(arrow.Y1, arrow.Y2) + 6;
                        drawCanvas.Children.Remove(arrow);

                        // The endpoints are rewritten relative to the wrapper while keeping their
                        // direction: the smaller one goes to 0 and the other to the size minus 6.
                        // A width of 106 therefore gives 0 and 100.
                        if (arrow.X1 < arrow.X2)
                        {
                            arrow.X1 = 0;
                            arrow.X2 = cc.Width - 6;
                        }
                        else
                        {
                            arrow.X1 = cc.Width - 6;
                            arrow.X2 = 0;
                        }

                        if (arrow.Y1 < arrow.Y2)
                        {
                            arrow.Y1 = 0;
                            arrow.Y2 = cc.Height - 6;
                        }
                        else
                        {
                            arrow.Y1 = cc.Height - 6;
                            arrow.Y2 = 0;
                        }

                        // Stretch.Fill makes the line scale with the wrapper when it is later
                        // resized.
                        arrow.Stretch = Stretch.Fill;
                        arrow.IsHitTestVisible = false;
                        cc.Content = arrow;
                        cc.Name = "uc_" + arrow.Name;

                        cc.PreviewMouseLeftButtonDown += delegate (object cc_, MouseButtonEventArgs args)
                        {
                            deselectAllContentControls();
                            Selector.SetIsSelected((Control)cc_, true);
                            lastControlSelected = (ContentControl)cc_;
                            drwErase.IsDisabled = false;
                        };

                        drawCanvas.Children.Add(cc);
                        break;
                    case "BrushDone":
                        if (currentPath == null) return;

                        // The descendant bounds give the stroke's top-left corner on the canvas,
                        // which becomes the wrapper position.
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(currentPath);

                        Canvas.SetTop(cc, bounds.Top);
                        Canvas.SetLeft(cc, bounds.Left);

                        drawCanvas.Children.Remove(currentPath);

                        // The stroke is turned into a bitmap, and cnvs must be set before Convert.
                        // If the conversion throws, the handler returns and the path stays removed
                        // from the canvas.
                        ConvertPathToImage convPath = new ConvertPathToImage(currentPath, currentFigure);
                        convPath.cnvs = drawCanvas;

                        BitmapImage strokeImage;

                        try
                        {
                            strokeImage = convPath.Convert();
                        }
                        catch
                        {
                            return;
                        }

                        // The wrapper takes the bitmap's size, and the image uses NaN size with
                        // Fill so that it scales with the wrapper.
                        cc.Width = strokeImage.Width;
                        cc.Height = strokeImage.Height;

                        Image image = new Image();
                        image.Source = strokeImage;
                        image.IsHitTestVisible = false;

                        image.Width = double.NaN;
                        image.Height = double.NaN;

                        image.Stretch = Stretch.Fill;
                        cc.Content = image;
                        cc.Name = "uc_" + currentPath.Name;

                        cc.PreviewMouseLeftButtonDown += delegate (object cc_, MouseButtonEventArgs args)
                        {
                            deselectAllContentControls();
                            Selector.SetIsSelected((Control)cc_, true);
                            lastControlSelected = (ContentControl)cc_;
                            drwErase.IsDisabled = false;
                        };

                        drawCanvas.Children.Add(cc);
                        break;
                    case "TextDone":
                        if (tb == null) return;

                        // Passing true to EndTextEdit finishes editing of the current text box.
                        EndTextEdit(tb, true);

                        break;
                    case "ClearAll":

                        drawCanvas.Children.Clear();
                        drwErase.IsDisabled = true;

                        break;
                    case "EraseLast":

                        // Removes every wrapper named lastControlName, stepping the index back
                        // after each removal. Each child is cast to ContentControl, so a child of
                        // another type throws and ends the case through the outer catch.
                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            ContentControl delete = (ContentControl)drawCanvas.Children[i];
                            if (delete.Name == this.dataContext.lastControlName)
                            {
                                drawCanvas.Children.Remove(delete);
                                // The next child has moved into this slot.
                                i--;
                            }
                        }

                        break;
                    case "ItemResize":

                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            ContentControl wrapper = (ContentControl)drawCanvas.Children[i];
                            if (wrapper.Name == this.dataContext.lastControlName)
                            {
                                // Copies the remote selected element's size and position, scaled,
                                // to the first wrapper with the matching Name.
                                wrapper.Width = selectedElement.ActualWidth / tw;
                                wrapper.Height = selectedElement.ActualHeight / th;
                                Canvas.SetTop(wrapper, Canvas.GetTop(selectedElement) / th);
                                Canvas.SetLeft(wrapper, Canvas.GetLeft(selectedElement) / tw);
                                break;
                            }
                        }

                        break;
                    case "ItemMove":

                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            // A try around each child skips children that are not ContentControls,
                            // so one of them does not end the whole loop.
                            try
                            {
                                ContentControl wrapper = (ContentControl)drawCanvas.Children[i];
                                if (wrapper.Name == this.dataContext.lastControlName)
                                {
                                    Canvas.SetTop(wrapper, Canvas.GetTop(selectedElement) / th);
                                    Canvas.SetLeft(wrapper, Canvas.GetLeft(selectedElement) / tw);
                                    break;
                                }
                            }
                            catch { }
                        }

                        break;
                    case "ItemRotate":

                        for (int i = 0; i < drawCanvas.Children.Count; i++)
                        {
                            try
                            {
                                ContentControl wrapper = (ContentControl)drawCanvas.Children[i];
                                if (wrapper.Name == this.dataContext.lastControlName)
                                {
                                    // The remote element's RenderTransform object is assigned by
                                    // reference, so both elements share one transform.
                                    // InvalidateMeasure asks for a new layout pass.
                                    wrapper.RenderTransform = selectedElement.RenderTransform;
                                    wrapper.InvalidateMeasure();
                                    break;
                                }
                            }
                            catch { }
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception eee)
            {
                Globals.SaveErrorToFile(eee);
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The video shortcuts work only while the player is visible: Space toggles, F5 plays
            // when paused and period pauses when playing.
            if (e.Key == Key.Space && meVideoPlayer.Visibility == Visibility.Visible)
            {
                videoPlayPause();
            }

            if (e.Key == Key.F5 && meVideoPlayer.Visibility == Visibility.Visible && !isVideoPlaying)
            {
                videoPlay();
            }

            if (e.Key == Key.OemPeriod && meVideoPlayer.Visibility == Visibility.Visible && isVideoPlaying)
            {
                videoPause();
            }

            IInputElement foc = Keyboard.FocusedElement;
            // While focus is in a text box inside a Viewbox inside a Grid, which is a wrapped
            // annotation being edited, the key is consumed and returns early. This stops the arrow
            // and page keys from changing cards while typing.
            if (foc is System.Windows.Controls.TextBox && ((foc as System.Windows.Controls.TextBox).Parent is Viewbox))
            {
                if (((foc as System.Windows.Controls.TextBox).Parent as Viewbox).Parent is System.Windows.Controls.Grid)
                {
                    e.Handled = true;

                    return;
                }
            }

            // Right or PageDown moves to the next card, and Left or PageUp to the previous one.
            if (e.Key == Key.Right || e.Key == Key.Next)
                ChangeActiveCardByDirection("right");
            if (e.Key == Key.Left || e.Key == Key.Prior)
                ChangeActiveCardByDirection("left");

            // Every key that reaches this point is marked handled, whether or not it matched a
            // shortcut.
            e.Handled = true;
        }

        /// <summary>
        /// Speichere alle Karten im Globals
        /// </summary>
        public void saveCardsState()
        {
            // Appends every card ID to Globals.lCards in display order, placeholders included. The
            // list is appended to here, not cleared.
            for (int i = 0; i < CardList.Children.Count; i++)
            {
                var cardnode = CardList.Children[i];
                
                if (cardnode.GetType() == typeof(PresentationCard))
                {
                    PresentationCard card = cardnode as PresentationCard;
                    Globals.lCards.Add(card.cardID);

                    // The stored index counts placeholders as well, so it matches the active
                    // card's position in lCards.
                    if (card.isActive) Globals.lCardsSelectedID = CardList.Children.IndexOf(card);
                }

                if (cardnode.GetType() == typeof(ucMyBorder))
                {
                    ucMyBorder card = cardnode as ucMyBorder;
                    Globals.lCards.Add(card.cardID);
                }
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing activation ends any text edit in progress.
            textBoxEndEdit();
        }

        /****** Touch Bereich ******/

        private void sp_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Records where the touch started and on which card; no drag has started yet.
            _isTouchDown = true;
            _touchStartPoint = e.GetTouchPoint(CardList).Position;
            _touchDragSource = e.Source as PresentationCard;
        }

        private void sp_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // _isTouchDown will be "true" when the source object is capturing touches
            // _isTouchDragging will be "true" when you are dragging content across the object

            if (_isTouchDown && !_isTouchDragging)
            {
                // ===================================================================================
                // This code will detect a drag in the TouchMove event 
                // Perform a drag based on _isTouchDown
                // Make a note that the object is being dragged with _isTouchDragging
                // ===================================================================================
                Point currentPoint = e.GetTouchPoint(CardList).Position;
                // A drag starts only after the finger moves past the system minimum drag distance
                // on either axis, so a tap does not become a drag.
                if (Math.Abs(currentPoint.X - _touchStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(currentPoint.Y - _touchStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _isTouchDragging = true;
                    // The dragged card's original list index is stored before the drag begins.
                    _startIndexOfTouchDragElement = CardList.Children.IndexOf(_touchDragSource);

                    // The proxy copies the dragged card's visible properties and serves as the
                    // drag source, while the data object carries the original card under the
                    // format "PresentationCard". DoDragDrop returns only when the drag ends.
                    PresentationCard proxy = new PresentationCard()
                    {
                        CardImage = _touchDragSource.CardImage,
                        isRedLineVisible = _touchDragSource.isRedLineVisible,
                        isCheckBoxVisible = Visibility.Hidden,
                        isDownArrowVisible = Visibility.Hidden,
                        isDeleteButtonVisible = true,
                        isImagesCircleVisible = _touchDragSource.isImagesCircleVisible,
                        cardID = _touchDragSource.cardID
                    };

                    DragDrop.DoDragDrop(proxy, new DataObject("PresentationCard", _touchDragSource, true), DragDropEffects.Copy);
                }
            }
        }

        private void sp_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Both flags are reset so the next TouchDown starts a fresh gesture.
            _isTouchDown = false;
            _isTouchDragging = false;
        }

        private void SvCardList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // ===================================================================================
            // This code will respond to the MouseWheel event by handling horizontal scrolling
            // ===================================================================================      
            ScrollViewer viewer = (ScrollViewer)sender;
            // The wheel scrolls horizontally: the offset drops by Delta, so a wheel-up notch of
            // Delta 120 scrolls 120 units left. Marking the event handled suppresses the default
            // vertical scrolling.
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
            _isScrolled = false; // if the page is being moved away with the MouseWheel, set _isScrolled to false
            e.Handled = true;
        }
    }
}
