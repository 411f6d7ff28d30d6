using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PrivaZo
{
    /// <summary>
    /// Resizes its DataContext item on its Canvas while dragged. The thumb's alignment names the
    /// corner it sits on: a top or left thumb moves that edge, so the item's position follows.
    /// Tells the other screen with "ItemResize".
    /// </summary>
    public class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ContentControl designerItem = this.DataContext as ContentControl;
            if (designerItem == null || !(VisualTreeHelper.GetParent(designerItem) is Canvas)) return;

            if (VerticalAlignment == VerticalAlignment.Top)
            {
                double deltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight);
                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + deltaVertical);
                designerItem.Height = designerItem.ActualHeight - deltaVertical;
            }
            else
                designerItem.Height = Math.Max(designerItem.ActualHeight + e.VerticalChange, 0);

            if (HorizontalAlignment == HorizontalAlignment.Left)
            {
                double deltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth);
                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + deltaHorizontal);
                designerItem.Width = designerItem.ActualWidth - deltaHorizontal;
            }
            else
                designerItem.Width = Math.Max(designerItem.ActualWidth + e.HorizontalChange, 0);

            MoveThumb.Notify(designerItem, "ItemResize");
        }
    }
}
