/*
 * Handles the presentation screen's card list, its chapter and slide panel, and a drawing canvas
 * laid over the current slide. The canvas runs in one of two modes. In drawing mode, mouse
 * handlers on the canvas create brush strokes, ellipses, rectangles, arrows and text boxes. In
 * selection mode, those handlers are detached and each ContentControl on the canvas gets the
 * movable designer style. The tool buttons switch between the modes. Each drawing change is stored
 * on dataContext with signalOwner set to "main", and NotifyPropertyChanged is then raised with a
 * keyword such as "DrawText", "ClearAll" or "EraseLast". Text editing is tracked through
 * isTextEditedNow, lastControlSelected and keyboard focus.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml.Serialization;
using PrivaZo.UserControls;
using Path = System.Windows.Shapes.Path;

namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        private void LFavorites_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked label's text becomes the toggler caption. The chapter grid is hidden and
            // the slide panel is rebuilt from favorites. Old slide elements are cleared first so
            // the favorites are not appended to the previous chapter's slides, and click handlers
            // are attached only after the slides exist.
            Label label = (Label)sender;
            bchapterToggler.Content = label.Content.ToString();

            gChapters.Visibility = Visibility.Hidden;
            wpSlides.Children.Clear();
            fillSlidesFromFavorites();
            setSlidesClick();

            gSlides.Visibility = Visibility.Visible;
        }

        private void PresentationCard_InfoButtonClick(object sender, RoutedEventArgs e)
        {
            // Passes the teacher, the card and its id to the shared popup before making it
            // visible, so the popup has its data by the time it shows.
            PresentationCard card = (PresentationCard)sender;
            PopupWindow.TeacherID = teacherID;
            PopupWindow.pc = card;
            PopupWindow.cardID = card.cardID;
            PopupWindow.Visibility = Visibility.Visible;
        }

        private void PresentationCard_DefFromButtonClick(object sender, RoutedEventArgs e)
        {
            //фавориты
            PresentationCard card = sender as PresentationCard;

            // The card's index is read before it is removed, because IndexOf returns -1 once the
            // card is gone. UpdateLayout recomputes the list's layout before the lazy loader runs
            // on the shortened list.
            dataContext.signalOwner = "main";
            dataContext.cardForDelete = CardList.Children.IndexOf(card);
            CardList.Children.Remove(card);
            isPresentationChanged = true;
            CardList.UpdateLayout();
            LazyLoadPresentationCard();
        }
        #region Левая панель с презентациями

        // Вызов окна с разделами и слайдами
        private void bchapterToggler_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The button toggles between the chapter grid and the slide panel. Opening the
            // chapters also empties the slide panel, so a later chapter or favorites choice starts
            // from an empty list.
            if (gChapters.Visibility == Visibility.Visible) {
                gChapters.Visibility = Visibility.Hidden;
                gSlides.Visibility = Visibility.Visible;
            }
            else {
                gChapters.Visibility = Visibility.Visible;
                wpSlides.Children.Clear();
                gSlides.Visibility = Visibility.Hidden;
            }
        }

       private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
       {
           // Horizontal finger movement drives the list's vertical offset. For example, a
           // translation of 30 lowers the offset by 30.
           double XTranslation = e.DeltaManipulation.Translation.X;

           svCardList.ScrollToVerticalOffset(svCardList.VerticalOffset - XTranslation);

           e.Handled = true; // Выполнение обработки жестов завершено
       }
        #endregion
        private void bAllowDragDrop_PreviewMouseLeftButtonUp(
            object sender, MouseButtonEventArgs e)
        {
            // A click that ends a scroll gesture does not toggle drag-and-drop.
            if(_isScrolled)
                return;

            Brush buttonBrush;

            // Each chained assignment stores the new brush in buttonBrush, so border and
            // background share one brush. When the flag was green, the button turns red; otherwise
            // it turns green.
            if (dragButtonGreen)
            {
                bAllowDragDrop.NormalBorder = buttonBrush = new SolidColorBrush(Color.FromRgb(174, 3, 40));
                bAllowDragDrop.NormalBackground = buttonBrush;
                bAllowDragDrop.MouseOverBorder = buttonBrush = new SolidColorBrush(Color.FromRgb(182, 11, 48));
                bAllowDragDrop.MouseOverBackground = buttonBrush;
            }
            else
            {
                bAllowDragDrop.NormalBorder = buttonBrush = new SolidColorBrush(Color.FromRgb(33, 186, 69));
                bAllowDragDrop.NormalBackground = buttonBrush;
                bAllowDragDrop.MouseOverBorder = buttonBrush = new SolidColorBrush(Color.FromRgb(22, 171, 57));
                bAllowDragDrop.MouseOverBackground = buttonBrush;
            }
            // After the flip, green turns off touch panning so the cards can be dragged. Red turns
            // on horizontal panning, which ScrollViewer_ManipulationDelta maps onto vertical
            // scrolling.
            dragButtonGreen = !dragButtonGreen;

            if (dragButtonGreen)
            {
                svCardList.PanningMode = PanningMode.None;
            }
            else
            {
                svCardList.PanningMode = PanningMode.HorizontalOnly;
                svCardList.PanningDeceleration = 0.5; // По умолчанию 0,0001 - мы устанавливаем инерцию для быстрого добавления эффекта плавной прокрутки. Должно быть больше 0,0002 и не больше 1.
                svCardList.PanningRatio = 1.0; // По умолчанию 1.0 Указывает, как смещать текущий вид прокрутки в ответ на жест панели. Значение должно быть больше 0 и не больше 1.
            }
        }


        private void textBox_LostFocus(object sender, RoutedEventArgs e) {
            // Passing true as the last argument makes Window_PreviewKeyUp run even for key events
            // that other elements have already marked handled.
            Window window = Window.GetWindow(this); //(for Window)
            window?.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp), true);

            isTextEditedNow = false;
            TextBox textBox = (TextBox)sender;
            textBox.IsReadOnly = true;

            // The tool buttons show the select tool as active, but the drawing handlers are
            // attached again on the canvas.
            drwFont.IsActive = false;
            drwSelect.IsActive = true;
            initDrawCanvasToDraw();
        }

        private void disactivateAllBrushButtons() {
            foreach (ucTristateButtonWithIcon button in FindVisualChildren<ucTristateButtonWithIcon>(gDrawPanel)) {
                // Disabled buttons keep their state; only enabled ones are switched off.
                if (!button.IsDisabled) {
                    button.IsActive = false;
                }
            }
        }

        private void TbDC_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = sender as TextBox;
            // The control grows in proportion to the text, using the per-character and per-line
            // steps measured in StartEditText. For example, a 200-wide control whose longest line
            // has 10 characters has a step of 20, so a 12-character line makes it 240 wide. Width
            // changes only when the longest line changes, while height follows every change in
            // line count.
            int longestLength = findMaxStringLength(tb);
            if (longestLength != TextBoxLastLongestLength) {
                TextBoxLastLongestLength = longestLength;
                lastControlSelected.Width = TextBoxLastLongestLength * ContentControlWidthStep;
            }
            lastControlSelected.Height = tb.LineCount * ContentControlHeightStep;

            #region  инициализация и отдача необходимого на сервер
            // The edited box is published on dataContext so the "DrawText" notification carries
            // the current text.
            dataContext.tb = tb;

            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("DrawText");
            #endregion
        }

        private int findMaxStringLength(TextBox tb) {
            // Returns the length of the longest line by sorting the lines by length and taking the
            // last one. Split always returns at least one element, so LastOrDefault is not null
            // here, and empty text gives 0. Only '\n' is split on, so a line ending in "\r\n"
            // counts its '\r' as one character.
            string[] lines = tb.Text.Split('\n');
            IOrderedEnumerable<string> line = from n in lines
                                              orderby n.Length
                                              select n;
            return line.LastOrDefault().Length;
        }

        private void StartEditText(ContentControl cc) {
            try {
                // Puts an existing text object into edit mode. Its Viewbox is found whether it is
                // the ContentControl's direct content or the first child of a wrapping Grid. The
                // size steps are derived from the current size and text, and the resize handler
                // replaces the plain change notifier.
                isTextEditedNow = true;
                deselectAllContentControls();

                lastControlSelected = cc;
                drwErase.IsDisabled = false;
                Viewbox viewbox;
                if (lastControlSelected.Content is Grid)
                    viewbox = (lastControlSelected.Content as Grid).Children[0] as Viewbox;
                else
                    viewbox = lastControlSelected.Content as Viewbox;
                TextBox tb = viewbox.Child as TextBox;

                TextBoxLastLongestLength = findMaxStringLength(tb);

                // Width per character and height per line, taken from the control's rendered size;
                // TbDC_TextChanged multiplies these back.
                ContentControlWidthStep = lastControlSelected.ActualWidth / TextBoxLastLongestLength;
                ContentControlHeightStep = lastControlSelected.ActualHeight / tb.LineCount;

                // Removing Tb_TextChanged before adding TbDC_TextChanged keeps a single
                // text-changed handler on the box, so each keystroke raises one notification.
                tb.TextChanged -= Tb_TextChanged;
                tb.TextChanged += TbDC_TextChanged;
                // Content is set to null first to detach the Viewbox from the ContentControl,
                // since an element can have only one parent and must be free before it is added to
                // the Grid.
                if (!(lastControlSelected.Content is Grid)) {
                    lastControlSelected.Content = null;
                    Grid grid = new Grid();
                    lastControlSelected.Content = grid;
                    grid.Children.Add(viewbox);
                }

                viewbox.IsHitTestVisible = true;
                viewbox.Stretch = Stretch.Fill;
                tb.IsHitTestVisible = true;
                tb.IsReadOnly = false;
                tb.Focus();
                tb.SelectAll();
                drawCanvas.Cursor = viewbox.Cursor  = tb.Cursor = Cursors.IBeam;
            }
            catch (Exception ex) {
                // Errors are logged to a file, and the canvas is still switched to drawing mode
                // afterward.
                Classes.Globals.SaveErrorToFile(ex);
            }
            initDrawCanvasToDraw();
        }

        private void textBoxStartEdit(object sender, MouseButtonEventArgs e) {

            // Runs on double-click of a text object. After StartEditText, the Viewbox is looked up
            // again from lastControlSelected, because the edit may have wrapped it in a Grid.
            StartEditText((ContentControl)sender);

            #region  инициализация и отдача необходимого на сервер
            try {
                Viewbox viewbox;
                if (lastControlSelected.Content is Grid)
                    viewbox = (lastControlSelected.Content as Grid).Children[0] as Viewbox;
                else
                    viewbox = lastControlSelected.Content as Viewbox;

                TextBox tb = viewbox.Child as TextBox;
                #region инициализация
                // Publishes the edited control and its text box so listeners of "StartTextEdit"
                // can find the object being edited.
                dataContext.ccForTb = lastControlSelected;
                dataContext.tb = tb;
                #endregion
                dataContext.signalOwner = "main";
                dataContext.NotifyPropertyChanged("StartTextEdit");
            }
            catch (Exception ex) {
                Classes.Globals.SaveErrorToFile(ex);
            }
            #endregion
        }

        private bool EndTextEdit(TextBox textBox, bool fromContext) {

            // Returns false for the listed text boxes so they are left alone; they are not part of
            // the canvas drawing. True means a canvas text edit was closed.
            if (textBox.Name == "H1Text" || textBox.Name == "H2Text" || textBox.Name == "tbPresentationScreenSearch" || textBox.Name == "PSText" || textBox.Name == "tbEnteredString") // пропускаем TextBox не относящиеся к холсту рисования
                return false;

            // Клавиатурный фокус перемещается на родительский объект элемента, имеющего фокус (canvas).
            Keyboard.ClearFocus();
            drawCanvas.Focus();
            // fromContext skips switching to selection mode and skips applying the designer style
            // below.
            if (!fromContext) initObjectsSelection();
            #region инициализация
            try {
                // First path: a text box that already lives in a Viewbox, meaning an existing
                // object that was being edited. It is made inert again, the Grid wrapper added by
                // StartEditText is removed, and the Viewbox becomes the ContentControl's direct
                // content again.
                if (textBox.Parent as Viewbox != null && !fromContext) {
                    textBox.TextChanged -= TbDC_TextChanged;
                    Viewbox viewbox = textBox.Parent as Viewbox;
                    textBox.IsHitTestVisible = false;
                    viewbox.IsHitTestVisible = false;
                    // The cursor shows a move arrow only when the select tool is current.
                    textBox.Cursor = lastSelectedBrush.Name != "drwSelect" ? Cursors.Arrow : Cursors.SizeAll;
                    textBox.IsReadOnly = true;
                    viewbox.Focus();

                    ContentControl cc;
                    if (viewbox.Parent as Grid != null) {
                        Grid grid = viewbox.Parent as Grid;
                        cc = grid.Parent as ContentControl;
                        // Content is cleared and the Grid emptied before the Viewbox is set as
                        // content, so the Viewbox has no parent when it is reattached.
                        cc.Content = null;
                        grid.Children.Clear();
                        cc.Content = viewbox;
                    }
                    else
                        cc = viewbox.Parent as ContentControl;
                    cc.Style = (Style)FindResource("DesignerItemStyle");

                    Window window = Window.GetWindow(this); //(for Window)
                    window?.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp), true);
                    initObjectsSelection();
                    return true;
                }
                // Second path: a freshly typed text box sitting directly on the canvas. It is
                // wrapped in a ContentControl with the same position and size, so it becomes a
                // movable object like the shapes.
                textBox.Cursor = lastSelectedBrush.Name != "drwSelect" ? Cursors.Arrow : Cursors.SizeAll;
                textBox.IsReadOnly = true;

                ContentControl cc0 = new ContentControl();
                if (!fromContext)
                    cc0.Style = (Style)FindResource("DesignerItemStyle");
                Canvas.SetTop(cc0, Canvas.GetTop(textBox));
                Canvas.SetLeft(cc0, Canvas.GetLeft(textBox));
                cc0.Width = textBox.ActualWidth;
                cc0.Height = textBox.ActualHeight;

                // The box must leave the canvas before it can become the Viewbox's child, since it
                // can have only one parent.
                drawCanvas.Children.Remove(textBox);
                Viewbox viewbox0 = new Viewbox();
                viewbox0.Margin = new Thickness(0);
                viewbox0.Stretch = Stretch.Fill;
                viewbox0.Width = double.NaN;
                viewbox0.Height = double.NaN;
                viewbox0.Child = null;
                viewbox0.Child = textBox;
                textBox.IsHitTestVisible = false;
                viewbox0.IsHitTestVisible = false;
                // The wrapper's name is the box name with "uc_" in front, for example
                // "uc_textbox_3".
                cc0.Name = "uc_"+ textBox.Name;
                cc0.Content = viewbox0;
                drawCanvas.Children.Add(cc0);

                // A click selects the new object, and a double-click reopens it for editing
                // through textBoxStartEdit.
                cc0.PreviewMouseLeftButtonDown += CanvasObject_PreviewMouseLeftButtonDown;
                cc0.PreviewMouseDoubleClick += textBoxStartEdit;
                lastControlSelected = cc0;
                drwErase.IsDisabled = false;

                // Whitespace-only text also counts as empty after Trim, so an empty text object is
                // dropped right after being created.
                if (textBox.Text.Trim() == "") // удалить если пустой текст
                    drawCanvas.Children.Remove(cc0);
            }
            catch (Exception ex) {
                Classes.Globals.SaveErrorToFile(ex);
            }
            #endregion
            if (!fromContext) initObjectsSelection();
            return true;
        }

        private bool textBoxEndEdit() {
            isTextEditedNow = false;
            // Only a TextBox that holds keyboard focus is finished. The result is true only when a
            // canvas text edit actually ended, and then "TextDone" is raised.
            IInputElement focusedControl = Keyboard.FocusedElement;
            if (focusedControl is TextBox) {
                if (!EndTextEdit((TextBox)focusedControl, false))
                    return false;

                #region  инициализация и отдача необходимого на сервер
                dataContext.signalOwner = "main";
                dataContext.NotifyPropertyChanged("TextDone");
                #endregion
                return true;
            }
            return false;
        }

        private void newtb_PreviewKeyUpMain(object sender, KeyEventArgs e) {
            #region  инициализация и отдача необходимого на сервер
            // Every key release in a new text box republishes the text as "DrawText".
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("DrawText");
            #endregion
        }

        private void Tb_TextChanged(object sender, TextChangedEventArgs e) {
            #region  инициализация и отдача необходимого на сервер
            // Plain change notifier used while a new box is typed. StartEditText swaps it for the
            // resizing TbDC_TextChanged when an existing object is edited.
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("DrawText");
            #endregion
        }

        #region свич основного инструментария рисования
        private void ucTristateButtonWithIcon_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The canvas size is published first, even when the click lands on a disabled button.
            dataContext.miMainScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
            ucTristateButtonWithIcon button = (ucTristateButtonWithIcon)sender;
            if (button.IsDisabled)
                return;
            // Saved drawings live in one XML file per card, named by the card id, under the
            // teacher's "saved" folder in the cache.
            PresentationCard currentCard = CardList.Children[cardCurrentActiveIndex] as PresentationCard;
            string path = Classes.Globals.cachePath + "dbcache\\" + Classes.Globals.teacherID + "\\saved";
            #region  инициализация и отдача необходимого на сервер
            isTextEditedNow = false;
            // Any open text edit is finished before the tool changes, so the new tool does not act
            // on a half-edited box.
            textBoxEndEdit();
            isCanvasActivated = true; // активировать canvas
            if (button.Name == "drwSave") {
                // Save writes to the card file only when the white screen is not active; otherwise
                // the save-image panel is shown. Save is a one-shot action, so the button is
                // released and the previous tool lights up again.
                if (!WhiteScreen.isActive) {
                    if (!Directory.Exists(path)) {
                        Directory.CreateDirectory(path);
                    }
                    bSaveCanvas(path + "\\" + currentCard.cardID + ".xml");
                }
                else {
                    SaveMainImage.Visibility = Visibility.Visible;
                }
                button.IsActive = false;
                lastSelectedBrush.IsActive = true;
            }
            else if (button.Name == "drwLoad") {
                bLoadCanvas(path + "\\" + currentCard.cardID + ".xml");

                dataContext.signalOwner = "main";
                dataContext.NotifyPropertyChanged("LoadCanvas");
            }
            else if (button.Name == "drwTrash") {
                // Clearing the canvas also disables Erase, because no object is left to erase.
                drawCanvas.Children.Clear();
                drwErase.IsDisabled = true;
                //элементы холста сначала обнуляем, потом заново инициализируем с дефолтными значениями
                rect = null;
                elip = null;
                brush = null;
                arrow = null;
                tb = null;
                //и разумеется на сервак шлём
                Classes.Globals.rectID = 0;
                Classes.Globals.elipID = 0;
                Classes.Globals.arrowID = 0;
                Classes.Globals.brushID = 0;
                Classes.Globals.textboxID = 0;

                dataContext.signalOwner = "main";
                dataContext.NotifyPropertyChanged("ClearAll");
            }
            else if (button.Name == "drwErase") {
                // Erase removes only the most recently selected object and then disables itself
                // until another object is selected. The removed object's name is sent so listeners
                // can remove the same object.
                drawCanvas.Children.Remove(lastControlSelected);
                button.IsDisabled = true;

                dataContext.signalOwner = "main";
                dataContext.lastControlName = lastControlSelected.Name;
                dataContext.NotifyPropertyChanged("EraseLast");
            }
            else {
                // Choosing a tool sets the canvas cursor: a crosshair for the brush, an arrow for
                // every other tool.
                drawCanvas.Cursor = button.Name == "drwBrush" ? Cursors.Cross : Cursors.Arrow;
                if (button.Name == "drwFont") {
                    #region TextBox Creation
                    // инициализируем режим рисования для элементов управления
                    initDrawCanvasToDraw();

                    button.IsActive = true;
                    TextBox newtb = new TextBox();

                    // Font size is twice the brush size slider; for example, a value of 10 gives
                    // 20.
                    newtb.FontSize = BrushSize.Value * 2;
                    newtb.FontFamily = new FontFamily("Arial");
                    newtb.Foreground = new SolidColorBrush(lastSelectedColor);
                    newtb.FontWeight = FontWeights.Bold;
                    newtb.Background = new SolidColorBrush(Colors.Transparent);
                    newtb.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    newtb.BorderThickness = new Thickness(0);
                    newtb.AcceptsReturn = true;
                    newtb.IsReadOnly = false;


                    // The box is named with the current counter value before the counter is
                    // incremented. As a result, dataContext.textBoxID receives the next free id,
                    // for example 4 for "textbox_3".
                    newtb.Name = "textbox_" + Classes.Globals.textboxID;
                    drawCanvas.Children.Add(newtb);
                    Classes.Globals.textboxID++;
                    newtb.Focus();
                    newtb.LostFocus += textBox_LostFocus;
                    newtb.TextChanged += Tb_TextChanged;
                    newtb.PreviewKeyUp += newtb_PreviewKeyUpMain;

                    // New text always starts at left 200, top 100 on the canvas.
                    Canvas.SetTop(newtb, 100);
                    Canvas.SetLeft(newtb, 200);
                    // After the box is placed, the font tool is released and the select tool
                    // becomes current. initObjectsSelection below then detaches the drawing
                    // handlers, so the canvas ends in selection mode.
                    button.IsActive = false;
                    disactivateAllBrushButtons();
                    drwSelect.IsActive = true;
                    lastSelectedBrush = drwSelect;

                    dataContext.signalOwner = "main";
                    dataContext.textBoxID = Classes.Globals.textboxID;
                    dataContext.tb = newtb;

                    initObjectsSelection();
                    #endregion
                }
                else if (button.IsActive && button.Name != "drwSelect") {
                    // Clicking an already active drawing tool switches it off and returns to
                    // selection mode.
                    button.IsActive = false;
                    drwSelect.IsActive = true;
                    lastSelectedBrush = drwSelect;

                    initObjectsSelection();
                }
                else {
                    // Otherwise the clicked tool becomes the only active one.
                    disactivateAllBrushButtons();
                    button.IsActive = true;
                    // Handlers are attached only when leaving selection.
                    if (lastSelectedBrush.Name == "drwSelect" && button.Name != "drwSelect")
                        initDrawCanvasToDraw();
                    lastSelectedBrush = button;

                    if (button.Name == "drwSelect")
                        initObjectsSelection();
                }
            }
            #endregion
        }
        #endregion

        private void deselectAllContentControls() {
            foreach (UIElement element in drawCanvas.Children) {
                if (element is ContentControl) {
                    ContentControl cc = (ContentControl)element;
                    // Selector.IsSelected is cleared on every ContentControl so no object keeps
                    // its selection adorners.
                    Selector.SetIsSelected(element, false);
                }
            }
        }

        private void initDrawCanvasToDraw() {
            deselectAllContentControls();

            foreach (UIElement element in drawCanvas.Children) {
                if (element is ContentControl) {
                    ContentControl cc = (ContentControl)element;
                    // CCNullStyle replaces the designer style so existing objects cannot be moved
                    // or resized while drawing.
                    cc.Style = (Style)FindResource("CCNullStyle");
                }
            }

            // Each handler is removed before it is added, so repeated calls attach it only once.
            drawCanvas.MouseDown -= canvas_MouseDown;
            drawCanvas.MouseDown += canvas_MouseDown;
            drawCanvas.MouseMove -= canvas_MouseMove;
            drawCanvas.MouseMove += canvas_MouseMove;
            drawCanvas.MouseUp -= canvas_MouseUp;
            drawCanvas.MouseUp += canvas_MouseUp;
            isCanvasActivated = true;
        }

        private void initObjectsSelection() {
            // Removing a handler that is not attached does nothing, so this is safe to call
            // repeatedly.
            drawCanvas.MouseDown -= canvas_MouseDown;
            drawCanvas.MouseMove -= canvas_MouseMove;
            drawCanvas.MouseUp -= canvas_MouseUp;
            isCanvasActivated = false;

            foreach (UIElement element in drawCanvas.Children) {
                if (element is ContentControl) {
                    ContentControl cc = element as ContentControl;
                    // Every ContentControl gets the designer style again so it can be selected,
                    // moved and resized.
                    cc.Style = (Style)FindResource("DesignerItemStyle");
                }
            }
        }

        private void StartFigure(Point start) {
            // Each stroke is one Path holding one PathFigure, and later points are appended to
            // that figure. The name uses the current brush counter, which is then incremented.
            currentFigure = new PathFigure() { StartPoint = start };
            currentPath = new Path() {
                Stroke = new SolidColorBrush(lastSelectedColor),
                StrokeThickness = BrushSize.Value,
                Name = "brush_" + Classes.Globals.brushID,

                Data = new PathGeometry() { Figures = { currentFigure } }
            };
            drawCanvas.Children.Add(currentPath);
            Classes.Globals.brushID++;
        }
        private void AddFigurePoint(Point point) {
            var segment = new LineSegment(point, isStroked: true)
            {
                IsSmoothJoin = true
            };
            // After EndFigure sets the figure to null, new points are silently dropped.
            currentFigure?.Segments.Add(segment);
        }
        private void EndFigure() {
            currentFigure = null;
        }
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e) {
            // Each press first syncs the canvas size and publishes it.
            SyncCanvasSizeImage();
            dataContext.miMainScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);

            isTextEditedNow = false;
            // A press that ends a text edit is consumed by that, and the canvas falls back to the
            // select tool and inactive state.
            if (textBoxEndEdit()) {
                lastSelectedBrush = drwSelect; // дажы если рисовали кистью, по окончанию текста рисование заверщается
                isCanvasActivated = false;
                return;
            }

            if (!isCanvasActivated || lastSelectedBrush == drwSelect)
                return;

            // Capturing the mouse keeps MouseMove events coming after the pointer leaves the
            // canvas. canvas_MouseMove ignores moves while the canvas is not captured.
            drawCanvas.CaptureMouse();

            #region инициализация
            if (lastSelectedBrush.Name == "drwBrush")
                StartFigure(e.GetPosition(drawCanvas));
            #endregion

            // The press point is the fixed corner, or the arrow's start, for the shapes sized in
            // canvas_MouseMove.
            anchorPoint = e.MouseDevice.GetPosition(drawCanvas);
        }
        private void canvas_MouseMove(object sender, MouseEventArgs e) {
            if (!drawCanvas.IsMouseCaptured)
                return;

            try {
                Point position = e.MouseDevice.GetPosition(drawCanvas);
                // left and top are the top-left corner of the box spanned by the anchor and the
                // cursor, so dragging up or left still gives a positive size. Example: anchor
                // (100,50), cursor (40,80) gives left 40, top 50, horizontal extent 60, vertical
                // extent 30.
                double left = Math.Min(position.X, anchorPoint.X);
                double top = Math.Min(position.Y, anchorPoint.Y);
                double right = Math.Max(position.X, anchorPoint.X);
                double bottom = Math.Max(position.Y, anchorPoint.Y);
                double height = bottom - top;
                double width = right - left;

                // вот здесь начинается та самая инициализация
                switch (lastSelectedBrush.Name) {
                    case "drwCircle":
                        // A shape is created only once the drag exceeds 6 in either direction, so
                        // plain clicks add nothing. It is recreated whenever the stored one is not
                        // on the canvas, for example after Trash sets it to null. Later moves
                        // resize the same shape.
                        if (!drawCanvas.Children.Contains(elip) && (height > 6 || width > 6)) {
                            elip = new Ellipse() {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Fill = new SolidColorBrush(Colors.Transparent),
                                Name = "elip_" + Classes.Globals.elipID
                            };
                            drawCanvas.Children.Add(elip);
                            Classes.Globals.elipID++;
                        }
                        if (elip != null && (height > 6 || width > 6)) {
                            Canvas.SetTop(elip, top);
                            Canvas.SetLeft(elip, left);
                            elip.Height = Math.Abs(height);
                            elip.Width = Math.Abs(width);

                            #region  инициализация и отдача необходимого на сервер
                            dataContext.signalOwner = "main";
                            dataContext.elip = elip;
                            #endregion
                        }
                        break;
                    case "drwRectangle":
                        // Same thresholds as the ellipse. The name uses the current rectID.
                        if (!drawCanvas.Children.Contains(rect) && (height > 6 || width > 6)) {
                            rect = new Rectangle() {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Fill = new SolidColorBrush(Colors.Transparent),
                                Name = "rect_" + Classes.Globals.rectID
                            };
                            drawCanvas.Children.Add(rect);
                        }
                        if (rect != null && (height > 6 || width > 6)) {
                            Canvas.SetTop(rect, top);
                            Canvas.SetLeft(rect, left);
                            rect.Height = Math.Abs(height);
                            rect.Width = Math.Abs(width);

                            #region  инициализация и отдача необходимого на сервер
                            dataContext.signalOwner = "main";
                            dataContext.rect = rect;
                            #endregion
                        }
                        break;
                    case "drwArrow":
                        if (!drawCanvas.Children.Contains(arrow) && (height > 6 || width > 6)) {
                            arrow = new ArrowLine() {
                                Stroke = new SolidColorBrush(lastSelectedColor),
                                StrokeThickness = 6,
                                Name = "arrow_" + Classes.Globals.arrowID
                            };
                            drawCanvas.Children.Add(arrow);
                            Classes.Globals.arrowID++;
                        }
                        if (arrow != null && (height > 6 || width > 6)) {
                            // Unlike the boxed shapes, the arrow runs from the press point to the
                            // cursor, so its direction follows the drag.
                            arrow.X1 = anchorPoint.X;
                            arrow.Y1 = anchorPoint.Y;
                            arrow.X2 = position.X;
                            arrow.Y2 = position.Y;

                            #region  инициализация и отдача необходимого на сервер
                            dataContext.signalOwner = "main";
                            dataContext.arrow = arrow;
                            #endregion
                        }
                        break;
                    case "drwBrush":
                        // The brush uses a smaller threshold of 2, and a null currentPath returns
                        // before any point is added. Each move appends the cursor position to the
                        // current figure and publishes both the figure and its path.
                        if (!drawCanvas.Children.Contains(currentPath) && (height > 2 || width > 2)) {
                            AddFigurePoint(e.GetPosition(drawCanvas));
                            Classes.Globals.brushID++;
                        }
                        if (currentPath == null)
                            return;
                        AddFigurePoint(e.GetPosition(drawCanvas));

                        #region  инициализация и отдача необходимого на сервер
                        dataContext.signalOwner = "main";
                        dataContext.brush = currentFigure;
                        dataContext.currentPath = currentPath;
                        #endregion
                        break;
                }
            }
            catch (Exception err) {
                // Any failure while drawing is logged, and the move is ignored.
                Classes.Globals.SaveErrorToFile(err);
            }
        }
    }
}
