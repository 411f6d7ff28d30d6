using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivaZo.ucWindows
{
    /// <summary>
    /// The lesson panel of the builder. Its children stand in equal cells, row by row, in the order of
    /// the attached Order: 0, 1, 2 … without gaps. A new child goes last; setting a child's Order moves
    /// it there and the others close up. While something is dragged over the panel, a placeholder
    /// (secondDraggingObject) stands in cell dragOverIndex, which is -1 when nothing is over it. A child
    /// dragged with the mouse moves to the cell it is dropped on; onStartReordering and
    /// onStopReordering are raised around that drag. A card dropped from elsewhere is added by the
    /// page, which then sets its Order to dragOverIndex.
    /// </summary>
    public class ArrangePanel : Panel
    {
        private const double CellWidth = 200, CellRatio = 0.75, Gap = 4;

        public static readonly DependencyProperty OrderProperty = DependencyProperty.RegisterAttached(
            "Order", typeof(int), typeof(ArrangePanel), new PropertyMetadata(-1, OnOrderChanged));
        /// <summary>
        /// Where the panel last placed the child; NaN until then.
        /// </summary>
        private static readonly DependencyPropertyKey PositionKey = DependencyProperty.RegisterAttachedReadOnly(
            "Position", typeof(Rect), typeof(ArrangePanel), new PropertyMetadata(new Rect(double.NaN, double.NaN, double.NaN, double.NaN)));

        public static int GetOrder(DependencyObject element) { return (int)element.GetValue(OrderProperty); }
        public static void SetOrder(DependencyObject element, int value) { element.SetValue(OrderProperty, value); }
        public static Rect GetPosition(DependencyObject element) { return (Rect)element.GetValue(PositionKey.DependencyProperty); }

        public int dragOverIndex { get; set; } = -1;
        /// <summary>
        /// The image a card dragged in from elsewhere shows as its placeholder.
        /// </summary>
        public ImageSource dragPCImage { get; set; }
        /// <summary>
        /// The placeholder: an Image of dragPCImage, or a Border while one of the panel's own children
        /// is dragged.
        /// </summary>
        public UIElement secondDraggingObject { get; set; }
        /// <summary>
        /// Children glide to their new cells only while this is true.
        /// </summary>
        public bool allowAnimation { get; set; } = true;

        public event Action onStartReordering;
        public event Action onStopReordering;

        private bool renumbering;
        private int columns = 1;
        private Size cell = new Size(CellWidth, CellWidth * CellRatio);
        private UIElement pressed, dragged;
        private Point pressPoint;

        public ArrangePanel()
        {
            // Empty parts of the panel take drops too.
            Background = Brushes.Transparent;
        }

        private static void OnOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement child && VisualTreeHelper.GetParent(child) is ArrangePanel panel && !panel.renumbering)
                panel.Renumber(child, (int)e.NewValue);
        }

        /// <summary>
        /// The children in their order, without the placeholder.
        /// </summary>
        private IEnumerable<UIElement> Cards()
        {
            return InternalChildren.Cast<UIElement>().Where(c => c != secondDraggingObject).OrderBy(GetOrder);
        }

        /// <summary>
        /// Puts moved (if any) at position among the other children and numbers them all anew.
        /// </summary>
        private void Renumber(UIElement moved, int position)
        {
            List<UIElement> order = Cards().Where(c => c != moved).ToList();
            if (moved != null) order.Insert(Math.Max(0, Math.Min(position, order.Count)), moved);
            renumbering = true;
            for (int i = 0; i < order.Count; i++) SetOrder(order[i], i);
            renumbering = false;
            InvalidateMeasure();
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualRemoved != null && visualRemoved == secondDraggingObject) secondDraggingObject = null;
            Renumber(visualAdded == secondDraggingObject ? null : visualAdded as UIElement, int.MaxValue);
        }

        /// <summary>
        /// What the cells hold, in order: the children but the one being dragged, and the placeholder
        /// at dragOverIndex.
        /// </summary>
        private List<UIElement> Cells()
        {
            List<UIElement> cells = Cards().Where(c => c != dragged).ToList();
            if (secondDraggingObject != null) cells.Insert(Math.Max(0, Math.Min(dragOverIndex, cells.Count)), secondDraggingObject);
            return cells;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = double.IsInfinity(availableSize.Width) ? CellWidth : availableSize.Width;
            columns = Math.Max(1, (int)(width / CellWidth));
            cell = new Size(width / columns, width / columns * CellRatio);
            foreach (UIElement child in InternalChildren) child.Measure(new Size(cell.Width - 2 * Gap, cell.Height - 2 * Gap));
            return new Size(width, (Cells().Count + columns - 1) / columns * cell.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            List<UIElement> cells = Cells();
            for (int i = 0; i < cells.Count; i++)
            {
                Rect place = new Rect(i % columns * cell.Width + Gap, i / columns * cell.Height + Gap, cell.Width - 2 * Gap, cell.Height - 2 * Gap);
                Rect before = GetPosition(cells[i]);
                cells[i].Arrange(place);
                cells[i].SetValue(PositionKey, place);
                if (allowAnimation && !double.IsNaN(before.X) && before.Location != place.Location) Glide(cells[i], before.Location - place.Location);
            }
            return finalSize;
        }

        /// <summary>
        /// Lets the child slide from its old place, offset from the new one, into the new one.
        /// </summary>
        private static void Glide(UIElement child, Vector offset)
        {
            TranslateTransform shift = child.RenderTransform as TranslateTransform ?? new TranslateTransform();
            child.RenderTransform = shift;
            Duration time = TimeSpan.FromMilliseconds(250);
            shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(shift.X + offset.X, 0, time));
            shift.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(shift.Y + offset.Y, 0, time));
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source is Visual && VisualTreeHelper.GetParent(source) != this) source = VisualTreeHelper.GetParent(source);
            pressed = source is Visual && source != secondDraggingObject ? (UIElement)source : null;
            pressPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Once the pressed child has been moved far enough, it is dragged: hidden, with a placeholder
        /// in its cell, until it is dropped.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            Vector moved = e.GetPosition(this) - pressPoint;
            if (e.LeftButton != MouseButtonState.Pressed) pressed = null;
            if (pressed == null || Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            dragged = pressed;
            pressed = null;
            onStartReordering?.Invoke();
            dragged.Visibility = Visibility.Hidden;
            ShowPlaceholder(GetOrder(dragged));
            DragDrop.DoDragDrop(dragged, dragged, DragDropEffects.Move);
            RemovePlaceholder();
            dragged.Visibility = Visibility.Visible;
            dragged = null;
            InvalidateMeasure();
            onStopReordering?.Invoke();
        }

        private void ShowPlaceholder(int index)
        {
            if (secondDraggingObject == null)
            {
                secondDraggingObject = dragged != null || dragPCImage == null
                    ? new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(2), Background = Brushes.Gainsboro }
                    : (UIElement)new Image { Source = dragPCImage, Opacity = 0.5 };
                Children.Add(secondDraggingObject);
            }
            dragOverIndex = index;
            InvalidateMeasure();
        }

        private void RemovePlaceholder()
        {
            UIElement placeholder = secondDraggingObject;
            secondDraggingObject = null;
            dragOverIndex = -1;
            if (placeholder != null) Children.Remove(placeholder);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            Point point = e.GetPosition(this);
            int cellIndex = (int)(point.Y / cell.Height) * columns + Math.Min(columns - 1, (int)(point.X / cell.Width));
            int index = Math.Max(0, Math.Min(cellIndex, Cards().Count(c => c != dragged)));
            if (secondDraggingObject == null || index != dragOverIndex) ShowPlaceholder(index);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            // Going from one child to another keeps the pointer over the panel with the button down;
            // parts of the panel scrolled out of sight or covered by something else don't count.
            Window window = Window.GetWindow(this);
            Visual over = window?.InputHitTest(e.GetPosition(window)) as Visual;
            if (e.KeyStates == DragDropKeyStates.None || over == null || !over.IsDescendantOf(this)) RemovePlaceholder();
        }

        /// <summary>
        /// Handles the drop of a child dragged within the panel; a card from elsewhere is left to the
        /// page.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (dragged == null || dragOverIndex < 0) return;
            int index = dragOverIndex;
            RemovePlaceholder();
            SetOrder(dragged, index);
            e.Handled = true;
        }
    }
}
