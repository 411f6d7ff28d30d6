/*
 * Creates error tooltips that stay open below a TextBox or PasswordBox, using the ErrorToolTip
 * application style, and keeps them next to the control when the window moves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrivaZo.Classes
{
    static class TooltipHelper
    {
        public static void SetupPopup(ToolTip popup, Window window)
        {
            // Nudging the offset and setting it back makes the open popup recompute its placement.
            // Each call adds another handler, and that handler holds popup for as long as the
            // window lives.
            window.LocationChanged += (sender, args) =>
            {
                var offset = popup.HorizontalOffset;
                popup.HorizontalOffset = offset + .001;
                popup.HorizontalOffset = offset;
            };
        }
        public static ToolTip createToolTip(TextBox control, string tooltipText, Window window)
        {
            ToolTip popup = new ToolTip();

            // A missing ErrorToolTip resource yields null and the default style; a resource that
            // isn't a Style makes the cast throw.
            popup.Style = (Style) Application.Current.Resources["ErrorToolTip"]; 
            popup.Content = tooltipText; 
            popup.PlacementTarget = control; 
            popup.Placement = PlacementMode.Bottom; 
            popup.StaysOpen = true; 
            control.ToolTip = popup;

            SetupPopup(popup, window);

            return popup;
        }
        public static ToolTip createToolTip(PasswordBox control, string tooltipText, Window window)
        {
            ToolTip popup = new ToolTip();

            popup.Style = (Style) Application.Current.Resources["ErrorToolTip"]; 
            popup.Content = tooltipText; 
            popup.PlacementTarget = control; 
            popup.Placement = PlacementMode.Bottom; 
            popup.StaysOpen = true; 
            control.ToolTip = popup;

            SetupPopup(popup, window);

            return popup;
        }
    }
}
