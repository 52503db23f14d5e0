/*
 * Drags an action up and down its lifeline, or a message between two limits, and restores an
 * action whose drop is not acceptable. DragStarted keeps the top and height. DragDelta moves the
 * element vertically on each step, but moves a message only while its new top stays inside its
 * limits. On drop, an action has each attached message re-checked, then its bounds; its messages,
 * slot, comment line and the lifeline's lowest action point are refreshed. A dropped message only
 * has its slot and comment line refreshed.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using SequenceDiagram.Elements;
using Action = SequenceDiagram.Elements.Action;

namespace SequenceDiagram.Controls
{
    public class VerticalMoveThumb:Thumb
    {
        /// <summary>
        /// Top and height at drag start, used to undo a rejected action drop.
        /// </summary>
        double OldTopPosition;
        double OldHeight;
        public VerticalMoveThumb()
        {
            DragStarted += new DragStartedEventHandler(VerticalMoveThumb_DragStarted);
            DragCompleted += new DragCompletedEventHandler(VerticalMoveThumb_DragCompleted);
            DragDelta += new DragDeltaEventHandler(VerticalMoveThumb_DragDelta);
        }

        //события изменения координат ручки перетаскивания сообщения и фокуса в линии жизни
        private void VerticalMoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.DataContext.GetType() == typeof(Action))
            {
                Action item = this.DataContext as Action;

                if (item!=null)
                {
                    double HorizontalPos = Canvas.GetLeft(item);
                    double VerticalPos = Canvas.GetTop(item);

                    // Left is written back unchanged, so only the top moves.
                    Canvas.SetLeft(item, HorizontalPos);
                    Canvas.SetTop(item, VerticalPos + e.VerticalChange);
                }
            }
            else
            {
                Message item = this.DataContext as Message;

                if (item != null)
                {
                    #region Check position
                    double VerticalPos = Canvas.GetTop(item);
                    // A step that would leave the band is dropped whole, not clamped: with FromTop
                    // 100, NonTop 300 and top 150, a step of -60 gives 90 + 5 = 95, not above 100,
                    // so the message stays at 150.
                    if (Canvas.GetTop(item) + e.VerticalChange + 5 > item.FromTop &&
                        Canvas.GetTop(item) + e.VerticalChange < item.NonTop)
                    {
                        Canvas.SetTop(item, VerticalPos + e.VerticalChange);
                    }
                    #endregion
                }
            }
        }
        private void VerticalMoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.DataContext.GetType() == typeof(Action))
            {
                Action item = this.DataContext as Action;
                #region CheckPosition

                for (int i = 0; i < item.ConnectedMessages.Count; i++)
                {
                    
                    // The first message for which GetTopPosition reports false undoes the drop and
                    // returns early; the slot is skipped because it still matches the restored
                    // position.
                    if (!item.ConnectedMessages[i].GetTopPosition())//проверка позиции сообщения
                    {
                        item.Height = OldHeight;
                        Canvas.SetTop(item, OldTopPosition);
                        return;
                    }
                    // The action is assigned back to whichever end of the message it is, Source or
                    // Receiver, before the message recomputes its top and redraws.
                    if (item == item.ConnectedMessages[i].Source)
                    {
                        item.ConnectedMessages[i].Source = item;
                    }
                    else
                        item.ConnectedMessages[i].Receiver = item;
                    item.ConnectedMessages[i].GetTopPosition();
                    item.ConnectedMessages[i].DrawLine();
                }
                // The slot is the action's centre: left plus half of MaxWidth, top plus half of
                // Height.
                item.Slot = new Point(Canvas.GetLeft(item) + item.MaxWidth / 2,
                 Canvas.GetTop(item) + (item.Height / 2));

                if (item.ConnectedLine != null)
                {
                    item.ConnectedLine.X1 = item.Slot.X;
                    item.ConnectedLine.Y1 = item.Slot.Y;
                }

                // A top above 80 or a bottom past the lifeline's bottom restores height and top,
                // then recomputes the slot and comment line for that position.
                if (Canvas.GetTop(item) < 80 || Canvas.GetTop(item) + item.ActualHeight >
                    Canvas.GetTop(item.ParentLifeLine) + item.ParentLifeLine.ActualHeight)
                {
                    item.Height = OldHeight;
                    Canvas.SetTop(item, OldTopPosition);

                    item.Slot = new Point(Canvas.GetLeft(item) + item.MaxWidth / 2,
                    Canvas.GetTop(item) + (item.Height / 2));

                    if (item.ConnectedLine != null)
                    {
                        item.ConnectedLine.X1 = item.Slot.X;
                        item.ConnectedLine.Y1 = item.Slot.Y;
                    }
                }
                
                // After every drop LastActionPoint is set 5 below the lowest action's bottom, so a
                // new action does not land on an action below this one.
                item.ParentLifeLine.SetLastActionPoint();
                #endregion
            }

            if (this.DataContext.GetType() == typeof(Message))
            {
                Message item = this.DataContext as Message;
                #region Check position



                // A message's slot is its centre; its comment line attaches 10 below it.
                item.Slot = new Point(Canvas.GetLeft(item) + item.Width / 2,Canvas.GetTop(item) + item.Height / 2);


                if (item.ConnectedLine != null)
                {
                    item.ConnectedLine.X1 = item.Slot.X;
                    item.ConnectedLine.Y1 = item.Slot.Y + 10;
                }
                #endregion
            }
        }

        private void VerticalMoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            //запоминаем позицию для возможного возвращения при ошибках
            if (this.DataContext.GetType() == typeof(Action))
            {
                Action item = this.DataContext as Action;
                // ActualHeight is the rendered height at drag start.
                OldTopPosition = Canvas.GetTop(item);
                OldHeight = item.ActualHeight;
            }
            if (this.DataContext.GetType() == typeof(Message))
            {
                Message item = this.DataContext as Message;
                OldTopPosition = Canvas.GetTop(item);
                OldHeight = item.ActualHeight;
            }
        }
    }
}
