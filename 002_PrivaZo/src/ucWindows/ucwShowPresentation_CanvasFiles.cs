/*
 * Serves the presentation view's toolbar: it opens a borderless second window on another monitor,
 * saves and reloads the drawing layer, picks a brush colour, shows a pause overlay and closes the
 * view. Saving writes the drawing canvas as XAML with XamlWriter and adds the canvas size as Width
 * and Height attributes on the root. Loading rebuilds each kind of shape from that XML and divides
 * positions and sizes by the ratio of saved size to current size. State shared with the second
 * window goes through the DC_Canvas data context, with signalOwner set to "main" next to the
 * changes this view publishes. Globals.windowShowPresentation2 holds the one second window and
 * goes back to null when it closes.
 */
using Dsafa.WpfColorPicker;
using NReco.VideoConverter;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using WibuCmNET;
using static PrivaZo.Classes.Globals;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;

// Shows a full pressentation
namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : System.Windows.Controls.UserControl, IActivatablePage
    {
        private void bOpenSecondScreen_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only one second window may exist, so a click while it is open does nothing.
            if (Globals.windowShowPresentation2 != null) return;

            // setSoundOnOff is called only when soundOn is true, before the window is created.
            if (soundOn) setSoundOnOff();
            
            drawCanvas.Children.Clear();

            Globals.windowShowPresentation2 = new wShowPresentation2();
            Globals.windowShowPresentation2.DataContext = this.DataContext;
            // Resetting the global on Closed lets the button open a new window later; without it
            // the guard above would block every later click.
            Globals.windowShowPresentation2.Closed += (object sender1, EventArgs e1) =>
            {
                Globals.windowShowPresentation2 = null;
            };

            System.Windows.Forms.Screen secondScreen;
            // With one screen the window goes on it. Otherwise student_screen_monitor_nr indexes
            // AllScreens, and index 1 is used when that number is past the last index. Example: 2
            // screens and monitor 3 gives 1 < 3, so AllScreens[1]; 3 screens and monitor 2 gives 2
            // < 2 false, so AllScreens[2].
            if (System.Windows.Forms.Screen.AllScreens.Length == 1)
            {
                secondScreen = System.Windows.Forms.Screen.AllScreens[0];
            }
            else
            {
                System.Windows.Forms.Screen firstScreen = System.Windows.Forms.Screen.AllScreens[0];
                int studentMonitor = teacher_settings.student_screen_monitor_nr;
                secondScreen = System.Windows.Forms.Screen.AllScreens.Length - 1 < studentMonitor ? System.Windows.Forms.Screen.AllScreens[1] : System.Windows.Forms.Screen.AllScreens[studentMonitor];
            }
            // WorkingArea is in device pixels and is captured here for the SourceInitialized
            // handler below.
            var studentArea = secondScreen.WorkingArea;
            // Placement waits for SourceInitialized because the HwndSource and its
            // CompositionTarget exist only once the window handle is created. TransformFromDevice
            // turns device pixels into WPF units, so at 150% scaling a monitor left edge of 2880
            // pixels becomes Left 1920.
            Globals.windowShowPresentation2.SourceInitialized += (object snd, EventArgs arg) =>
            {
                if (Globals.windowShowPresentation2 is null) return;
                var hwndSource = PresentationSource.FromVisual(Globals.windowShowPresentation2) as System.Windows.Interop.HwndSource;
                if (hwndSource is null) return;
                var matrix = hwndSource.CompositionTarget.TransformFromDevice;
                var pnt = matrix.Transform(new Point(studentArea.Left, studentArea.Top));
                Globals.windowShowPresentation2.Left = pnt.X;
                Globals.windowShowPresentation2.Top = pnt.Y;
                Globals.windowShowPresentation2.setMainImage = null;
                // Maximizing after Left and Top are set makes the window fill the monitor that
                // holds that point.
                Globals.windowShowPresentation2.WindowState = WindowState.Maximized;
                Globals.windowShowPresentation2.WindowStyle = WindowStyle.None;
                Globals.windowShowPresentation2.ResizeMode = ResizeMode.NoResize;
                Globals.windowShowPresentation2.Topmost = true;
                // Opacity has been 0 since before Show, so the window stays invisible until it has
                // been moved and maximized.
                Globals.windowShowPresentation2.Opacity = 1;
            };

            // Must be set before Show so the window is invisible from its first frame.
            Globals.windowShowPresentation2.Opacity = 0;
            Globals.windowShowPresentation2.Show();

            // The current card index goes both into the data context and straight into the new
            // window.
            dataContext.cardActiveIndex = cardCurrentActiveIndex;
            Globals.windowShowPresentation2.setCardCurrentActiveIndex(cardCurrentActiveIndex);

            dataContext.signalOwner = "main";
            // The "as" cast gives null when MainImage.Source is an ImageSource other than a
            // BitmapImage.
            dataContext.externalImage = MainImage.Source as BitmapImage;

            SyncCanvasSizeImage();

            // The video is put back to its start when the second window opens.
            meVideoPlayer.Position = new TimeSpan(0);
            dataContext.signalOwner = "main";

            // The drawing-button state and canvas activation are copied into the data context so
            // both windows agree.
            dataContext.buttonDrawingIsActive = DrawingOnOff.isActive;

            dataContext.isCanvasActivated = isCanvasActivated;
        }

        private void PSHButtonFilterClick(object sender, MouseButtonEventArgs e)
        {
            // Toggles the row between 0 and 61 units. ActualHeight, the laid-out size, is tested,
            // so a row that has not been given space yet counts as closed and opens.
            if (rdCheckBoxesPanel.ActualHeight == 0)
            {
                rdCheckBoxesPanel.Height = new GridLength(61);
            }
            else
            {
                rdCheckBoxesPanel.Height = new GridLength(0);
            }
        }
        private void THButtonFilterClick(object sender, MouseButtonEventArgs e)
        {
            // The same open/close toggle for the other checkbox row.
            if (rdSCheckBoxesPanel.ActualHeight == 0)
            {
                rdSCheckBoxesPanel.Height = new GridLength(61);
            }
            else
            {
                rdSCheckBoxesPanel.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Saves when the canvas has children: the XAML goes to Path and the load button is
        /// enabled. With an empty canvas and an existing file at Path, nothing is written and the
        /// user is asked whether to delete that file. Any exception is logged, a German error box
        /// is shown, and the method returns before CanvasSaved is raised.
        /// </summary>
        private void bSaveCanvas(string Path)
        {
            try
            {
                if (drawCanvas.Children.Count > 0)
                {
                    for (int i = 0; i < drawCanvas.Children.Count; i++)
                    {
                        // Drawn elements are stored as ContentControl wrappers, as bLoadCanvas
                        // rebuilds them, so other children are skipped here. Wrapper names like
                        // "uc_brush_3" contain "brush" for both stroke paths and stroke images.
                        if (!(drawCanvas.Children[i] is ContentControl item)) continue;
                        // Brush strokes held as in-memory bitmaps are written to PNG files and the
                        // Image is pointed at that file, because XamlWriter can only store the
                        // image as a Source URI. Strokes loaded as vector paths are written as they are.
                        if (item.Name.Contains("brush") && item.Content is Image brushImage)
                        {
                            var src = brushImage.Source as BitmapImage;
                            var tmpFileName = Guid.NewGuid().ToString() + ".png";
                            Globals.SaveImageToFile(src, Globals.cachePath + @"Temp\" + tmpFileName);
                            brushImage.Source = new BitmapImage(new Uri(Globals.cachePath + @"\Temp\" + tmpFileName));
                        }
                    }
                    // XamlWriter.Save writes the canvas with every child and its Canvas.Left and
                    // Canvas.Top attached values, which bLoadCanvas reads back from each wrapper
                    // element.
                    string strXaml = System.Windows.Markup.XamlWriter.Save(drawCanvas);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strXaml);
                    XmlElement root = doc.DocumentElement;
                    XmlAttribute xmlAttWidth = doc.CreateAttribute("Width");
                    xmlAttWidth.Value = drawCanvas.ActualWidth.ToString();
                    XmlAttribute xmlAttHeight = doc.CreateAttribute("Height");
                    xmlAttHeight.Value = drawCanvas.ActualHeight.ToString();
                    root.Attributes.Append(xmlAttWidth);
                    root.Attributes.Append(xmlAttHeight);
                    strXaml = doc.OuterXml;
                    // File.Create replaces any existing file at Path.
                    FileStream fileStream = File.Create(Path);
                    StreamWriter streamWriter = new StreamWriter(fileStream);
                    streamWriter.Write(strXaml);
                    streamWriter.Close();
                    fileStream.Close();
                    fileStream = null;
                    streamWriter = null;
                    // A file now exists, so the load button is turned green and enabled.
                    drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF21BA45")); //Green button
                    drwLoad.IsDisabled = false;
                }
                else
                {
                    // Empty canvas: nothing is saved, and only an existing file triggers the
                    // delete confirmation.
                    if (System.IO.File.Exists(Path))
                    {
                        ConfirmDeleteDrawing.Visibility = Visibility.Visible;
                        // The delegates from the previous empty save are kept in fields and
                        // removed first, so repeated saves do not stack handlers and delete or
                        // hide more than once.
                        ConfirmDeleteDrawing.NegativeClick -= deleteDrawingNegativeClick;
                        ConfirmDeleteDrawing.PositiveClick -= deleteDrawingPositiveClick;
                        ConfirmDeleteDrawing.NegativeClick += deleteDrawingNegativeClick = delegate (object sender, RoutedEventArgs e) {
                            ConfirmDeleteDrawing.Visibility = Visibility.Collapsed;
                        };

                        // Deleting happens only when the user confirms, after this method has
                        // already returned and raised CanvasSaved. The handler captures Path, and
                        // afterwards the load button goes grey and disabled.
                        ConfirmDeleteDrawing.PositiveClick += deleteDrawingPositiveClick = delegate (object sender, RoutedEventArgs e) {
                            System.IO.File.Delete(Path);
                            ConfirmDeleteDrawing.Visibility = Visibility.Collapsed;
                            drwLoad.IconColor = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#99000000")); //Grey button
                            drwLoad.IsDisabled = true;
                        };
                    }
                }

            }
            catch (Exception e)
            {
                // Errors are written to the error file, and the method returns before the
                // CanvasSaved notification.
                Globals.SaveErrorToFile(e);
                MessageBox.Show("Die Zeichnung konnte nicht gespeichert werden.", "Fehler");
                return;
            }
            // Listeners are notified even when nothing was written.
            dataContext.signalOwner = "main";
            dataContext.NotifyPropertyChanged("CanvasSaved");
        }

        /// <summary>
        /// Returns at once when Path does not exist. Otherwise it clears the canvas, resets the ID
        /// counters and rebuilds rectangles, ellipses, arrows, paths, images and text boxes in that
        /// order, so later kinds sit above earlier ones in z-order. Each is put in a new
        /// ContentControl wrapper scaled to the current canvas, and the select tool is activated at
        /// the end.
        /// </summary>
        private void bLoadCanvas(string Path)
        {
            if (!System.IO.File.Exists(Path)) return;
            drawCanvas.Children.Clear();
            rectID = 0;
            elipID = 0;
            arrowID = 0;
            brushID = 0;
            textboxID = 0;
            DC_Canvas dataContext = this.DataContext as DC_Canvas;

            try
            {
                var doc = new XmlDocument();
                doc.Load(Path);
                // XamlWriter puts standard WPF elements in the presentation namespace, mapped here
                // to "smc", and the app's own ArrowLine in its clr-namespace, mapped to "st"; the
                // XPath queries below need these prefixes.
                var Manager = new XmlNamespaceManager(doc.NameTable);
                Manager.AddNamespace("st", "clr-namespace:PrivaZo;assembly=PrivaZo");
                Manager.AddNamespace("s", "clr-namespace:System;assembly=mscorlib");
                Manager.AddNamespace("smc", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                XmlElement root = doc.DocumentElement;
                // Scale ratio of saved size to current size. Example: saved Width 1600 and current
                // ActualWidth 800 give zoomGridX 2, so a saved Canvas.Left of 400 becomes 200. A
                // canvas with ActualWidth 0 gives an infinite ratio, and every scaled value
                // becomes 0.
                double zoomGridX = Convert.ToDouble(root.Attributes["Width"].Value) / drawCanvas.ActualWidth;
                double zoomGridY = Convert.ToDouble(root.Attributes["Height"].Value) / drawCanvas.ActualHeight;

                // Get the Rectangles
                XmlNodeList rectList = root.SelectNodes("//smc:ContentControl/smc:Rectangle", Manager);

                // Each rectangle takes its Stroke and StrokeThickness from the file, gets a
                // transparent fill and a fresh name from the counter.
                for (int i = 0; i < rectList.Count; i++)
                {
                    rect = new System.Windows.Shapes.Rectangle
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(rectList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(rectList[i].Attributes["StrokeThickness"].Value, CultureInfo.InvariantCulture),
                        Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                        Name = "rect_" + Globals.rectID.ToString()
                    };
                    // The parent node is the saved wrapper, which holds position and size. A
                    // missing attribute throws, and the catch at the end then stops the load,
                    // leaving the elements already added on the canvas.
                    XmlNode uc = rectList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    Canvas.SetTop(wrapper, Convert.ToDouble(uc.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(uc.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(uc.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(uc.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    // NaN means Auto, so the shape stretches to fill the scaled wrapper.
                    rect.Width = double.NaN;
                    rect.Height = double.NaN;
                    // With hit testing off, clicks reach the wrapper, whose handler below does the
                    // selecting.
                    rect.IsHitTestVisible = false;

                    wrapper.Content = rect;
                    // Wrapper names are "uc_" plus the shape name, for example "uc_rect_0".
                    wrapper.Name = "uc_" + rect.Name;

                    drawCanvas.Children.Add(wrapper);

                    // Clicking a wrapper deselects all others, sets the Selector.IsSelected
                    // attached property on it, stores it as lastControlSelected and enables the
                    // erase button.
                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    // The counter rises after each element, so names within one load do not
                    // repeat.
                    Globals.rectID++;
                }

                // Get the Ellipses
                XmlNodeList elipList = root.SelectNodes("//smc:ContentControl/smc:Ellipse", Manager);
                // Ellipses are rebuilt the same way as rectangles.
                for (int i = 0; i < elipList.Count; i++)
                {
                    elip = new System.Windows.Shapes.Ellipse
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(elipList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(elipList[i].Attributes["StrokeThickness"].Value, CultureInfo.InvariantCulture),
                        Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                        Name = "elip_" + Globals.elipID.ToString()
                    };
                    XmlNode uce = elipList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    Canvas.SetTop(wrapper, Convert.ToDouble(uce.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(uce.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(uce.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(uce.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    elip.Width = double.NaN;
                    elip.Height = double.NaN;
                    elip.IsHitTestVisible = false;

                    wrapper.Content = elip;
                    wrapper.Name = "uc_" + elip.Name;

                    drawCanvas.Children.Add(wrapper);

                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    Globals.elipID++;
                }

                // Get the Arrows
                XmlNodeList arrowList = root.SelectNodes("//smc:ContentControl/st:ArrowLine", Manager);
                // Arrows also restore X1, X2, Y1 and Y2 unscaled; Stretch.Fill stretches the line
                // into the scaled wrapper, so only the wrapper needs the ratio.
                for (int i = 0; i < arrowList.Count; i++)
                {
                    arrow = new ArrowLine
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(arrowList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(arrowList[i].Attributes["StrokeThickness"].Value, CultureInfo.InvariantCulture),
                        Name = "arrow_" + Globals.arrowID.ToString()
                    };
                    XmlNode ucr = arrowList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    Canvas.SetTop(wrapper, Convert.ToDouble(ucr.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(ucr.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(ucr.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(ucr.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    arrow.Stretch = Stretch.Fill;
                    arrow.IsHitTestVisible = false;
                    arrow.X1 = Convert.ToDouble(arrowList[i].Attributes["X1"].Value, CultureInfo.InvariantCulture);
                    arrow.X2 = Convert.ToDouble(arrowList[i].Attributes["X2"].Value, CultureInfo.InvariantCulture);
                    arrow.Y1 = Convert.ToDouble(arrowList[i].Attributes["Y1"].Value, CultureInfo.InvariantCulture);
                    arrow.Y2 = Convert.ToDouble(arrowList[i].Attributes["Y2"].Value, CultureInfo.InvariantCulture);

                    wrapper.Content = arrow;
                    wrapper.Name = "uc_" + arrow.Name;

                    drawCanvas.Children.Add(wrapper);

                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    Globals.arrowID++;
                }

                // Get the Paths
                XmlNodeList pathList = root.SelectNodes("//smc:ContentControl/smc:Path", Manager);
                // Paths are freehand strokes saved as vector geometry; they take the "brush_" name
                // and share brushID with images.
                for (int i = 0; i < pathList.Count; i++)
                {
                    XmlNode ucb = pathList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    // anchorPoint and brush are set from the unscaled saved position of the
                    // wrapper.
                    anchorPoint = new Point(Convert.ToDouble(ucb.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture), Convert.ToDouble(ucb.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture));
                    brush = new System.Windows.Media.PathFigure
                    {
                        StartPoint = anchorPoint,
                    };
                    // The geometry comes from the Data attribute when present; otherwise
                    // XamlWriter wrote it as a child element, and the Figures attribute of the
                    // first grandchild holds the same path markup.
                    string pathData = pathList[i].Attributes["Data"] != null ? pathList[i].Attributes["Data"].Value : pathList[i].FirstChild.FirstChild.Attributes["Figures"].Value;
                    // Geometry.Parse reads standard WPF path markup such as "M0,0 L10,10".
                    currentPath = new System.Windows.Shapes.Path
                    {
                        Stroke = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(pathList[i].Attributes["Stroke"].Value)),
                        StrokeThickness = Convert.ToDouble(pathList[i].Attributes["StrokeThickness"].Value, CultureInfo.InvariantCulture),
                        Data = Geometry.Parse(pathData),
                        Name = "brush_" + Globals.brushID.ToString()
                    };
                    Canvas.SetTop(wrapper, Convert.ToDouble(ucb.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(ucb.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(ucb.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(ucb.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    currentPath.IsHitTestVisible = false;
                    // Stretch.Fill scales the geometry to the wrapper, so the stroke follows the
                    // rescaled size.
                    currentPath.Stretch = Stretch.Fill;

                    wrapper.Content = currentPath;
                    wrapper.Name = "uc_" + currentPath.Name;

                    drawCanvas.Children.Add(wrapper);

                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    Globals.brushID++;
                }

                // Get the Images
                XmlNodeList imageList = root.SelectNodes("//smc:ContentControl/smc:Image", Manager);
                // Images are strokes that bSaveCanvas wrote to PNG files; the Source attribute
                // holds that file URI, read into a new BitmapImage.
                for (int i = 0; i < imageList.Count; i++)
                {
                    XmlNode ucb = imageList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    anchorPoint = new Point(Convert.ToDouble(ucb.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture), Convert.ToDouble(ucb.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture));
                    Image brushImage = new Image();
                    brushImage.Source = new BitmapImage(new Uri(imageList[i].Attributes["Source"].Value));
                    brushImage.Name = "brush_" + Globals.brushID.ToString();
                    Canvas.SetTop(wrapper, Convert.ToDouble(ucb.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(ucb.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(ucb.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(ucb.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    brushImage.IsHitTestVisible = false;
                    brushImage.Stretch = Stretch.Fill;

                    wrapper.Content = brushImage;
                    wrapper.Name = "uc_" + brushImage.Name;

                    drawCanvas.Children.Add(wrapper);

                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    Globals.brushID++;
                }

                // Get the Viewboxes
                XmlNodeList viewBoxList = root.SelectNodes("//smc:ContentControl/smc:Viewbox", Manager);
                // Viewboxes hold text boxes; the first child of each is the saved TextBox.
                for (int i = 0; i < viewBoxList.Count; i++)
                {
                    XmlNode ucv = viewBoxList[i].ParentNode;
                    ContentControl wrapper = new ContentControl();
                    XmlNode contentTextBox = viewBoxList[i].FirstChild;
                    TextBox tb = new TextBox();
                    // Font size, colour, name and text come from the file, while Arial, bold
                    // weight and the transparent background and border are set here.
                    tb.FontSize = Convert.ToDouble(contentTextBox.Attributes["FontSize"].Value, CultureInfo.InvariantCulture);
                    tb.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    tb.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(contentTextBox.Attributes["Foreground"].Value as string));
                    tb.FontWeight = FontWeights.Bold;
                    tb.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    tb.BorderThickness = new Thickness(0);
                    tb.AcceptsReturn = true;
                    tb.IsReadOnly = false;
                    // The name is taken from the file, and textboxID is not advanced in this loop.
                    tb.Name = contentTextBox.Attributes["Name"].Value as string;
                    tb.Text = contentTextBox.InnerText;
                    // textBox_LostFocus is attached again because event handlers are not stored in
                    // the XAML.
                    tb.LostFocus += textBox_LostFocus;
                    Canvas.SetTop(wrapper, Convert.ToDouble(ucv.Attributes["Canvas.Top"].Value, CultureInfo.InvariantCulture) / zoomGridY);
                    Canvas.SetLeft(wrapper, Convert.ToDouble(ucv.Attributes["Canvas.Left"].Value, CultureInfo.InvariantCulture) / zoomGridX);
                    wrapper.Width = Convert.ToDouble(ucv.Attributes["Width"].Value, CultureInfo.InvariantCulture) / zoomGridX;
                    wrapper.Height = Convert.ToDouble(ucv.Attributes["Height"].Value, CultureInfo.InvariantCulture) / zoomGridY;

                    Viewbox boxText = new Viewbox();
                    boxText.Margin = new Thickness(0);
                    // Stretch.Fill scales the text to the wrapper's size, whatever the font size.
                    boxText.Stretch = System.Windows.Media.Stretch.Fill;
                    boxText.Width = double.NaN;
                    boxText.Height = double.NaN;
                    boxText.Child = null;
                    boxText.Child = tb;
                    // Both the box and the Viewbox ignore the mouse, so a single click selects the
                    // wrapper and editing starts only through the double-click handler.
                    tb.IsHitTestVisible = false;
                    boxText.IsHitTestVisible = false;

                    wrapper.Content = boxText;
                    wrapper.Name = "uc_" + tb.Name;
                    drawCanvas.Children.Add(wrapper);

                    wrapper.PreviewMouseLeftButtonDown += delegate (object cc, MouseButtonEventArgs args)
                    {
                        deselectAllContentControls();
                        System.Windows.Controls.Primitives.Selector.SetIsSelected(cc as ContentControl, true);
                        lastControlSelected = (cc as ContentControl);
                        drwErase.IsDisabled = false;
                    };
                    wrapper.PreviewMouseDoubleClick += textBoxStartEdit;
                }  
            }
	        catch (Exception e)
            {
                // Errors are only logged; elements added before the failure stay on the canvas.
                Globals.SaveErrorToFile(e);
            }
            // The select tool is activated by calling its click handler with a synthetic
            // left-button event; the timestamp passed is just the millisecond part of the current
            // time.
            lastSelectedBrush = drwSelect;
            ucTristateButtonWithIcon_PreviewMouseLeftButtonUp(lastSelectedBrush, new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left));
        }

        private void bShowColorPicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Reads the ARGB parts of the swatch's current colour, which needs Background to be a
            // SolidColorBrush.
            byte A = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).A;
            byte G = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).G;
            byte R = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).R;
            byte B = ((System.Windows.Media.Color)BrushColor.Background.GetValue(SolidColorBrush.ColorProperty)).B;

            var colorPicker = new ColorPickerDialog(System.Windows.Media.Color.FromArgb(A,R,G,B));
            colorPicker.Topmost = true;
            colorPicker.ShowInTaskbar = false;
            colorPicker.ResizeMode = System.Windows.ResizeMode.NoResize;
            colorPicker.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            colorPicker.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;          
            // The dialog is put at the bottom-left of the primary screen's work area, using its
            // own Height to set Top.
            Rect workArea = System.Windows.SystemParameters.WorkArea;
            colorPicker.Left = workArea.Left;
            colorPicker.Top = workArea.Bottom - colorPicker.Height;
            var result = colorPicker.ShowDialog();
            // ShowDialog returns a nullable bool; only true applies the colour, so Cancel or
            // closing the dialog keeps the old colour.
            if (result.HasValue && result.Value)
            {
                System.Windows.Media.Color color = colorPicker.Color;
                BrushColor.Background = new SolidColorBrush(color);
                // The colour is stored both on the swatch and in lastSelectedColor.
                lastSelectedColor = color;
            }
        }

        private void BCloseShowWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is set before either branch, including the one that waits for the save
            // confirmation.
            isClosingFromButton = true;
            // With unsaved changes the save confirmation is shown and the view stays; otherwise it
            // goes back to the create view at once.
            if (isPresentationChanged)
            {
                ConfirmSaveLesson.Visibility = Visibility.Visible;
            }
            else
            {
                // The navigation event is raised before the presentation list is refilled and the
                // second window is closed.
                RaiseEvent(new NavigateEventArgs("CreatePresentation"));
                Globals.windowMainScreen.createPresentation.refillPresentationSource();
                if (Globals.windowShowPresentation2 != null)
                {
                    // Close also raises the Closed handler, which sets the same global to null.
                    Globals.windowShowPresentation2.Close();
                    Globals.windowShowPresentation2 = null;
                }

            }
        }

        /// <summary>
        /// Runs TheAction on a new thread after Timeout milliseconds. The action runs on that
        /// thread, not the UI thread, so any WPF access inside it must go through the Dispatcher.
        /// </summary>
        private void setTimeout(Action TheAction, int Timeout)
        {
            Thread thr = new Thread(delegate ()
            {
                Thread.Sleep(Timeout);
                TheAction.Invoke();
            });

            thr.Start();
        }

        private void bCoffeePause_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The overlay covers the view, and PauseActive is published for the second window.
            gridPause.Visibility = Visibility.Visible;
            dataContext.signalOwner = "main";
            dataContext.PauseActive = true;
            // A visible video is passed to videoPlayPause when the pause begins.
            if (meVideoPlayer.Visibility == Visibility.Visible) videoPlayPause();
        }

        /// <summary>
        /// Clicking the overlay ends the pause: it hides the overlay, clears PauseActive and calls
        /// videoPlayPause again for a visible video, as when the pause began.
        /// </summary>
        private void gridPause_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            gridPause.Visibility = Visibility.Hidden;
            dataContext.signalOwner = "main";
            dataContext.PauseActive = false;
            if (meVideoPlayer.Visibility == Visibility.Visible) videoPlayPause();
        }
    } 
}
