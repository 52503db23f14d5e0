/*
 * Drags a lifeline sideways together with its ending and actions, and puts everything back if the
 * drop lands outside the panel. DragStarted saves the starting left edge of the LifeLine taken
 * from DataContext. DragDelta then shifts the lifeline, its ending and its actions by the same
 * horizontal change on each step. DragCompleted checks the bounds, then recomputes the slots and
 * comment-line ends of the lifeline, its ending, its actions and their messages. The 47.5 offset
 * matches where an Action is first placed.
 */
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using SequenceDiagram.Elements;

namespace SequenceDiagram.Controls
{
    //ручка для перетаскивания линии жизни
    public class HorizontalMoveThumb:Thumb
    {
        /// <summary>
        /// Left edge at drag start; DragCompleted restores the lifeline and its attachments to it
        /// when the drop is out of bounds.
        /// </summary>
        double OldLeftPosition;
        public HorizontalMoveThumb()
        {
            DragStarted += new DragStartedEventHandler(HorizontalMoveThumb_DragStarted);
            DragCompleted += new DragCompletedEventHandler(HorizontalMoveThumb_DragCompleted);
            DragDelta += new DragDeltaEventHandler(HorizontalMoveThumb_DragDelta);
        }

        //события при изменении координат ручки
        private void HorizontalMoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            LifeLine item = this.DataContext as LifeLine;
            
            if (item != null)
            {
                // Left is read once so the same base plus change feeds every SetLeft; e.g. left
                // 100 and a change of 30 puts the lifeline at 130, the ending at 172.5 and each
                // action at 177.5.
                double HorizontalPos = Canvas.GetLeft(item);
               
                Canvas.SetLeft(item, HorizontalPos + e.HorizontalChange);
                if (item.EndPoint != null)
                    Canvas.SetLeft(item.EndPoint, HorizontalPos + e.HorizontalChange
                        + 42.5);//вычисления для перемещения ручек объектов

                for (int i = 0; i < item.ConnectedActions.Count;i++ )
                    Canvas.SetLeft(item.ConnectedActions[i], HorizontalPos + e.HorizontalChange
                        + 47.5);//объект перемещается вместе с привязанными к нему объектами              

            }
        }
        private void HorizontalMoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            LifeLine item = this.DataContext as LifeLine;

            #region Check position
            // Accepted range is 0 to panel width minus 110; with an 800-wide panel a left of 700
            // is rejected and everything returns to OldLeftPosition.
            if (Canvas.GetLeft(item)<0 ||
            Canvas.GetLeft(item) > item.ParentPanel.ActualWidth-110)//проверка положения объекта перед перемещением, чтобы линия не выходила за графическое поле
            {
                Canvas.SetLeft(item, OldLeftPosition);
                if (item.EndPoint != null)
                    Canvas.SetLeft(item.EndPoint, OldLeftPosition + 42.5);

                for (int i = 0; i < item.ConnectedActions.Count; i++)
                    Canvas.SetLeft(item.ConnectedActions[i], 
                        OldLeftPosition + 47.5);
            }
#endregion           
            // Slot comes from the final, possibly restored position: left 130 and top 0 give (185,
            // 25), and the comment line's first end is moved there.
            item.Slot = new Point(Canvas.GetLeft(item) + 55,
                Canvas.GetTop(item) + 25);

            if (item.ConnectedLine != null)
            {
                item.ConnectedLine.X1 = item.Slot.X;
                item.ConnectedLine.Y1 = item.Slot.Y;
            }
            if (item.EndPoint != null)
            {
                // The ending's slot sits 12.5 right of its left edge.
                item.EndPoint.Slot.X = Canvas.GetLeft(item.EndPoint) + 12.5;
                if (item.EndPoint.ConnectedLine != null)
                    item.EndPoint.ConnectedLine.X1 = item.EndPoint.Slot.X;
            }

            // Forces a layout pass before the message loop, so sizes read while redrawing match
            // the new positions.
            item.ParentPanel.UpdateLayout();
            //линии сообщений перемещаются вместе с объектом
            for (int i = 0; i < item.ConnectedActions.Count; i++)
            {
                // Each action's slot is its horizontal centre; only X changes because a horizontal
                // drag leaves the tops as they were.
                item.ConnectedActions[i].Slot.X = Canvas.GetLeft(item.ConnectedActions[i]) + item.ConnectedActions[i].MaxWidth / 2;
                if (item.ConnectedActions[i].ConnectedLine != null)
                     item.ConnectedActions[i].ConnectedLine.X1 = Canvas.GetLeft(item) + item.MaxWidth / 2;
                for (int j = 0; j < item.ConnectedActions[i].ConnectedMessages.Count; j++)
                {
                    // Each message is redrawn and its slot moved to its centre, then any comment
                    // line attached to that message follows.
                    item.ConnectedActions[i].ConnectedMessages[j].DrawLine();
                    item.ConnectedActions[i].ConnectedMessages[j].Slot.X
                        = Canvas.GetLeft(item.ConnectedActions[i].ConnectedMessages[j]) + item.ConnectedActions[i].ConnectedMessages[j].Width / 2;
                    if (item.ConnectedActions[i].ConnectedMessages[j].ConnectedLine != null)
                    {
                        item.ConnectedActions[i].ConnectedMessages[j].ConnectedLine.X1
                            = item.ConnectedActions[i].ConnectedMessages[j].Slot.X;
                    }
                    
                }
            }

        }

        private void HorizontalMoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            LifeLine item = this.DataContext as LifeLine;
            OldLeftPosition = Canvas.GetLeft(item);
        }
    }
}
