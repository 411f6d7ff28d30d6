/*
 * Adorner that places one ResizeChrome over a ContentControl. The chrome is the adorner's only
 * visual child, gets the adorned item as its DataContext, and is arranged to fill the adorner's
 * whole size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrivaZo
{
    public class ResizeAdorner : Adorner
    {
        private VisualCollection visuals;// контейнер для хранения элементов декоратора
        private ResizeChrome chrome;// элемент декоратора

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        public ResizeAdorner(ContentControl designerItem) : base(designerItem) // конструктор
        {
            chrome = new ResizeChrome();
            // Creating the VisualCollection with this as parent makes the chrome a visual child of
            // the adorner, and VisualChildrenCount and GetVisualChild expose it to WPF layout and
            // rendering.
            visuals = new VisualCollection(this);
            visuals.Add(chrome);
            chrome.DataContext = designerItem;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }
    }
}
