/*
 * Rotates the item this thumb is bound to as the mouse drags. DragStarted records the item's
 * rotation centre in canvas coordinates, the vector from that centre to the mouse, and the
 * starting angle. Each DragDelta measures the angle between that vector and the current one and
 * adds it to the starting angle. After each change, the rotation is published through the
 * DC_Canvas data context of the item's window.
 */
using PrivaZo.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;	

namespace PrivaZo
{
    public class RotateThumb : Thumb
    {
        private double initialAngle; // хранит текущий угол поворота
        private RotateTransform rotateTransform; // используется для вращения точки (угла наклона) 
        private Vector startVector; // хранит начальный вектор при вращении объекта
        private Point centerPoint; // центральная точка управляющего элемента

        private ContentControl designerItem;//  текущий выделенный управляющий элемент
        private Canvas canvas;// дизайнер, на котором располагается управляющий элемент

        public RotateThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.RotateThumb_DragDelta);
            DragStarted += new DragStartedEventHandler(this.RotateThumb_DragStarted);
        }

        private void RotateThumb_DragStarted(
            object sender, DragStartedEventArgs e)
        {
			designerItem = this.DataContext as ContentControl;

            if (designerItem != null)
            {
                canvas = VisualTreeHelper.GetParent(designerItem) as Canvas;

				if (canvas != null)
                {
					// The centre is RenderTransformOrigin scaled by Width and Height, so a 200x100
					// item with origin (0.5,0.5) gives (100,50) inside the item, which is then
					// translated into canvas coordinates.
					centerPoint = designerItem.TranslatePoint(
                        new Point(
                            designerItem.Width * designerItem.RenderTransformOrigin.X,
                            designerItem.Height * designerItem.RenderTransformOrigin.Y),
                        canvas);

					Point startPoint = Mouse.GetPosition(canvas);
					startVector = Point.Subtract(startPoint, centerPoint);

					// A RenderTransform that is not a RotateTransform is replaced by a zero
					// rotation, so the cast in DragDelta finds one.
					rotateTransform = designerItem.RenderTransform as RotateTransform;
					if (rotateTransform == null)
                    {
						designerItem.RenderTransform = new RotateTransform(0);
						initialAngle = 0;
					}
                    else
						initialAngle = rotateTransform.Angle;
				}
			}
		}

		private void RotateThumb_DragDelta(
            object sender, DragDeltaEventArgs e)
        {
			if (designerItem != null && canvas != null)
            {
				Point currentPoint = Mouse.GetPosition(canvas);
				Vector currentVector = Point.Subtract(currentPoint, centerPoint);

				// AngleBetween returns signed degrees. With initialAngle 30, start vector (10,0)
				// and current vector (0,10), it returns 90 and the item ends at 120. Angles are
				// measured from the drag's start, not summed per event.
				double angle = Vector.AngleBetween(startVector, currentVector);

				RotateTransform rotateTransform = designerItem.RenderTransform as RotateTransform;
				rotateTransform.Angle = initialAngle + Math.Round(angle, 0);
                designerItem.InvalidateMeasure();
                string signalOwner = (Window.GetWindow(designerItem) is wShowPresentation2) ? "second" : "main";

                // These fields are set before NotifyPropertyChanged so that listeners of
                // ItemRotate read the item that was just rotated and the window it belongs to.
                DC_Canvas dataContext = (signalOwner == "second") ? Window.GetWindow(designerItem).DataContext as DC_Canvas : Globals.windowMainScreen.showPresentation.DataContext as DC_Canvas;
                dataContext.signalOwner = signalOwner;
                dataContext.lastControlName = designerItem.Name;
                dataContext.lastObjectSelected = designerItem;

                dataContext.NotifyPropertyChanged("ItemRotate");
            }
        }

    }
}
