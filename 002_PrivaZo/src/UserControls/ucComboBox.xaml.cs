/*
 * A drop-down list built as a user control: ucComboBoxItem entries live in Items, whose change
 * handler mirrors them into ItemsPanel and hooks their clicks. Selection flows through the
 * SelectedItem setter, which copies the entry's content into the display area, recomputes
 * SelectedIndex and raises SelectionChanged. On Loaded, ItemsPopup is moved out of the control
 * into a transparent canvas on the window's root panel so the list draws above neighbouring
 * controls, and IsOpen only toggles that canvas.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Paints a given border over the adorned element through a VisualBrush at the border's current
    /// size, starting at the element's top-left corner; the constructor makes the border visible so
    /// the brush has something to render.
    /// </summary>
    public class ComboBoxAdorner : Adorner
    {
        private Border _popupBorder;

        public ComboBoxAdorner(UIElement adornedElement, Border popupBorder)
            : base(adornedElement)
        {
            _popupBorder = popupBorder;
            _popupBorder.Visibility = Visibility.Visible;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Just draw the preview on top of everything
            var brush = new VisualBrush(_popupBorder);
            var rect = new Rect(0, 0, _popupBorder.ActualWidth, _popupBorder.ActualHeight);
            drawingContext.DrawRectangle(brush, null, rect);
        }
    }

    public partial class ucComboBox : UserControl
    {
        #region Fields
        private ObservableCollection<ucComboBoxItem> _items;
        public event System.EventHandler<string> OnItemSelected;

        private ucComboBoxItem _selectedItem;
        private object _selectedContent;

        private Canvas _overlayCanvas;

        private int _selectedIndex = -1;

        #endregion
        #region Properties
        public ObservableCollection<ucComboBoxItem> Items
        {
            get { return _items; }
            private set { _items = value; }
        }

        /// <summary>
        /// An index inside Items selects that entry through SelectedItem; -1 or an index past the
        /// end is stored but leaves SelectedItem as it was. With three items, setting 2 selects
        /// Items[2], whose UpdateVisibleItem sets the index to 2 again, a no-op here.
        /// </summary>
        public int SelectedIndex
        {
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    if (
                        _selectedIndex != -1 &&
                        _selectedIndex < Items.Count
                    )
                    {
                        this.SelectedItem = Items[_selectedIndex];
                    }
                }
            }

            get
            {
                return _selectedIndex;
            }

        }

        /// <summary>
        /// Assigning the current item does nothing, so a repeat click on the selected entry raises
        /// no SelectionChanged. UpdateVisibleItem runs before the event so index and display
        /// already match the new item.
        /// </summary>
        public ucComboBoxItem SelectedItem
        {
            set
            {
                if (_selectedItem != value)
                {
                    var oldValue = _selectedItem;
                    _selectedItem = value;
                    UpdateVisibleItem();
                    OnSelectionChanged(oldValue, _selectedItem);
                }
            }

            get
            {
                return _selectedItem;
            }
        }

        public object SelectedContent
        {
            get => _selectedContent;
            set
            {
                _selectedContent = value;
                cbiSelectedItem.Content = _selectedContent;
                cbiSelectedItem.UpdateLayout();
            }
        }

        public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ucComboBox),
                                    new PropertyMetadata(false, OnIsOpenChanged));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool _createCanvasTriedOnce { get; private set; }

        /// <summary>
        /// Toggles the overlay canvas rather than the popup itself. The popup stays Visible inside
        /// the canvas. Without an overlay canvas (no host window or its content is not a Panel)
        /// nothing is shown.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ucComboBox comboBox && comboBox._overlayCanvas != null)
            {
                // Show/hide the popup on an overlay
                comboBox._overlayCanvas.Visibility = ((bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        #endregion
        #region Events
        public event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;
        #endregion
        #region Constructor

        public ucComboBox()
        {
            InitializeComponent();

            this.Items = new ObservableCollection<ucComboBoxItem>();
            this.Items.CollectionChanged += Items_CollectionChanged;
        }
        private void GComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            CreateOverlayCanvas();
        }

        private void CreateOverlayCanvas()
        {
            var window = Window.GetWindow(this);
            if (window == null) return;

            // 1. Prevent premature execution
            if (MainBorder == null || PresentationSource.FromVisual(this.MainBorder) == null)
            {
                // Retry after the UI is fully loaded
                if (!this._createCanvasTriedOnce)
                {
                    this._createCanvasTriedOnce = true;
                    // Loaded priority runs the retry after pending layout work, when MainBorder is
                    // expected to be attached to a presentation source for the screen-coordinate
                    // conversions below.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(CreateOverlayCanvas));
                }
                return;
            }

            // 2. Get or create the overlay canvas
            if (window.Content is Panel rootPanel)
            {
                // The name includes this instance's hash code, so each combo box gets its own
                // canvas and a later run finds and reuses it instead of adding another.
                string canvasName = $"DropdownCanvas_{this.GetHashCode()}";
                _overlayCanvas = rootPanel.Children.OfType<Canvas>().FirstOrDefault(c => c.Name == canvasName);

                if (_overlayCanvas == null)
                {
                    _overlayCanvas = new Canvas
                    {
                        Name = canvasName,
                        Background = Brushes.Transparent,
                        IsHitTestVisible = true
                    };
                    // Appended as the last child of the root panel; together with the z-index set
                    // below, this keeps the canvas drawn above the rest of the window content.
                    rootPanel.Children.Add(_overlayCanvas);
                }

                // 3. Setup overlay visibility
                _overlayCanvas.Visibility = Visibility.Collapsed; // Start hidden

                // 4. Move ItemsPopup to canvas
                if (this.ItemsPopup.Parent is Panel parent)
                {
                    // An element can have only one logical parent, so the popup must leave its
                    // panel inside the control before the canvas can take it.
                    parent.Children.Remove(this.ItemsPopup);
                }
                _overlayCanvas.Children.Add(this.ItemsPopup);

                // 5. Update positioning
                _overlayCanvas.Width = this.ItemsPopup.ActualWidth;
                _overlayCanvas.Height = this.ItemsPopup.ActualHeight;

                // 6. Set initial position (relative to window)
                var absolutePosition = this.MainBorder.PointToScreen(new Point(0, 0));
                // Going through screen coordinates gives MainBorder's top-left in canvas
                // coordinates; a border 120 pixels from the canvas's left edge gives Canvas.Left
                // of 120.
                var relativeToCanvas = _overlayCanvas.PointFromScreen(absolutePosition);
                Canvas.SetLeft(this.ItemsPopup, relativeToCanvas.X);
                Canvas.SetTop(this.ItemsPopup, relativeToCanvas.Y);

                // 7. Force visibility attributes
                Panel.SetZIndex(_overlayCanvas, 9999);
                ItemsPopup.Visibility = Visibility.Visible;

                // 8. Add event handler
                window.PreviewMouseDown += ParentWindow_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Hooked on the window's tunnelling PreviewMouseDown, so it sees every press before any
        /// child handles it; a press on the control itself is left to
        /// Border_PreviewMouseLeftButtonUp, which toggles IsOpen.
        /// </summary>
        private void ParentWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If clicked outside the combobox and its dropdown
            if (!this.IsMouseOver && !ItemsPopup.IsMouseOver && this.IsOpen)
            {
                this.IsOpen = false;
            }
        }


        #endregion
        #region Collection methods
        /// <summary>
        /// Add, Remove and Reset are handled; other actions leave ItemsPanel as it is.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    ucComboBoxItem comboBoxItem = item as ucComboBoxItem;
                    
                    if (comboBoxItem != null)
                    {
                        // Every added item gets black with alpha 221 of 255, so its text is
                        // slightly translucent, replacing any foreground set before adding.
                        comboBoxItem.Foreground = new SolidColorBrush(Color.FromArgb(221, 0, 0, 0));
                        comboBoxItem.MouseLeftButtonUp += Item_MouseLeftButtonUp;
                        this.AddItem(comboBoxItem);

                        // An item flagged before it is added becomes the selection; with several
                        // flagged, the last one added wins.
                        if (comboBoxItem.IsSelected == true)
                            SelectedItem = comboBoxItem;
                    }
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                this.ItemsPanel.Children.Clear();
                // A new empty entry that is not in Items replaces the selection, so the setter
                // runs even if the old item is gone; IndexOf then gives -1 and the display shows
                // its null content.
                this.SelectedItem = new ucComboBoxItem();
                this.SelectedIndex = -1;
                this.UpdateVisibleItem();
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    ucComboBoxItem comboBoxItem = item as ucComboBoxItem;
                    if (comboBoxItem != null)
                    {
                        comboBoxItem.MouseLeftButtonUp -= Item_MouseLeftButtonUp;
                        this.RemoveItem(comboBoxItem);
                    }
                }
            }
        }
        #endregion
        #region Mouse events
        private void Item_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ucComboBoxItem comboBoxItem = sender as ucComboBoxItem;

            if (comboBoxItem != null)
            {
                foreach (var item in this.Items)
                {
                    item.IsSelected = false;
                }
                comboBoxItem.IsSelected = true;
                // The entry itself is stored, so SelectedIndex becomes its position in Items.
                this.SelectedItem = comboBoxItem;

                IsOpen = false;

            }
        }

        /// <summary>
        /// Keeps SelectedIndex in step, with an item missing from Items giving -1. A StackPanel is
        /// cloned because a WPF element can have only one parent and it is already shown inside the
        /// item; other content, such as a string, is shown as is.
        /// </summary>
        private void UpdateVisibleItem()
        {
            // Show the new SelectedItem in ComboBox display area
            if (_selectedItem != null)
            {
                this.SelectedIndex = Items.IndexOf(_selectedItem);

                // https://stackoverflow.com/questions/11068002/making-copies-of-existing-wpf-objects
                if (_selectedItem.Content is StackPanel)
                    SelectedContent = cloneStackPanel((StackPanel)_selectedItem.Content);
                else
                    SelectedContent = _selectedItem.Content;
            }
            else
            {
                this.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Only the old and new objects have their flags updated.
        /// </summary>
        protected virtual void OnSelectionChanged(ucComboBoxItem oldItem, ucComboBoxItem newItem)
        {
            if (oldItem != null)
                oldItem.IsSelected = false;
            if (newItem != null)
                newItem.IsSelected = true;

            // https://learn.microsoft.com/en-us/dotnet/api/system.windows.controls.selectionchangedeventargs.-ctor?view=net-9.0#system-windows-controls-selectionchangedeventargs-ctor(system-windows-routedevent-system-collections-ilist-system-collections-ilist)

            SelectionChanged?.Invoke(this, new System.Windows.Controls.SelectionChangedEventArgs(
                System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                (oldItem == null) ? new List<object>() : new List<object> { oldItem },
                (newItem == null) ? new List<object>() : new List<object> { newItem })
                );
        }

        /// <summary>
        /// Copies a panel by writing it to XAML text and loading that text back, which gives a new,
        /// unparented element tree; event handlers are not written by XamlWriter, so the copy has
        /// none.
        /// </summary>
        public StackPanel cloneStackPanel(System.Windows.Controls.StackPanel sp)
        {
            string xaml = System.Windows.Markup.XamlWriter.Save(sp);
            System.IO.StringReader stringReader = new System.IO.StringReader(xaml);
            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
            return (StackPanel)System.Windows.Markup.XamlReader.Load(xmlReader);
        }
        #endregion
        #region Internal methods
        public void AddItem(ucComboBoxItem item)
        {
            this.ItemsPanel.Children.Add(item);
        }

        private void RemoveItem(ucComboBoxItem item)
        {
            this.ItemsPanel.Children.Remove(item);
        }

        /// <summary>
        /// Items.Clear raises a Reset, whose handler clears the panel again and resets the
        /// selection to an empty entry with index -1.
        /// </summary>
        public void ClearItems()
        {
            // Also clear ComboBoxItems on screen
            this.ItemsPanel.Children.Clear();
            // And in the collection.
            this.Items.Clear();
        }

        public string GetSelectedRawValue()
        {
            return "";
        }
        #endregion

        /// <summary>
        /// After opening, the list is repositioned at Background priority, after pending layout, so
        /// it follows the control if the window changed since the canvas was made; the 4-pixel
        /// offset puts the list's top 4 pixels below the border's top.
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsOpen)
            {
                IsOpen = false;
            }
            else
            {
                IsOpen = true;

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    if (_overlayCanvas == null) return;
                    var comboBoxPosition = MainBorder.PointToScreen(new Point(0, 4));
                    var relativePosition = _overlayCanvas.PointFromScreen(comboBoxPosition);

                    Canvas.SetLeft(ItemsPopup, relativePosition.X);
                    Canvas.SetTop(ItemsPopup, relativePosition.Y);
                }));
            }
        }
    }
}
