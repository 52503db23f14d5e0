/*
 * A focus bar placed on a lifeline, carrying attached messages, at most one comment line and an
 * attachment slot, and reacting to clicks while the panel is in message- or comment-linking mode.
 * If the lifeline has room, the constructor places it at the lifeline's LastActionPoint, registers
 * it in ConnectedActions and adds it to the panel. The context menu removes either its messages
 * and comment link or the whole action. Messages are created across two clicks through the panel's
 * Source and Receiver fields: first click sets the source, second sets the receiver.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SequenceDiagram.Tools;

namespace SequenceDiagram.Elements
{
    /// <summary>
    /// Names the template parts the control's template is expected to supply: the vertical drag
    /// thumb, the resize decorator and the content presenter.
    /// </summary>
    [TemplatePart(Name = "PART_VerticalThumb", Type = typeof(Controls.VerticalMoveThumb))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class Action : ContentControl
    {
        /// <summary>
        /// Defaults to false; set while the mouse moves over the action and cleared when it leaves.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool),
   typeof(Action),new System.Windows.FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsConnected;
        public LifeLine ParentLifeLine;//линия жизни, на которой расположен объект
        public Point Slot;//точка прикреплания для сообщений
        public Line ConnectedLine;//линия комментария, прикрепленного к объекту
        public List<Message> ConnectedMessages;//прикрепленные к объекту сообщения
        public Guid Id;//guid для идентификации объектов при сохранении/загрузке файла
        /// <summary>
        /// Copied from the parent lifeline in the constructor.
        /// </summary>
        public WorkPanel ParentPanel;

        public Action(LifeLine par)
        {
            
            // The menu, style and message list are set up first, so the room check below reads
            // Height after the style is applied.
            InitMenu();
            Style = (Style)FindResource("ActionStyle");
            ConnectedMessages = new List<Message>();
           

            ParentLifeLine = par;
            ParentPanel = ParentLifeLine.ParentPanel;
            // Room check: the bar must end above a 10-unit margin at the lifeline's bottom. E.g.
            // lifeline top 0 and height 400, with LastActionPoint 350 and Height 50, give 400 >
            // 390, so the action is refused.
            if (ParentLifeLine.LastActionPoint + Height > Canvas.GetTop(ParentLifeLine) + ParentLifeLine.Height - 10)
            {
                MessageBox.Show("Недостаточно места на линии жизни для добавления фокуса");
                // A refusal ends the adding mode and returns before the action is registered with
                // the lifeline or added to the panel.
                ParentPanel.ActionAdding = false;
                return;
            }
            // Z-index 2 draws the action above endings (1) and comment lines (0).
            Panel.SetZIndex(this, 2);

            Id = Guid.NewGuid();
            
            // The 47.5 offset is the one HorizontalMoveThumb keeps when dragging the lifeline;
            // e.g. a lifeline at left 20 puts the action at 67.5.
            Canvas.SetLeft(this, Canvas.GetLeft(ParentLifeLine) + 47.5);//вычисленные координаты для добавления объекта
            // A new action starts at the lifeline's LastActionPoint, which SetLastActionPoint
            // keeps below the lowest action.
            Canvas.SetTop(this, ParentLifeLine.LastActionPoint);
            ParentLifeLine.ConnectedActions.Add(this);

            Slot = new Point(Canvas.GetLeft(this) + (MaxWidth / 2),
                Canvas.GetTop(this) + (Height / 2));//устанавливаем координаты точки сообщения

            // Added to the panel last, after position, lifeline registration and slot are set.
            ParentPanel.Children.Add(this);
        }
        //создаем контекстное меню
        public void InitMenu()
        {
            // Two items: one removes the messages and comment link, the other deletes the action.
            ContextMenu = new ContextMenu();
            MenuItem MesDelete = new MenuItem();
            MesDelete.Header = "Удалить сообщения";
            MesDelete.Click += new RoutedEventHandler(DelMes_Click);

            ContextMenu.Items.Add(MesDelete);
            MenuItem delete = new MenuItem();
            delete.Header = "Удалить";
            delete.Click += new RoutedEventHandler(del_Click);

            ContextMenu.Items.Add(delete);
        }
        //действия по нажатию кнопки удалить в контекстном меню
        void del_Click(object sender, RoutedEventArgs e)
        {
            // Messages are detached before the action leaves its lifeline's list and RemoveAction
            // is called.
            DeleteConnections();
            ParentLifeLine.ConnectedActions.Remove(this);

            ParentLifeLine.RemoveAction(this);
        }
        //действие при нажатии кнопки удалить сообщения объекта
        private void DelMes_Click(object sender, RoutedEventArgs e)
        {
            // This menu item also takes the attached comment line off the panel, and unlinks the
            // comment, so both can be linked again.
            ParentPanel.Children.Remove(ConnectedLine);
            // Every comment holding this same Line object is unlinked, not only the first.
            if (ConnectedLine != null)
                foreach (Comment c in ParentPanel.Comments)
                    if (c.ConnectedLine == ConnectedLine)
                    {
                        c.ConnectedLine = null;
                        c.IsConnected = false;
                    }
            ConnectedLine = null;
            DeleteConnections();
        }
        //удаляем со страницы привязанные объекты
        public void DeleteConnections()
        {
            // Each message is removed from the panel and from the list of the action at its other
            // end; this list is cleared after the loop so indexes stay valid during it.
            for (int i = 0; i < ConnectedMessages.Count; i++)
            {
                ParentPanel.Children.Remove(ConnectedMessages[i]);
                if (ConnectedMessages[i].Receiver == this)
                    ConnectedMessages[i].Source.ConnectedMessages.Remove(ConnectedMessages[i]);
                else
                    ConnectedMessages[i].Receiver.ConnectedMessages.Remove(ConnectedMessages[i]);
            }
            
            ConnectedMessages.Clear();
        }
        //получение типа объекта в контексте класса диаграммы
        public EType GetElementType()
        {
            // Fixed tag for this element kind.
            return EType.Action;
        }
        

        #region ///События мыши        
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            IsSelected = true;
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsSelected = false;
        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // In linking mode the first clicked action becomes Source and the next becomes
            // Receiver, which builds the Message and resets both fields and the mode. Clicking the
            // same action twice makes it both ends.
            if (ParentPanel.MessageAdding)
            {
               
                if (ParentPanel.Source == null)
                    ParentPanel.Source = this;//назначаем источником сообщения выбранный объект
                else if (ParentPanel.Receiver == null)
                {
                    ParentPanel.Receiver = this;//назначаем получателем объект,если источник уже назначен,то добавляем сообщение
                    // The new Message is not stored here; its constructor receives both ends and
                    // the panel's MessageType.
                    new Message(ParentPanel.Source, ParentPanel.Receiver, ParentPanel.MessageType);
                    ParentPanel.Source = null;
                    ParentPanel.Receiver = null;
                    ParentPanel.MessageAdding = false;
                }
            }
            if (ParentPanel.CommentConnectionAdding)
            {
                // An action that already has a comment line ignores the click, and the linking
                // mode stays on.
                if (ConnectedLine != null)
                    return;
                Line newline = new Line();
                newline.X1 = Slot.X;
                newline.Y1 = Slot.Y;
                newline.X2 = ParentPanel.ActiveComment.Slot.X;
                newline.Y2 = ParentPanel.ActiveComment.Slot.Y;
                // Dashed 3-on/1-off black line, 1 thick, running from this slot to the active
                // comment's slot.
                double[] dashValues = { 3, 1 };//свойства линии для прикрепления к объекту
                newline.StrokeDashArray = new System.Windows.Media.DoubleCollection(dashValues);
                newline.Stroke = System.Windows.Media.Brushes.Black;
                newline.StrokeThickness = 1;

                ConnectedLine = newline;
                // Z-index 0 keeps the line under the action.
                Panel.SetZIndex(newline,0);
                // Both ends share the same Line object, which DelMes_Click relies on to find the
                // comment by reference.
                ParentPanel.ActiveComment.ConnectedLine = newline;
                ParentPanel.ActiveComment.IsConnected = true;
                ParentPanel.Children.Add(newline);
                ParentPanel.CommentConnectionAdding = false;
            }
        }
        #endregion

        /// <summary>
        /// Removes the action from its lifeline's list only, leaving the panel untouched; returns
        /// false when there is no parent lifeline.
        /// </summary>
        public bool DisposeFromParent()
        {
            if (ParentLifeLine != null)//если объект содержит ссылку на родителя(объект добавлен) - удаляем его
            {
                ParentLifeLine.ConnectedActions.Remove(this);
                return true;
            }
            return false;
        }

        #region VerticalResizerThumb

        /// <summary>
        /// Accessors for the DragThumbTemplate attached property, which holds a ControlTemplate on
        /// any UIElement.
        /// </summary>
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }

        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }

        // Using a DependencyProperty as the backing store for
        // DragThumbTemplate.  This enables animation, styling,
        // binding, etc...
        public static readonly DependencyProperty DragThumbTemplateProperty =
            DependencyProperty.RegisterAttached("DragThumbTemplate",
            typeof(ControlTemplate), typeof(Action));
        #endregion
    }
}
