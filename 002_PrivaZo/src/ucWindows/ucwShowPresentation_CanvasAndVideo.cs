/*
 * Runs the presentation view's drawing overlay, slide-type filters, video progress bar, side-panel
 * splitters, full-screen toggles and view reset. Drawing is switched on by wiring mouse handlers
 * onto drawCanvas. On mouse-up, the shape built during the drag by the tool in lastSelectedBrush
 * is wrapped in a ContentControl and announced through dataContext with signalOwner set to "main".
 * A timer moves the video progress bar from meVideoPlayer.Position; dragging the bar only changes
 * its value until mouse-up seeks the player. Panel sizes set with the splitters are written to
 * teacher_settings and saved through Globals.dbcontext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PrivaZo.Classes;
using PrivaZo.UserControls;

namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// Turns the shape drawn during the current drag into a selectable canvas object. The tool
        /// named by lastSelectedBrush picks the shape field to finalize (rect, currentPath, elip or
        /// arrow). The shape is placed in a new ContentControl at the shape's canvas position and
        /// size, and the wrapper is added to drawCanvas. If the tool's shape field is null, the
        /// mouse capture is released and nothing is added.
        /// </summary>
        private void canvas_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any exception is logged through Globals.SaveErrorToFile, so a failing finish leaves
            // the drag state as it was.
            try
            {
                // The wrapper that holds the finished shape; it carries the canvas position and
                // size, and the shape inside fills it.
                ContentControl ccObject = new ContentControl();

                switch (lastSelectedBrush.Name)
                {
                    case "drwRectangle":
                        // A mouse-up with no rectangle under construction, for example a click
                        // without a drag, only ends the capture.
                        if (rect == null)
                        {
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }

                        // Position and size are read from the live rectangle before it is removed,
                        // because ActualWidth and ActualHeight come from the last layout pass on
                        // the canvas.
                        Canvas.SetTop(ccObject, Canvas.GetTop(rect));
                        Canvas.SetLeft(ccObject, Canvas.GetLeft(rect));
                        ccObject.Width = rect.ActualWidth;
                        ccObject.Height = rect.ActualHeight;

                        // The rectangle must leave drawCanvas before it becomes the wrapper's
                        // Content, since a WPF element can have only one parent.
                        drawCanvas.Children.Remove(rect);
                        // NaN clears the explicit size so the rectangle stretches to whatever size
                        // the wrapper is given later; hit testing is turned off so clicks reach
                        // the wrapper, which handles selection.
                        rect.Width = double.NaN;
                        rect.Height = double.NaN;
                        rect.IsHitTestVisible = false;
                        ccObject.Content = rect;
                        ccObject.Name = "uc_" + rect.Name;
                        // Only the rectangle case advances Globals.rectID, the counter kept in
                        // Globals.
                        Globals.rectID++;
                        drawCanvas.Children.Add(ccObject);
                        // signalOwner is set before the notification so listeners can see which
                        // side raised "RectangleDone".
                        dataContext.signalOwner = "main";
                        dataContext.NotifyPropertyChanged("RectangleDone");
                        break;

                    case "drwBrush":
                        if (currentPath == null)
                        {
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }
                        // A path with no geometry breaks out with Content still null, which the
                        // check after the switch handles.
                        if (currentPath.Data == null) break;

                        // The mouse-up point is appended to the figure first so the stroke
                        // includes its last segment before it is measured.
                        AddFigurePoint(e.GetPosition(drawCanvas));

                        // Bounds of the rendered stroke; a zero width or height means a dot or a
                        // perfectly straight horizontal or vertical line, which is dropped rather
                        // than turned into an empty image.
                        Rect bounds = VisualTreeHelper.GetDescendantBounds(currentPath);
                        if (bounds.Width.Equals(0) || bounds.Height.Equals(0))
                        {
                            currentPath = null;
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }
                        else
                        {
                            // The wrapper's top-left is the stroke's bounding-box corner, so the
                            // bitmap lands where the stroke was drawn.
                            Canvas.SetTop(ccObject, bounds.Top);
                            Canvas.SetLeft(ccObject, bounds.Left);

                            drawCanvas.Children.Remove(currentPath);

                            // The vector path is rasterized to a bitmap with drawCanvas passed in;
                            // the bitmap's Width and Height then size the wrapper.
                            ConvertPathToImage convert = new ConvertPathToImage(currentPath, currentFigure) { cnvs = drawCanvas };
                            var bitmap = convert.Convert();

                            // EndFigure runs after conversion because the converter was given
                            // currentFigure.
                            EndFigure();

                            ccObject.Width = bitmap.Width;
                            ccObject.Height = bitmap.Height;

                            // The image fills the wrapper with Stretch.Fill, so resizing the
                            // wrapper scales the stroke. Hit testing is off so the wrapper
                            // receives the clicks.
                            var image = new Image();
                            image.Source = bitmap;
                            image.IsHitTestVisible = false;
                            image.Width = double.NaN;
                            image.Height = double.NaN;
                            image.Stretch = System.Windows.Media.Stretch.Fill;
                            // currentPath is still set here, so its Name is reused for the image
                            // and, with the "uc_" prefix, for the wrapper.
                            image.Name = currentPath.Name;
                            ccObject.Content = image;
                            ccObject.Name = "uc_" + currentPath.Name;

                            drawCanvas.Children.Add(ccObject);
                            dataContext.signalOwner = "main";
                            dataContext.NotifyPropertyChanged("BrushDone");
                            break;
                        }
                    // Same steps as the rectangle case, without the rectID counter, and the
                    // notification is "CircleDone".
                    case "drwCircle":
                        if (elip == null)
                        {
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }

                        Canvas.SetTop(ccObject, Canvas.GetTop(elip));
                        Canvas.SetLeft(ccObject, Canvas.GetLeft(elip));
                        ccObject.Width = elip.ActualWidth;
                        ccObject.Height = elip.ActualHeight;

                        drawCanvas.Children.Remove(elip);
                        elip.Width = double.NaN;
                        elip.Height = double.NaN;
                        elip.IsHitTestVisible = false;
                        ccObject.Content = elip;
                        ccObject.Name = "uc_" + elip.Name;

                        drawCanvas.Children.Add(ccObject);
                        dataContext.signalOwner = "main";
                        dataContext.NotifyPropertyChanged("CircleDone");
                        break;

                    case "drwArrow":

                        // As with the other shapes, a missing arrow only ends the capture.
                        if (arrow == null)
                        {
                            drawCanvas.ReleaseMouseCapture();
                            return;
                        }

                        // The arrow's box is its endpoint bounds padded by 7 on every side (14 in
                        // total per axis), leaving room for the head and stroke. Example: X1=100,
                        // X2=40, Y1=20, Y2=80 gives Left=33, Top=13, Width=74, Height=74.
                        Canvas.SetTop(ccObject, Math.Min(arrow.Y1, arrow.Y2) - 7);
                        Canvas.SetLeft(ccObject, Math.Min(arrow.X1, arrow.X2) - 7);
                        ccObject.Width = Math.Max(arrow.X1, arrow.X2) - Math.Min(arrow.X1, arrow.X2) + 14;
                        ccObject.Height = Math.Max(arrow.Y1, arrow.Y2) - Math.Min(arrow.Y1, arrow.Y2) + 14;

                        drawCanvas.Children.Remove(arrow);

                        // Endpoints are rewritten in the wrapper's local coordinates while keeping
                        // direction. In the example, X1>X2 gives X1=67 and X2=7. Equal X values
                        // put both at 7, a vertical arrow.
                        if (arrow.X1 < arrow.X2)
                        {
                            arrow.X1 = 7;
                            arrow.X2 = ccObject.Width - 7;
                        }
                        else if (arrow.X1 > arrow.X2)
                        {
                            arrow.X1 = ccObject.Width - 7;
                            arrow.X2 = 7;
                        }
                        else
                        {
                            arrow.X1 = 7;
                            arrow.X2 = 7;
                        }

                        // Vertical endpoints use 0 and Height-3 rather than the 7 inset. In the
                        // example, Y1<Y2 gives Y1=0 and Y2=71. Equal Y values put both at 7.
                        if (arrow.Y1 < arrow.Y2)
                        {
                            arrow.Y1 = 0;
                            arrow.Y2 = ccObject.Height - 3;
                        }
                        else if (arrow.Y1 > arrow.Y2)
                        {
                            arrow.Y1 = ccObject.Height - 3;
                            arrow.Y2 = 0;
                        }
                        else
                        {
                            arrow.Y1 = 7;
                            arrow.Y2 = 7;
                        }

                        // Stretch.Fill lets the line scale with the wrapper once it is resized.
                        arrow.Stretch = System.Windows.Media.Stretch.Fill;
                        arrow.IsHitTestVisible = false;
                        ccObject.Content = arrow;
                        ccObject.Name = "uc_" + arrow.Name;
                        drawCanvas.Children.Add(ccObject);
                        dataContext.signalOwner = "main";
                        dataContext.NotifyPropertyChanged("ArrowDone");
                        break;
                }
                // The selection handler is attached before the Content check, so it is also
                // attached to a wrapper that is then discarded.
                ccObject.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(CanvasObject_PreviewMouseLeftButtonDown);

                // Content is still null when no case matched or when the brush case broke out
                // early. Such a wrapper is not kept, and the drawing state below is left
                // untouched; only the mouse capture is released.
                if (ccObject.Content == null)
                {
                    // The wrapper was never added in these paths; Remove on an absent child does
                    // nothing.
                    drawCanvas.Children.Remove(ccObject);
                    drawCanvas.ReleaseMouseCapture();
                    return;
                }
                else
                {
                    // The new object becomes the erase target, so the erase button is enabled.
                    lastControlSelected = ccObject;
                    drwErase.IsDisabled = false;
                }

                // All in-progress shape fields are cleared so the next mouse-down starts a new
                // shape, whichever tool made this one.
                rect = null;
                elip = null;
                brush = null;
                arrow = null;
                tb = null;
                currentPath = null;

                drawCanvas.ReleaseMouseCapture();
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }

        /// <summary>
        /// Clicking a placed object deselects the others first. It then marks this one through the
        /// Selector.IsSelected attached property and makes it the target of the erase button. The
        /// handler runs in the preview (tunneling) phase, so it fires before handlers on the
        /// object's content.
        /// </summary>
        private void CanvasObject_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            deselectAllContentControls();

            Selector.SetIsSelected((Control)sender, true);
            lastControlSelected = (ContentControl)sender;
            drwErase.IsDisabled = false;
        }

        private string getXPAthSlidesString()
        {
            string xPath = "";
            // All five checked or none checked both return an empty string, meaning no type
            // restriction.
            if (SCBBilder.IsChecked.Value &&
                SCBInteraktiv.IsChecked.Value &&
                SCBVideos.IsChecked.Value &&
                SCBPDF.IsChecked.Value &&
                SCBAndere.IsChecked.Value)
                return "";
            if (!SCBBilder.IsChecked.Value &&
                !SCBInteraktiv.IsChecked.Value &&
                !SCBVideos.IsChecked.Value &&
                !SCBPDF.IsChecked.Value &&
                !SCBAndere.IsChecked.Value)
                return "";
            // orTxt stays empty until the first term is written, so the separator only ever goes
            // between terms.
            var orTxt = "";
            if (SCBVideos.IsChecked.Value)
            {
                xPath = "@type='video'";
                orTxt = " or ";
            }
            if (SCBBilder.IsChecked.Value)
            {
                xPath = xPath + orTxt + "@type='image'";
                orTxt = " or ";
            }
            if (SCBInteraktiv.IsChecked.Value)
            {
                xPath = xPath + orTxt + "@type='html'";
                orTxt = " or ";
            }
            if (SCBPDF.IsChecked.Value)
            {
                xPath = xPath + orTxt + "@type='pdf'";
                orTxt = " or ";
            }
            if (SCBAndere.IsChecked.Value)
            {
                xPath = xPath + orTxt + "@type='file'";
                orTxt = " or ";
            }
            return xPath;
        }

        /// <summary>
        /// For the slide list (isSearch false), the list is rebuilt through fillSlides, with the
        /// flag true when any SCB* box is checked. For search results, already-built cards are
        /// shown or hidden in place from the CB* boxes, without reloading.
        /// </summary>
        private void ShowHideSearchResults(bool isSearch)
        {
            var panel = !isSearch ? wpSlides : wpSearchSlides;
            var visibility = System.Windows.Visibility.Visible;
            if (!isSearch)
            {
                if (SCBBilder.IsChecked.Value ||
                    SCBInteraktiv.IsChecked.Value ||
                    SCBVideos.IsChecked.Value ||
                    SCBPDF.IsChecked.Value ||
                    SCBAndere.IsChecked.Value)
                    fillSlides(selectedThemeChapterID, true);
                else
                    fillSlides(selectedThemeChapterID, false);
            }
            else
            {
                // When a card has more than one type flag, the last matching check in this order
                // decides its visibility.
                foreach (PresentationCard item in FindVisualChildren<PresentationCard>(panel))
                {
                    if (item.cardIsImage)
                        visibility = CBBilder.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (item.cardIsHTML)
                        visibility = CBInteraktiv.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (item.cardIsVideo)
                        visibility = CBVideos.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (item.cardIsPdf)
                        visibility = CBPDF.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (item.cardIsFile)
                        visibility = CBAndere.IsChecked.Value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    item.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Turns drawing on unconditionally. It sets DrawingOnOff and the dataContext flags, wires
        /// the three canvas mouse handlers and the color-picker click, enables the size control,
        /// white screen and color buttons, and enables every tool button except drwErase. The brush
        /// becomes the active tool.
        /// </summary>
        private void ActivateCanvasForDraw()
        {
            DrawingOnOff.isActive = true;
            dataContext.buttonDrawingIsActive = true;
            dataContext.isCanvasActivated = true;
            isCanvasActivated = DrawingOnOff.isActive;

            drawCanvas.MouseDown += new System.Windows.Input.MouseButtonEventHandler(canvas_MouseDown);
            drawCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(canvas_MouseMove);
            drawCanvas.MouseUp += new System.Windows.Input.MouseButtonEventHandler(canvas_MouseUp);
            drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;

            BrushSize.IsEnabled = true;
            bShowColorPicker.PreviewMouseLeftButtonUp += bShowColorPicker_Click;

            WhiteScreen.IsEnabled = true;

            foreach (ucTristateButtonWithIcon item in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
            {
                // Erase stays disabled until an object is placed or selected, which enables it.
                if (item.Name == "drwErase") continue;
                item.IsDisabled = false;
                if (item.Name == "drwBrush")
                {
                    item.IsActive = true;
                    lastSelectedBrush = drwBrush;
                }
            }

            foreach (ucColorButton item in FindVisualChildren<ucColorButton>(gDrawPanel))
            {
                item.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets up the drawing overlay from the current DrawingOnOff.isActive state. The on branch
        /// does the same work as ActivateCanvasForDraw. The off branch deselects, removes every
        /// drawn object, detaches the handlers and disables all tools, erase included.
        /// </summary>
        private void ActivateDisactivateCanvasForDraw()
        {
            isCanvasActivated = DrawingOnOff.isActive;
            if (DrawingOnOff.isActive)
            {
                dataContext.buttonDrawingIsActive = true;
                dataContext.isCanvasActivated = true;

                // Each call in the on state adds the handlers again with +=. The off branch
                // removes one subscription per handler; delegates to the same method on the same
                // instance compare equal, so the -= lines match.
                drawCanvas.MouseDown += new System.Windows.Input.MouseButtonEventHandler(canvas_MouseDown);
                drawCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(canvas_MouseMove);
                drawCanvas.MouseUp += new System.Windows.Input.MouseButtonEventHandler(canvas_MouseUp);
                drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;

                BrushSize.IsEnabled = true;
                bShowColorPicker.PreviewMouseLeftButtonUp += bShowColorPicker_Click;

                WhiteScreen.IsEnabled = true;

                foreach (ucTristateButtonWithIcon item in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
                {
                    if (item.Name == "drwErase") continue;
                    item.IsDisabled = false;
                    if (item.Name == "drwBrush")
                    {
                        item.IsActive = true;
                        lastSelectedBrush = drwBrush;
                    }
                }

                foreach (ucColorButton item in FindVisualChildren<ucColorButton>(gDrawPanel))
                {
                    item.IsEnabled = true;
                }
            }
            else
            {
                dataContext.buttonDrawingIsActive = false;
                dataContext.isCanvasActivated = false;

                deselectAllContentControls();

                // Clearing Children removes every placed drawing from the canvas.
                drawCanvas.Children.Clear();
                foreach (ContentControl item in drawCanvas.Children)
                {
                    item.Style = (Style)FindResource("CCNullStyle");
                }

                drawCanvas.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(canvas_MouseDown);
                drawCanvas.MouseMove -= new System.Windows.Input.MouseEventHandler(canvas_MouseMove);
                drawCanvas.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(canvas_MouseUp);
                drawCanvas.Cursor = System.Windows.Input.Cursors.Arrow;

                BrushSize.IsEnabled = false;
                bShowColorPicker.PreviewMouseLeftButtonUp -= bShowColorPicker_Click;

                WhiteScreen.IsEnabled = false;

                foreach (ucTristateButtonWithIcon item in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel))
                {
                    item.IsDisabled = true;
                    item.IsActive = false;
                }

                foreach (ucColorButton item in FindVisualChildren<ucColorButton>(gDrawPanel))
                {
                    item.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The checkbox name picks the mode: the CB* boxes filter search results, and any other box
        /// sent here refreshes the slide list.
        /// </summary>
        private void FilterCheckbox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;

            var isSearch = false;
            if (chkBox.Name == "CBBilder" ||
                chkBox.Name == "CBInteraktiv" ||
                chkBox.Name == "CBVideos" ||
                chkBox.Name == "CBPDF" ||
                chkBox.Name == "CBAndere") isSearch = true;

            ShowHideSearchResults(isSearch);
        }

        /// <summary>
        /// Mirrors the playback position in seconds onto the progress bar. It is skipped while the
        /// user drags the bar, so the timer does not overwrite the dragged value. Reaching Maximum
        /// stops the player and clears isVideoPlaying.
        /// </summary>
        private void videoTimer_Tick(object sender, EventArgs e)
        {
            if (!pbIsDragging && isVideoPlaying == true)
            {
                VideoProgress.Value = meVideoPlayer.Position.TotalSeconds;
                if (VideoProgress.Value == VideoProgress.Maximum)
                {
                    meVideoPlayer.Stop();
                    isVideoPlaying = false;
                }
            }
        }

        /// <summary>
        /// Maps a horizontal pixel offset to a bar value. Example: x=150 on a 300-pixel bar with
        /// Maximum 120 gives 60. The value is only shown on the bar; seeking happens on mouse-up.
        /// </summary>
        private void setVideoProgressPosition(double MousePosition)
        {
            double percent = MousePosition / VideoProgress.ActualWidth;
            VideoProgress.Value = percent * VideoProgress.Maximum;
        }

        /// <summary>
        /// pbIsDragging is set here and cleared in VideoProgress_MouseUp; while it is set,
        /// videoTimer_Tick leaves the bar alone.
        /// </summary>
        private void VideoProgress_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            double MousePosition = e.GetPosition(VideoProgress).X;
            setVideoProgressPosition(MousePosition);
            pbIsDragging = true;
        }

        private void VideoProgress_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                double MousePosition = e.GetPosition(VideoProgress).X;
                setVideoProgressPosition(MousePosition);
            }
        }

        /// <summary>
        /// Converts the bar's fraction into ticks of the media's length and seeks to it. Example:
        /// value 60 of Maximum 120 on a two-minute video gives 600,000,000 ticks, one minute. The
        /// tick position is also published on dataContext with signalOwner "main".
        /// </summary>
        private void VideoProgress_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var _ticks = (long)(meVideoPlayer.NaturalDuration.TimeSpan.Ticks * (VideoProgress.Value / VideoProgress.Maximum));
            meVideoPlayer.Position = new TimeSpan(_ticks);
            pbIsDragging = false;
            dataContext.signalOwner = "main";
            dataContext.videoPosition = _ticks;
        }

        /// <summary>
        /// Once the media length is known, the bar's Maximum is set to that length in seconds, so
        /// bar values and Position.TotalSeconds share one scale. Playback state follows
        /// Globals.isAutoPlayVideos, where 1 means playing.
        /// </summary>
        private void MeVideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoProgress.Maximum = meVideoPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                VideoProgress.Visibility = System.Windows.Visibility.Visible;
                VideoProgress.Value = 0;
                isVideoPlaying = Globals.isAutoPlayVideos == 1 ? true : false;
                VideoProgressHider.Start();
                // Removing before adding keeps exactly one Tick subscription when several videos
                // are opened in turn.
                VideoProgressHider.Tick -= new EventHandler(VideoProgressHider_Tick);
                VideoProgressHider.Tick += new EventHandler(VideoProgressHider_Tick);
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }

        /// <summary>
        /// While a video plays, mouse movement shows the progress bar and restarts the hide timer.
        /// The bar disappears one timer interval after the mouse stops.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(isVideoPlaying)
            {
                VideoProgress.Visibility = System.Windows.Visibility.Visible;
                VideoProgressHider.Stop();
                VideoProgressHider.Tick -= new EventHandler(VideoProgressHider_Tick);
                VideoProgressHider.Tick += new EventHandler(VideoProgressHider_Tick);
                VideoProgressHider.Start();
            }
        }

        /// <summary>
        /// The hider fires once: it stops itself and hides the bar until the next mouse move or
        /// media open.
        /// </summary>
        private void VideoProgressHider_Tick(object sender, EventArgs e)
        {
            VideoProgressHider.Stop();
            VideoProgress.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// A plain click on the left splitter collapses the whole left panel and shows the expander
        /// instead. A mouse-up that ends a drag is ignored, using the flag set in DragDelta and
        /// cleared in DragCompleted.
        /// </summary>
        private void GsLeftExpander_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isLeftExpanderDragged)
                return;

            PanelsContainer.Width = new System.Windows.GridLength(0);
            LeftExpander.Visibility = System.Windows.Visibility.Visible;
            gsLeftExpander.Visibility = System.Windows.Visibility.Collapsed;
            NotesContainer.Visibility = System.Windows.Visibility.Collapsed;
            SearchContainer.Visibility = System.Windows.Visibility.Collapsed;
            ThemeContainer.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only a horizontal movement marks the gesture as a drag, so a click with no sideways
        /// motion still counts as a click.
        /// </summary>
        private void GsLeftExpander_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if(e.HorizontalChange != 0)
                isLeftExpanderDragged = true;
        }
        /// <summary>
        /// Snaps the dragged left-panel width. A width from 270 up to 306 is raised to 306. A width
        /// under 270 collapses the panel as a click does.
        /// </summary>
        private void GsLeftExpander_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (PanelsContainer.ActualWidth < 306 && PanelsContainer.ActualWidth >= 270)
            {
                PanelsContainer.Width = new System.Windows.GridLength(306);
            }

            if (PanelsContainer.ActualWidth < 270)
            {
                PanelsContainer.Width = new System.Windows.GridLength(0);
                LeftExpander.Visibility = System.Windows.Visibility.Visible;
                gsLeftExpander.Visibility = System.Windows.Visibility.Collapsed;
                NotesContainer.Visibility = System.Windows.Visibility.Collapsed;
                SearchContainer.Visibility = System.Windows.Visibility.Collapsed;
                ThemeContainer.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The stored width is 306 when the panel was collapsed, so reopening it restores a
            // usable width instead of zero. It is saved to teacher_settings without waiting for
            // the save to finish.
            leftPanelStartWidth = PanelsContainer.ActualWidth < 270 ? 306 : PanelsContainer.ActualWidth;
            teacher_settings.sp_leftpanel_width = leftPanelStartWidth;
            Globals.dbcontext.SaveChangesAsync();
            isLeftExpanderDragged = false;
        }

        /// <summary>
        /// Saves the new bottom-panel height, then calls LazyLoadPresentationCard, since the new
        /// height changes the room for cards.
        /// </summary>
        private void GsBottomExpander_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            teacher_settings.sp_bottompanel_height = rdBottomSlider.ActualHeight;
            Globals.dbcontext.SaveChangesAsync();
            LazyLoadPresentationCard();
        }

        /// <summary>
        /// Clicking the main image or the video player pages through the cards: the left half calls
        /// ChangeActiveCardByDirection with "left", the right half with "right". Example: on a
        /// 800-wide image, a click at x=300 goes left.
        /// </summary>
        private void MainZone_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse-up that completes a drop from a card is consumed once here and does not
            // page.
            if (FromCardDropArea)
            {
                FromCardDropArea = false;
                return;
            }
            // An exact type match is used, so only a click landing directly on an Image or
            // MediaElement, by the named controls, pages.
            if (e.OriginalSource.GetType() == typeof(Image))
            {
                Image currentImage = (Image)e.OriginalSource;
                if (currentImage.Name == "MainImage")
                {
                    double HalfimageWith = currentImage.ActualWidth / 2;
                    double mouseXPosition = e.GetPosition(currentImage).X;
                    if (mouseXPosition < HalfimageWith)
                        ChangeActiveCardByDirection("left");
                    else
                        ChangeActiveCardByDirection("right");
                }
            }

            if (e.OriginalSource.GetType() == typeof(MediaElement))
            {
                MediaElement currentVideo = (MediaElement)e.OriginalSource;
                if (currentVideo.Name == "meVideoPlayer")
                {
                    double HalfimageWith = currentVideo.ActualWidth / 2;
                    double mouseXPosition = e.GetPosition(currentVideo).X;
                    if (mouseXPosition < HalfimageWith)
                        ChangeActiveCardByDirection("left");
                    else
                        ChangeActiveCardByDirection("right");
                }
            }
        }

        /// <summary>
        /// Handles the full-screen circle buttons, chosen by the sender's Name.
        /// </summary>
        private void FullScreenButtons_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ucCircleButton currentButton = (ucCircleButton)sender;
            switch (currentButton.Name)
            {
                case "bShowSlideList":
                    // The slide list is shown by giving the splitter row 15 and the slider row
                    // 130, with a 130 minimum. It is hidden by setting all three to 0, which also
                    // lets the row collapse fully.
                    if (rdBottomSlider.Height.Value == 0)
                    {
                        rdBottomSplitter.Height = new System.Windows.GridLength(15);
                        rdBottomSlider.Height = new System.Windows.GridLength(130);
                        rdBottomSlider.MinHeight = 130;
                    }
                    else
                    {
                        rdBottomSplitter.Height = new System.Windows.GridLength(0);
                        rdBottomSlider.Height = new System.Windows.GridLength(0);
                        rdBottomSlider.MinHeight = 0;
                    }
                    break;
                case "bShowDrawPanel":
                    // A zero-width right toolbox means the draw panel is closed, so this click
                    // opens it and turns drawing on. The brush is restored as the active tool,
                    // with the previous tool's highlight cleared.
                    if (RightToolBox.ActualWidth == 0)
                    {
                        isCanvasActivated = true;
                        ActivateCanvasForDraw();
                        gridCanvas.Visibility = System.Windows.Visibility.Visible;
                        SyncCanvasSizeImage();
                        this.drawCanvas.Cursor = System.Windows.Input.Cursors.Cross;
                        if (lastSelectedBrush != this.drwBrush)
                        {
                            lastSelectedBrush.IsActive = false;
                            lastSelectedBrush = this.drwBrush;
                            lastSelectedBrush.IsActive = true;
                        }
                        RightToolBox.Width = new System.Windows.GridLength(150);
                        RightExpanderIcon.Data = (Geometry)Application.Current.Resources["eArrowToRight"];

                        dataContext.signalOwner = "main";
                        dataContext.ShowHideCanvas = true;
                    }
                    else
                    {
                        // Closing hides the panel and sends "ClearAll" then ShowHideCanvas false
                        // through dataContext, both with signalOwner "main".
                        HideDrawPanel();

                        dataContext.signalOwner = "main";
                        dataContext.NotifyPropertyChanged("ClearAll");
                        dataContext.ShowHideCanvas = false;
                    }
                    break;
                case "bShowNotes":
                    // Any state other than Visible, including Collapsed, counts as closed, so the
                    // next click shows the notes. Closing uses Hidden, which keeps the panel's
                    // layout space.
                    if (NotesTopPanel.Visibility != System.Windows.Visibility.Visible)
                    {
                        this.NotesTopPanel.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.NotesTopPanel.Visibility = System.Windows.Visibility.Hidden;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts the program or page tied to the clicked menu item's Name. Local items resolve
        /// under the common application-data folder. UseShellExecute lets a web address or an .html
        /// file open in the system's default handler. Each started Process is kept in its own
        /// Globals field, p1 to p7.
        /// </summary>
        private void Simulator_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.MenuItem currentItem = sender as System.Windows.Controls.MenuItem;
            string launcherProgPath = "";
            string sim_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PrivaZo";
            switch (currentItem.Name)
            {
                case "Simulator1":
                    launcherProgPath = @"https://www.regupol-easylasi.de/";
                    var prs = new System.Diagnostics.ProcessStartInfo(launcherProgPath) { UseShellExecute = true };
                    Globals.p1 = System.Diagnostics.Process.Start(prs);
                    break;

                case "Simulator2":
                    Globals.p2 = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sim_path + @"\Simulatoren\VDO-Simulator1.3\Start.exe") { UseShellExecute = true });
                    break;

                case "Simulator3":
                    Globals.p3 = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sim_path + @"\Simulatoren\VDO-Simulator1.4\Start.exe") { UseShellExecute = true });
                    break;

                case "Simulator4":
                    Globals.p4 = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sim_path + @"\Simulatoren\SE5000 6\SE5000_rev_6_Simulator.exe") { UseShellExecute = true });
                    break;

                case "Simulator5":
                    Globals.p5 = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sim_path + @"\Simulatoren\SE5000 7.2\SE5000_rev_7-2_setup_7-2b104.exe") { UseShellExecute = true });
                    break;

                case "Simulator6":
                    launcherProgPath = sim_path + @"\Simulatoren\SE5000 Exakt Duo 7.3 und 7.4\index.html";
                    prs = new System.Diagnostics.ProcessStartInfo(launcherProgPath) { UseShellExecute = true };
                    Globals.p6 = System.Diagnostics.Process.Start(prs);
                    break;

                case "Simulator7":
                    launcherProgPath = sim_path + @"\Simulatoren\SE5000 Exakt Duo² 7.5\index.html";
                    prs = new System.Diagnostics.ProcessStartInfo(launcherProgPath) { UseShellExecute = true };
                    Globals.p7 = System.Diagnostics.Process.Start(prs);
                    break;
            }
        }

        /// <summary>
        /// Empties the card list and unloads the image, the HTML view and the video.
        /// </summary>
        public void clearInterface()
        {
            this.CardList.Children.Clear();
            this.MainImage.Source = null;
            this.wbMainHTML.Address = "about:blank;";
            // WPF MediaElement accepts Stop only under MediaState.Manual, so the behavior is
            // switched before stopping and then the source is cleared.
            this.meVideoPlayer.LoadedBehavior = MediaState.Manual;
            this.meVideoPlayer.Stop();
            this.meVideoPlayer.Source = null;
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Returns the view to its starting layout. It collapses the left panel, hides the draw
        /// panel and the progress bar, and clears media, cards, card IDs, categories, slides and
        /// search results. It then shows the chapter grid with the notes button active. Errors are
        /// logged through Globals.SaveErrorToFile.
        /// </summary>
        private void VisibleChanged()
        {
            try
            {
                this.PanelsContainer.Width = new System.Windows.GridLength(0);
                this.LeftExpander.Visibility = System.Windows.Visibility.Visible;
                this.gsLeftExpander.Visibility = System.Windows.Visibility.Collapsed;
                this.NotesContainer.Visibility = System.Windows.Visibility.Collapsed;
                this.SearchContainer.Visibility = System.Windows.Visibility.Collapsed;
                this.ThemeContainer.Visibility = System.Windows.Visibility.Collapsed;
                wpSearchSlides.Children.Clear();
                // The draw panel is hidden before clearInterface runs, so drawing is closed before
                // the media it covers is unloaded.
                HideDrawPanel();
                VideoProgress.Visibility = System.Windows.Visibility.Hidden;
                clearInterface();
                lCardsIDS.Clear();
                CategoryContainer.Children.Clear();
                wpSlides.Children.Clear();

                gChapters.Visibility = System.Windows.Visibility.Visible;
                gSlides.Visibility = System.Windows.Visibility.Collapsed;
                this.ButtonNotes.isActive = true;
                this.ButtonSearch.isActive = false;
                this.ButtonTheme.isActive = false;

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception ex)
            {
                Globals.SaveErrorToFile(ex);
            }
        }
    }
}
