using PrivaZo.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PrivaZo
{
    /// <summary>
    /// Moves its DataContext item on its Canvas while dragged. Like RotateThumb, it acts only when
    /// the item's direct visual parent is a Canvas, and tells the other screen with "ItemMove".
    /// </summary>
    public class MoveThumb : Thumb
    {
        public MoveThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ContentControl designerItem = this.DataContext as ContentControl;
            if (designerItem == null || !(VisualTreeHelper.GetParent(designerItem) is Canvas)) return;

            // The drag is measured in the item's own, possibly rotated, axes; the item's rotation
            // turns it into canvas directions.
            Point delta = designerItem.RenderTransform.Transform(new Point(e.HorizontalChange, e.VerticalChange));
            Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + delta.X);
            Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + delta.Y);
            Notify(designerItem, "ItemMove");
        }

        /// <summary>
        /// Publishes a change of the item through the DC_Canvas of the screen it is on, as
        /// RotateThumb does: owner, name and item are set before the notification fires.
        /// </summary>
        internal static void Notify(ContentControl designerItem, string change)
        {
            string signalOwner = (Window.GetWindow(designerItem) is wShowPresentation2) ? "second" : "main";
            DC_Canvas dataContext = (signalOwner == "second") ? Window.GetWindow(designerItem).DataContext as DC_Canvas : Globals.windowMainScreen.showPresentation.DataContext as DC_Canvas;
            dataContext.signalOwner = signalOwner;
            dataContext.lastControlName = designerItem.Name;
            dataContext.lastObjectSelected = designerItem;
            dataContext.NotifyPropertyChanged(change);
        }
    }
}
