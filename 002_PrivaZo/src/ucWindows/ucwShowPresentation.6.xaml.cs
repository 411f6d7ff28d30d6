using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrivaZo.Classes;
using PrivaZo.UserControls;

namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : UserControl, IActivatablePage, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Activatable page lifecycle method.
        /// </summary>
        public void OnActivate()
        {
            Globals.setControlPosition(VideoControls);
            dragButtonGreen = true;
            MainContainer.Margin = new Thickness(0, 0, 0, 0);

            Globals.windowMainScreen?.SetContentTopOffsetForMenu(withPx: true);

            bAllowDragDrop.NormalBorder = new SolidColorBrush(Color.FromRgb(33, 186, 69));
            bAllowDragDrop.NormalBackground = bAllowDragDrop.NormalBorder;
            bAllowDragDrop.MouseOverBorder = new SolidColorBrush(Color.FromRgb(22, 171, 57));
            bAllowDragDrop.MouseOverBackground = bAllowDragDrop.MouseOverBorder;

            svCardList.PanningMode = PanningMode.None;

            tbPresentationScreenSearch.Text = "";
            tbPresentationScreenSearch.Style = null;
            tbPresentationScreenSearch.Style = Application.Current.Resources["rPlaceHolder"] as Style;

            totalSeconds = 0;

            dataContext.stackPanel = CardList;
            dataContext.PropertyChanged -= dataContext_PropertyChanged;
            dataContext.PropertyChanged += dataContext_PropertyChanged;

            dataContext.miMainScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
            gProgress.Visibility = bNeedToClearUI ? Visibility.Visible : Visibility.Collapsed;

            if (Globals.isShowClock != 1)
            {
                blTimer.Visibility = Visibility.Collapsed;
                showLessonTimeTimer?.Stop();
            }
            else
            {
                blTimer.Visibility = Visibility.Visible;

                if (showLessonTimeTimer == null)
                {
                    showLessonTimeTimer = new System.Windows.Threading.DispatcherTimer();
                    showLessonTimeTimer.Interval = new System.TimeSpan(0, 0, 1);
                    showLessonTimeTimer.Tick += dispatcherTimer_Tick;
                    showLessonTimeTimer.Start();
                }
                else
                    showLessonTimeTimer.Start();
            }

            var window = Window.GetWindow(this);
            window?.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp), true);
        }

        /// <summary>
        /// Activatable page lifecycle method.
        /// </summary>
        public void OnDeactivate()
        {
            var window = Window.GetWindow(this);
            window?.RemoveHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp));

            // Reset fullscreen mode.
            if (isFullScreen)
            {
                isFullScreen = false;

                parent = Globals.windowMainScreen;

                if (parent != null)
                {
                    parent.getTopMenu.Visibility = Visibility.Visible;
                    parent.SetContentTopOffsetForMenu(withPx: true);

                    parent.Topmost = false;
                }

                MainContainer.Margin = new Thickness(0, 0, 0, 0);
            }

            // Clear the canvas.
            drawCanvas.Children.Clear();

            // Reset variables.
            drwErase.IsDisabled = true;
            WhiteScreen.isActive = false;
            MainImage.Opacity = 1;
            wbMainHTML.Opacity = 1;
            meVideoPlayer.Opacity = 1;

            // Send the signal.
            dataContext.signalOwner = "main";
            dataContext.whiteScreen = WhiteScreen.isActive;

            if (!bNeedToClearUI)
                return;

            VisibleChanged();

            if (sp != null)
            {
                try
                {
                    sp.Stop();
                    sp.Dispose();
                }
                catch { }
            }
        }

        private void SvCardList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            CardList.InvalidateVisual();

            if (e.HorizontalChange != 0)
            {
                if (_isTouchDown)
                    _isScrolled = true;
                else
                    _isScrolled = false;
                LazyLoadPresentationCard();
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/PrivaZo;component/ucwindows/ucwshowpresentation.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((PrivaZo.ucWindows.ucwShowPresentation)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    ((PrivaZo.ucWindows.ucwShowPresentation)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.sp_PreviewMouseLeftButtonUp);
                    return;
                case 2:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 3:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 4:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 7:
                    ((System.Windows.Controls.MenuItem)(target)).PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Simulator_MouseLeftButtonUp);
                    return;
                case 8:
                    this.MainGrid = ((System.Windows.Controls.Grid)(target));
                    this.MainGrid.SizeChanged += new System.Windows.SizeChangedEventHandler(this.Window_SizeChanged);
                    return;
                case 9:
                    this.PopupWindow = ((PrivaZo.UserControls.ucPopupWindow)(target));
                    return;
                case 10:
                    this.Confirm = ((PrivaZo.UserControls.ucConfirm)(target));
                    return;
                case 11:
                    this.Confirm2 = ((PrivaZo.UserControls.ucConfirm)(target));
                    return;
                case 12:
                    this.SaveMainImage = ((PrivaZo.UserControls.ucPrompt)(target));
                    return;
                case 13:
                    this.SavePresentation = ((PrivaZo.UserControls.ucPrompt)(target));
                    return;
                case 14:
                    this.gridPause = ((System.Windows.Controls.Grid)(target));
                    this.gridPause.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.gridPause_PreviewMouseLeftButtonUp);
                    return;
                case 15:
                    this.MainContainer = ((System.Windows.Controls.Grid)(target));
                    return;
                case 16:
                    this.rdBottomSplitter = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 17:
                    this.rdBottomSlider = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 18:
                    this.cdLeftExpandel = ((System.Windows.Controls.ColumnDefinition)(target));
                    return;
                case 19:
                    this.cdRightExpander = ((System.Windows.Controls.ColumnDefinition)(target));
                    return;
                case 20:
                    this.RightToolBox = ((System.Windows.Controls.ColumnDefinition)(target));
                    return;
                case 21:
                    this.ButtonNotes = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 22:
                    this.ButtonSearch = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 23:
                    this.ButtonTheme = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 24:
                    this.ButtonRunPrograms = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 25:
                    this.bOpenSecondScreen = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 26:
                    this.bAllowDragDrop = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 27:
                    this.bCloseShowWindow = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 28:
                    this.PanelsContainer = ((System.Windows.Controls.ColumnDefinition)(target));
                    return;
                case 29:
                    this.NotesContainer = ((System.Windows.Controls.Border)(target));
                    return;
                case 30:
                    this.NotizenSpickzettelPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 31:
                    this.NSPHeader1 = ((System.Windows.Controls.Grid)(target));
                    return;
                case 32:
                    this.NSPH1BPlus = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 33:
                    this.NSPH1BMinus = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 34:
                    this.H1Text = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 35:
                    this.NSPHeader2 = ((System.Windows.Controls.Grid)(target));
                    return;
                case 36:
                    this.NSPH2BPlus = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 37:
                    this.NSPH2BMinus = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 38:
                    this.H2Text = ((TheArtOfDev.HtmlRenderer.WPF.HtmlPanel)(target));
                    return;
                case 39:
                    this.SearchContainer = ((System.Windows.Controls.Border)(target));
                    return;
                case 40:
                    this.rdCheckBoxesPanel = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 41:
                    this.PSHeader = ((System.Windows.Controls.Grid)(target));
                    return;
                case 42:
                    this.tbPresentationScreenSearch = ((System.Windows.Controls.TextBox)(target));
                    this.tbPresentationScreenSearch.GotFocus += new System.Windows.RoutedEventHandler(this.TbPresentationScreenSearch_GotFocus);
                    this.tbPresentationScreenSearch.LostFocus += new System.Windows.RoutedEventHandler(this.TbPresentationScreenSearch_LostFocus);
                    this.tbPresentationScreenSearch.KeyUp += new System.Windows.Input.KeyEventHandler(this.TbPresentationScreenSearch_PreviewKeyUp);
                    return;
                case 43:
                    this.CBBilder = ((System.Windows.Controls.CheckBox)(target));
                    this.CBBilder.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.CBBilder.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 44:
                    this.CBInteraktiv = ((System.Windows.Controls.CheckBox)(target));
                    this.CBInteraktiv.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.CBInteraktiv.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 45:
                    this.CBAndere = ((System.Windows.Controls.CheckBox)(target));
                    this.CBAndere.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.CBAndere.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 46:
                    this.CBVideos = ((System.Windows.Controls.CheckBox)(target));
                    this.CBVideos.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.CBVideos.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 47:
                    this.CBPDF = ((System.Windows.Controls.CheckBox)(target));
                    this.CBPDF.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.CBPDF.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 48:
                    this.psSearchText = ((System.Windows.Controls.Border)(target));
                    return;
                case 49:
                    this.PSText = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 50:
                    this.gSearchSlides = ((System.Windows.Controls.Grid)(target));
                    return;
                case 51:
                    this.wpSearchSlides = ((System.Windows.Controls.WrapPanel)(target));
                    return;
                case 52:
                    this.gSearchLoading = ((System.Windows.Controls.Grid)(target));
                    return;
                case 53:
                    this.ThemeContainer = ((System.Windows.Controls.Border)(target));
                    return;
                case 54:
                    this.rdSCheckBoxesPanel = ((System.Windows.Controls.RowDefinition)(target));
                    return;
                case 55:
                    this.THeader = ((System.Windows.Controls.Grid)(target));
                    return;
                case 56:
                    this.bchapterToggler = ((System.Windows.Controls.Button)(target));
                    this.bchapterToggler.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.bchapterToggler_PreviewMouseLeftButtonUp);
                    return;
                case 57:
                    this.SCBBilder = ((System.Windows.Controls.CheckBox)(target));
                    this.SCBBilder.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.SCBBilder.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 58:
                    this.SCBInteraktiv = ((System.Windows.Controls.CheckBox)(target));
                    this.SCBInteraktiv.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.SCBInteraktiv.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 59:
                    this.SCBAndere = ((System.Windows.Controls.CheckBox)(target));
                    this.SCBAndere.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.SCBAndere.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 60:
                    this.SCBVideos = ((System.Windows.Controls.CheckBox)(target));
                    this.SCBVideos.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.SCBVideos.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 61:
                    this.SCBPDF = ((System.Windows.Controls.CheckBox)(target));
                    this.SCBPDF.Checked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    this.SCBPDF.Unchecked += new System.Windows.RoutedEventHandler(this.FilterCheckbox_CheckedChanged);
                    return;
                case 62:
                    this.gChapters = ((System.Windows.Controls.Grid)(target));
                    return;
                case 63:
                    this.CategorySelector = ((System.Windows.Controls.Border)(target));
                    return;
                case 64:
                    this.lFavorites = ((System.Windows.Controls.Label)(target));
                    this.lFavorites.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LFavorites_PreviewMouseLeftButtonUp);
                    return;
                case 65:
                    this.CategoryConteiner = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 66:
                    this.gSlides = ((System.Windows.Controls.Grid)(target));
                    return;
                case 67:
                    this.svWPSlides = ((System.Windows.Controls.ScrollViewer)(target));
                    this.svWPSlides.ScrollChanged += new System.Windows.Controls.ScrollChangedEventHandler(this.SvWPSlides_ScrollChanged);
                    return;
                case 68:
                    this.wpSlides = ((System.Windows.Controls.WrapPanel)(target));
                    return;
                case 69:
                    this.LeftExpander = ((System.Windows.Controls.Grid)(target));
                    this.LeftExpander.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.LeftExpander_PreviewMouseLeftButtonUp);
                    return;
                case 70:
                    this.LeftExpanderIcon = ((System.Windows.Shapes.Path)(target));
                    return;
                case 71:
                    this.gsLeftExpander = ((System.Windows.Controls.GridSplitter)(target));
                    this.gsLeftExpander.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.GsLeftExpander_PreviewMouseLeftButtonUp);
                    this.gsLeftExpander.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.GsLeftExpander_DragCompleted);
                    this.gsLeftExpander.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.GsLeftExpander_DragDelta);
                    return;
                case 72:
                    this.bShowSlideList = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 73:
                    this.bShowDrawPanel = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 74:
                    this.bShowNotes = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 75:
                    this.MainZone = ((System.Windows.Controls.Border)(target));
                    this.MainZone.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.MainZone_PreviewMouseLeftButtonUp);
                    return;
                case 76:
                    this.svMainImage = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                case 77:
                    this.MainImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 78:
                    this.wbMainHTML = ((CefSharp.Wpf.ChromiumWebBrowser)(target));
                    return;
                case 79:
                    this.videoPlayerOverlay = ((System.Windows.Controls.Grid)(target));
                    return;
                case 80:
                    this.meVideoPlayer = ((System.Windows.Controls.MediaElement)(target));
                    this.meVideoPlayer.MediaOpened += new System.Windows.RoutedEventHandler(this.MeVideoPlayer_MediaOpened);
                    return;
                case 81:
                    this.gridCanvas = ((System.Windows.Controls.Grid)(target));
                    return;
                case 82:
                    this.MainImage1 = ((System.Windows.Controls.Image)(target));
                    return;
                case 83:
                    this.drawCanvas = ((System.Windows.Controls.Canvas)(target));
                    this.drawCanvas.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.canvas_MouseDown);
                    this.drawCanvas.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.canvas_MouseUp);
                    this.drawCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(this.canvas_MouseMove);
                    return;
                case 84:
                    this.VideoProgress = ((System.Windows.Controls.ProgressBar)(target));
                    this.VideoProgress.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.VideoProgress_MouseLeftButtonDown);
                    this.VideoProgress.MouseMove += new System.Windows.Input.MouseEventHandler(this.VideoProgress_MouseMove);
                    this.VideoProgress.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.VideoProgress_MouseUp);
                    return;
                case 85:
                    this.NotesTopPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 86:
                    this.tbCheetSheet = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 87:
                    this.MyContainerButtons = ((System.Windows.Controls.Grid)(target));
                    return;
                case 88:
                    this.VideoControls = ((System.Windows.Controls.Grid)(target));
                    return;
                case 89:
                    this.bSound = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 90:
                    this.bJump = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 91:
                    this.bLeftSlideArrow = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 92:
                    this.bVideoPlayPause = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 93:
                    this.bRightSlideArrow = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 94:
                    this.bFullScreen = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 95:
                    this.bSoundOnOff = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 96:
                    this.bCoffeePause = ((PrivaZo.UserControls.ucCircleButton)(target));
                    return;
                case 97:
                    this.blTimer = ((System.Windows.Controls.Border)(target));
                    return;
                case 98:
                    this.lTimer = ((System.Windows.Controls.Label)(target));
                    return;
                case 99:
                    this.CardDropArea = ((System.Windows.Controls.Grid)(target));
                    this.CardDropArea.Drop += new System.Windows.DragEventHandler(this.CardDropArea_Drop);
                    this.CardDropArea.DragEnter += new System.Windows.DragEventHandler(this.CardDropArea_DragEnter);
                    this.CardDropArea.DragLeave += new System.Windows.DragEventHandler(this.CardDropArea_DragLeave);
                    return;
                case 100:
                    this.RightExpander = ((System.Windows.Controls.Grid)(target));
                    this.RightExpander.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.RightExpander_PreviewMouseLeftButtonUp);
                    return;
                case 101:
                    this.RightExpanderIcon = ((System.Windows.Shapes.Path)(target));
                    return;
                case 102:
                    this.gDrawPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 103:
                    this.DrawingOnOff = ((PrivaZo.UserControls.ucRedButtonSwitcher)(target));
                    return;
                case 104:
                    this.WhiteScreen = ((PrivaZo.UserControls.ucRedButtonSwitcher)(target));
                    return;
                case 105:
                    this.BrushSize = ((System.Windows.Controls.Slider)(target));
                    return;
                case 106:
                    this.bShowColorPicker = ((System.Windows.Controls.Border)(target));
                    this.bShowColorPicker.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.bShowColorPicker_Click);
                    return;
                case 107:
                    this.BrushColor = ((System.Windows.Controls.Border)(target));
                    return;
                case 108:
                    this.drwBrush = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 109:
                    this.drwArrow = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 110:
                    this.drwRectangle = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 111:
                    this.drwCircle = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 112:
                    this.drwFont = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 113:
                    this.drwSelect = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 114:
                    this.drwErase = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 115:
                    this.drwTrash = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 116:
                    this.drwSave = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 117:
                    this.drwLoad = ((PrivaZo.UserControls.ucTristateButtonWithIcon)(target));
                    return;
                case 118:
                    this.gsBottomExpander = ((System.Windows.Controls.GridSplitter)(target));
                    this.gsBottomExpander.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.GsBottomExpander_DragCompleted);
                    return;
                case 119:
                    this.svCardList = ((System.Windows.Controls.ScrollViewer)(target));
                    this.svCardList.ScrollChanged += new System.Windows.Controls.ScrollChangedEventHandler(this.SvCardList_ScrollChanged);
                    this.svCardList.PreviewTouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.sp_TouchDown);
                    this.svCardList.PreviewTouchUp += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.sp_TouchUp);
                    this.svCardList.DragOver += new System.Windows.DragEventHandler(this.sp_DragOver);
                    this.svCardList.DragEnter += new System.Windows.DragEventHandler(this.sp_DragEnter);
                    this.svCardList.DragLeave += new System.Windows.DragEventHandler(this.sp_DragLeave);
                    this.svCardList.Drop += new System.Windows.DragEventHandler(this.sp_Drop);
                    this.svCardList.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.SvCardList_KeyDown);
                    this.svCardList.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.SvCardList_PreviewMouseWheel);
                    return;
                case 120:
                    this.CardList = ((System.Windows.Controls.StackPanel)(target));
                    this.CardList.PreviewQueryContinueDrag += new System.Windows.QueryContinueDragEventHandler(this.PresentationContent_QueryContinueDrag);
                    this.CardList.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.sp_PreviewMouseLeftButtonDown);
                    this.CardList.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.sp_PreviewMouseLeftButtonUp);
                    this.CardList.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.sp_PreviewMouseMove);
                    this.CardList.DragEnter += new System.Windows.DragEventHandler(this.sp_DragEnter);
                    this.CardList.DragLeave += new System.Windows.DragEventHandler(this.sp_DragLeave);
                    this.CardList.Drop += new System.Windows.DragEventHandler(this.sp_Drop);
                    return;
                case 121:
                    this.gProgress = ((System.Windows.Controls.Grid)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        #region HelperFunctions
        private void ActivateCard(ref CardActivation b)
        {
            b.pcTmp.imagesCollectionPointer = 0;
            foreach (var itemTmp in CardList.Children.OfType<PresentationCard>())
            {
                itemTmp.setInactive();
            }
            cardCurrentActiveIndex = b.newIndex;
            if (CardList.Children[b.newIndex].GetType().Name == "ucMyBorder")
            {
                var tmp1 = CardList.Children[b.newIndex] as ucMyBorder;
                b.pcTmp = getPresentationCard(dCardList[tmp1.cardID]);
                CardList.Children.Remove(tmp1);
                CardList.Children.Insert(b.newIndex, b.pcTmp);
                CardList.UpdateLayout();
            }
            else
                b.pcTmp = CardList.Children[b.newIndex] as PresentationCard;
            b.pcTmp.setActive();
            b.pcTmp.imagesCollectionPointer = 0;
            fillNotesAndSheetsheet(b.pcTmp.cardID);
            centerCardInCardList(ref b.pcTmp);
            if (File.Exists((Globals.cachePath) + @"dbcache\" + Globals.teacherID + @"\saved\" + b.pcTmp.cardID + ".xml"))
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF21BA45"));
            }
            else
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));
            }
        }
        #endregion

        private struct CardActivation
        {
            public PresentationCard pcTmp;
            public ucwShowPresentation owner;
            public int newIndex;
        }
    }
}
