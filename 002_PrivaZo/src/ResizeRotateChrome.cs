/*
 * Look-less control like ResizeChrome: overriding DefaultStyleKey makes WPF apply the style keyed
 * by the ResizeRotateChrome type, and that style supplies all of its visuals.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo
{
        public class ResizeRotateChrome : Control
        {
            static ResizeRotateChrome()
            {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome),
                    new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
            }

            public ResizeRotateChrome()
            {
            }
        }
}
