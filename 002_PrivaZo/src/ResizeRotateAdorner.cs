using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrivaZo
{
        /// <summary>
        /// Same structure as ResizeAdorner, but it hosts a ResizeRotateChrome and snaps to device
        /// pixels.
        /// </summary>
        public class ResizeRotateAdorner : Adorner
        {
            VisualCollection visuals; // стандартная коллекция, служит для безопастного хранения ссылок

            protected override int VisualChildrenCount // эта функция есть у любых элементов Framework, наследованных от UIElement
            {
                get { return visuals.Count; } // она возвращает число дочерних элементов в данном коллекции
            }

            ResizeRotateChrome chrome;

            // Определим конструктор. Необходим только для управляющего элемента, которым декорируется "мишень", к которой он применяется
            public ResizeRotateAdorner(ContentControl designerItem)
                : base(designerItem) // передаем декорируемый управляющий элемент нашему декоратору, будем использовать его свойства
            {
                this.SnapsToDevicePixels = true; // свойство, определяющее, будет ли выполняться пиксельное растровое изображение во время проецирования
                chrome = new ResizeRotateChrome(); // создание объекта декоратора
                // Thumbs inside the chrome, such as RotateThumb, read this DataContext back as the
                // ContentControl they move or rotate.
                chrome.DataContext = designerItem; // передача параметров отображения декоратора (тут ширина и высота существуют в рамках декорируемого управляющего элемента)
                visuals = new VisualCollection(this); // создание коллекции для хранения декоратора 
                visuals.Add(chrome); // добавление декоратора в коллекцию 
            }

            /// <summary>
            /// The chrome always receives the adorner's full size.
            /// </summary>
            protected override Size ArrangeOverride(Size arrangeBounds)
            {
                chrome.Arrange(new Rect(arrangeBounds)); // размещение декоратора со значениями параметров декорируемого управляющего элемента
                return arrangeBounds;
            }

            protected override Visual GetVisualChild(int index) // функция должна возвращать значение указанного объекта, имеющего интерфейс Visual, по id объекта
            {
                return visuals[index];
            }
        }
}
