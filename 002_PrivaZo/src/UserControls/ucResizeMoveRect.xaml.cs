/*
 * Resizes a control on a Canvas from thumb drags; only the DragDelta handler changes anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
	/// <summary>
	/// Interaction logic for ucResizeMoveRect.xaml
	/// </summary>
	public partial class ucResizeMoveRect : UserControl
	{
		Canvas canvas;

		public ucResizeMoveRect()
		{
			this.InitializeComponent();
            canvas = VisualTreeHelper.GetParent(this) as Canvas;
			        }
        private void onDragStarted(object sender, DragStartedEventArgs e)
        {
 
        }

		/// <summary>
		/// Only the vertical change is used. Dragging up by 10 gives VerticalChange -10 and xdelta
		/// 10, so Left drops by 10 and Height grows by 10, while Top is written back unchanged.
		/// </summary>
		private void onDragDelta(object sender, DragDeltaEventArgs e)
		{
            double top = Canvas.GetTop(this);
            double left = Canvas.GetLeft(this);
            double xdelta = -e.VerticalChange;
            Canvas.SetTop(this, top);
            Canvas.SetLeft(this, left - xdelta);
            this.Height += xdelta;

            
        }
        

		private void onDragCompleted(object sender, DragCompletedEventArgs e)
		{
		}
	}
}
