/*
 * Look-less control whose static constructor makes WPF take its template from a style keyed by the
 * ResizeChrome type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo
{
    public class ResizeChrome : Control
    {
        static ResizeChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeChrome),
                new FrameworkPropertyMetadata(typeof(ResizeChrome)));
        }

        public ResizeChrome()
        {
        }
    }
}
