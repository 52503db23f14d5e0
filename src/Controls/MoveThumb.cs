/*
 * Lets the user drag a Comment on the panel canvas, where the thumb's DataContext is the Comment
 * it moves. DragStarted stores the starting left and top. DragDelta shifts the Comment by each
 * delta and keeps its Slot and the X2/Y2 end of its dashed line in step. DragCompleted puts the
 * Comment back at the stored position if the drop lands outside the allowed area.
 */
using System.Windows.Controls.Primitives;
using SequenceDiagram.Elements;
using System.Windows.Controls;
using System.Windows;

namespace SequenceDiagram.Controls
{
    public class MoveThumb : Thumb
    {

        /// <summary>
        /// Start position of the current drag, written by DragStarted and read only when
        /// DragCompleted snaps the Comment back.
        /// </summary>
        private double OldLeftPosition, OldTopPosition;
        
        public MoveThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
            DragStarted += new DragStartedEventHandler(MoveThumb_DragStarted);
            DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);          
        }

        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var element = this.DataContext as SequenceDiagram.Elements.Comment;
            // The allowed area runs from 0 to panel width minus 120 across and from 0 to height
            // minus 240 down; with an 800 by 600 panel, a drop at left 700 or top 400 returns to
            // the start.
            if (Canvas.GetLeft(element) < 0 || Canvas.GetLeft(element) > element.ParentPanel.ActualWidth - 120 ||
                Canvas.GetTop(element) < 0 || Canvas.GetTop(element) > element.ParentPanel.ActualHeight - 240)
            {
                Canvas.SetLeft(element, OldLeftPosition);
                Canvas.SetTop(element, OldTopPosition);
                element.Slot = new Point(Canvas.GetLeft(element) + 55, Canvas.GetTop(element) + 25);
                if (element.ConnectedLine != null)
                {
                    element.ConnectedLine.X2 = element.Slot.X;
                    element.ConnectedLine.Y2 = element.Slot.Y;
                }
            }
        }

        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            var element = this.DataContext as SequenceDiagram.Elements.Comment;
            OldTopPosition = Canvas.GetTop(element);
            OldLeftPosition = Canvas.GetLeft(element);
        }
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var element = this.DataContext as SequenceDiagram.Elements.Comment;
            if (element != null)
            {
                var oldLeft = Canvas.GetLeft(element);
                var oldTop = Canvas.GetTop(element);
                Canvas.SetLeft(element, oldLeft + e.HorizontalChange);
                Canvas.SetTop(element, oldTop + e.VerticalChange);
                element.Slot = new Point(Canvas.GetLeft(element) + 55, Canvas.GetTop(element) + 25);
                if (element.ConnectedLine != null)
                {
                    element.ConnectedLine.X2 = element.Slot.X;
                    element.ConnectedLine.Y2 = element.Slot.Y;
                }
            }
        }
    }
}
