/*
 * Resizes a lifeline or an action from handles identified by their alignment, and undoes an action
 * resize that leaves the allowed band. DragStarted keeps the starting height and top. DragDelta
 * grows or shrinks the element by the drag, never below MinHeight or MinWidth. DragCompleted, for
 * actions only, checks the result against the parent lifeline and the top limit of 80. It then
 * refreshes the lifeline's lowest action point, the attached messages, the slot and the comment
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using SequenceDiagram.Elements;
using Action = SequenceDiagram.Elements.Action;

namespace SequenceDiagram.Controls
{
    //ручка для изменения размера линии жизни и фокуса
    public class ResizeThumb: Thumb
    {
        /// <summary>
        /// Height and top at drag start, restored by DragCompleted when an action ends below its
        /// lifeline or above 80.
        /// </summary>
        double OldHeight;
        double OldTop;
        public ResizeThumb()
        {
            DragStarted += new DragStartedEventHandler(ResizeThumb_DragStarted);
          
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(ResizeThumb_DragCompleted);
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Exact type test: a resized lifeline gets no completion processing.
            if (this.DataContext.GetType() == typeof(Action))
            {
                Action designerItem = this.DataContext as Action;
                //проверка изменения высоты объекта
                if (Canvas.GetTop(designerItem) + designerItem.ActualHeight > Canvas.GetTop(designerItem.ParentLifeLine) + designerItem.ParentLifeLine.ActualHeight)
                {
                    // A bottom below the lifeline's bottom undoes both height and top, since a
                    // top-handle drag moves the top as well.
                    designerItem.Height = OldHeight;
                    Canvas.SetTop(designerItem, OldTop);

                }
                else if (Canvas.GetTop(designerItem) < 80)
                {
                    // A top above 80 is undone the same way.
                    designerItem.Height = OldHeight;
                    Canvas.SetTop(designerItem, OldTop);
                }


                // LastActionPoint goes 5 below the lowest action. Height is read rather than
                // ActualHeight because Height was just assigned, while ActualHeight changes only
                // after layout.
                designerItem.ParentLifeLine.SetLastActionPoint();

                // GetTopPosition is called on each attached message once the action's height and
                // top are final.
                for (int i = 0; i < designerItem.ConnectedMessages.Count; i++)
                {
                    designerItem.ConnectedMessages[i].GetTopPosition();
                }

                // The slot is the action's centre: horizontally half of MaxWidth, vertically half
                // of Height.
                designerItem.Slot = new Point(Canvas.GetLeft(designerItem) + designerItem.MaxWidth / 2,
                 Canvas.GetTop(designerItem) + (designerItem.Height / 2));
                
                #region Line update
                if (designerItem.ConnectedLine != null)
                {
                    // The comment line is taken off the panel, its first end moved to the new
                    // slot, and then added back.
                    designerItem.ParentPanel.Children.Remove(designerItem.ConnectedLine);
                    designerItem.ConnectedLine.X1 = designerItem.Slot.X;
                    designerItem.ConnectedLine.Y1 = designerItem.Slot.Y;
                    designerItem.ParentPanel.Children.Add(designerItem.ConnectedLine);
                    designerItem.UpdateLayout();
                }
                #endregion
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Exact-type dispatch: anything other than a LifeLine goes to the Action branch, where
            // a failed cast leaves designerItem null and nothing changes.
            if (this.DataContext.GetType() == typeof(LifeLine))
            {
                LifeLine designerItem = this.DataContext as LifeLine;
                // Called on every drag step, before the size changes.
                designerItem.SetBoardPoint();
                var newHeight = 0.0;
                var minHeight = designerItem.MinHeight;


                    if (designerItem != null)
                    {
                        switch (this.VerticalAlignment)
                        {
                            case System.Windows.VerticalAlignment.Bottom:
                                // Dragging down makes -VerticalChange negative, so Height grows;
                                // dragging up shrinks it, but at most to MinHeight. E.g. with
                                // ActualHeight 300 and MinHeight 100, a step of +20 gives 320,
                                // while a step of -250 is capped at 200 and leaves 100.
                                newHeight = Math.Min(-e.VerticalChange,
                                    designerItem.ActualHeight - minHeight);
                                designerItem.Height -= newHeight;
                                break;
                            // Top and centre handles do not resize a lifeline.
                            case System.Windows.VerticalAlignment.Top:
                                break;
                            case System.Windows.VerticalAlignment.Center:
                                break;

                        }

                        switch (this.HorizontalAlignment)
                        {
                            case System.Windows.HorizontalAlignment.Left:
                                // Left handle: moving right narrows by the change, capped so Width
                                // stays at least MinWidth; moving left widens.
                                var newWidth =
                                    Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);

                                designerItem.Width -= newWidth;
                                break;
                            case System.Windows.HorizontalAlignment.Right:
                                // The right handle does the same with the sign flipped.
                                newWidth = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                                designerItem.Width -= newWidth;
                                break;
                        }
                    }
            }
            else
            {
                var newHeight = 0.0;
                var newWidth = 0.0;
                Action designerItem = this.DataContext as Action;
                    if (designerItem != null)
                    {
                        switch (this.VerticalAlignment)
                        {
                            case System.Windows.VerticalAlignment.Bottom:
                                newHeight = Math.Min(-e.VerticalChange,
                                    designerItem.ActualHeight - designerItem.MinHeight);
                                designerItem.Height -= newHeight;
                                break;
                            case System.Windows.VerticalAlignment.Top:
                                // The top handle moves the top edge down by the amount the height
                                // shrinks, so the bottom stays put. E.g. top 100, height 60 and
                                // MinHeight 20 with a step of +10 give top 110 and height 50,
                                // while a step of +50 is capped at 40.
                                newHeight = Math.Min(e.VerticalChange,
                                    designerItem.ActualHeight - designerItem.MinHeight);
                                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + newHeight);
                                designerItem.Height -= newHeight;
                                break;
                        }

                        switch (this.HorizontalAlignment)
                        {
                            case System.Windows.HorizontalAlignment.Left:
                                newWidth = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                                designerItem.Width -= newWidth;
                                break;
                            case System.Windows.HorizontalAlignment.Right:
                                newWidth = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                                designerItem.Width -= newWidth;
                                break;
                        }
                    }
            }
            // Marks the drag step as handled so the routed event goes no further.
            e.Handled = true;
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Works for lifelines and actions alike because both are ContentControls; OldHeight is
            // the rendered height at the start.
            ContentControl item = this.DataContext as ContentControl;
            //запоминаем первоначальные размеры
            OldHeight = item.ActualHeight;
            OldTop = Canvas.GetTop(item);
        }
    }
}
