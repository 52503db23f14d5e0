using SequenceDiagram.Controls;
using SequenceDiagram.Resources;
using SequenceDiagram.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace SequenceDiagram.Elements
{
    [TemplatePart(Name = "PART_HorizontalThumb", Type = typeof(MoveThumb))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class Comment:ContentControl
    {
        /// <summary>
        /// Registered as an attached property, so the drag-thumb template can be set on any
        /// UIElement and not only on a Comment.
        /// </summary>
        public static readonly DependencyProperty DragThumbTemplateProperty = DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(Comment));
        public readonly Guid Id;
        public string Text;
        public WorkPanel ParentPanel;
        public TextBlock text;//заголовок комментария
        /// <summary>
        /// Message.OnPreviewMouseDown reads this point from the active comment as the far end of
        /// the dashed connector.
        /// </summary>
        public Point Slot;//точка у стрелочки комментария
        public bool IsConnected;//привязан ли комментарий
        public Line ConnectedLine;//линия к треуголнику в LifeLine

        //инициализация комментария
        public Comment(WorkPanel p)
        {
            Id = Guid.NewGuid();
            // Z-order 1 keeps the note above dashed connectors (0) and below messages (2).
            Panel.SetZIndex(this, 1);
            ParentPanel = p;//элемент в котором находится комментарий
            InitMenu();//создание меню
            // FindResource throws if the "CommentStyle" key cannot be found, so the resource must
            // be reachable from this element.
            Style = (Style)FindResource("CommentStyle");//взятие стиля
            InitContent();//создание содержимого элемента
            //отображение всплывающей подсказки
            MouseMove += new MouseEventHandler(Comment_MouseMove);
            // Connect_Click only starts a new connection while this is false. Message sets it to
            // true when it attaches its line.
            IsConnected = false;//по умолчанию комментарий не привязан
        }

        #region Обработчики событий

        //отображение всплывающей подсказки
        private void Comment_MouseMove(Object sender, MouseEventArgs e)
        {
            // The tooltip is refreshed on every mouse move, so text changed through Edit_Click
            // shows without further wiring.
            ToolTip = text.Text;//текст комментария
        }

        //создание меню
        private void InitMenu()
        {
            ContextMenu = new ContextMenu();//экземпляр класса контекстного меню

            MenuItem item1 = new MenuItem();//пункт - "изменить"
            item1.Header = "Изменить";
            ContextMenu.Items.Add(item1);
            item1.Click += new RoutedEventHandler(Edit_Click);//обработчик события

            MenuItem item2 = new MenuItem();//пункт "удалить"
            item2.Header = "Удалить";
            ContextMenu.Items.Add(item2);
            item2.Click += new RoutedEventHandler(Del_Click); //обработчик события

            MenuItem item3 = new MenuItem();//пункт "привязать"
            item3.Header = "Привязать комментарий";
            ContextMenu.Items.Add(item3);
            item3.Click += new RoutedEventHandler(Connect_Click);//обработчик события
        }

        //привязка комментария
        private void Connect_Click(Object sender, RoutedEventArgs e)
        {
            //если комментарий уже привязан
            if (IsConnected == true)
            {
                return;
            }
            // This switches the panel into connection mode and clears every other adding mode, so
            // the next mouse-down on a Message attaches the line to this comment.
            ParentPanel.ActiveComment = this;//текущий активный комментарий
            ParentPanel.CommentConnectionAdding = true;//добавление связи
            ParentPanel.CommentAdding = false;//комментарий не добавляется
            ParentPanel.MessageAdding = false;//сообщение не добавляется
            ParentPanel.ActionAdding = false;//действие не добавляется
            ParentPanel.DeleteAdding = false;//удаление не происходит
        }

        //содержимое комментария
        private void InitContent()
        {
            //заголовок комментария
            text = new TextBlock();
            text.Height = 50;
            text.Width = 100;
            // With MaxHeight 50 and wrapping on, text beyond about the box height is cut off with
            // an ellipsis instead of growing the note.
            text.MaxHeight = 50;
            text.TextAlignment = TextAlignment.Center;//выравнивание текста по центру
            text.HorizontalAlignment = HorizontalAlignment.Center;//выравнивание по центру
            text.VerticalAlignment = VerticalAlignment.Center;//выравнивание по центру
            text.TextTrimming = TextTrimming.CharacterEllipsis;//сокращение не умещающегося текста
            text.TextWrapping = TextWrapping.Wrap;//обтекание по краям
            text.Foreground = Brushes.Black;//цвет заголовка
            text.FontFamily = new FontFamily("Arial");//шрифт заголовка
            text.FontSize = 10;//размер шрифта
            // The 10,7 offset inside the 120x60 canvas leaves a margin between the 100x50 text box
            // and the frame.
            Canvas.SetTop(text, 7);//установка отступа сверху
            Canvas.SetLeft(text, 10);//установка отступа слева

            //элементы рамки комментария
            Line line1 = new Line();
            line1.Stroke = Brushes.Black;
            line1.StrokeThickness = 2;
            line1.X1 = 0;
            line1.X2 = 110;
            line1.Y1 = 0;
            line1.Y2 = 0;

            Line line2 = new Line();
            line2.Stroke = Brushes.Black;
            line2.StrokeThickness = 2;
            line2.X1 = 0;
            line2.X2 = 110;
            line2.Y1 = 0;
            line2.Y2 = 0;

            Line line3 = new Line();
            line3.Stroke = Brushes.Black;
            line3.StrokeThickness = 2;
            line3.X1 = 0;
            line3.X2 = 0;
            line3.Y1 = 0;
            line3.Y2 = 60;

            Line line4 = new Line();
            line4.Stroke = Brushes.Black;
            line4.StrokeThickness = 2;
            line4.X1 = 0;
            line4.X2 = 120;
            line4.Y1 = 60;
            line4.Y2 = 60;

            Line line5 = new Line();
            line5.Stroke = Brushes.Black;
            line5.StrokeThickness = 2;
            line5.X1 = 120;
            line5.X2 = 120;
            line5.Y1 = 60;
            line5.Y2 = 10;

            Line line6 = new Line();
            line6.Stroke = Brushes.Black;
            line6.StrokeThickness = 2;
            line6.X1 = 110;
            line6.X2 = 110;
            line6.Y1 = 0;
            line6.Y2 = 10;

            Line line7 = new Line();
            line7.Stroke = Brushes.Black;
            line7.StrokeThickness = 2;
            line7.X1 = 110;
            line7.X2 = 120;
            line7.Y1 = 0;
            line7.Y2 = 10;

            Line line8 = new Line();
            line8.Stroke = Brushes.Black;
            line8.StrokeThickness = 2;
            line8.X1 = 110;
            line8.X2 = 120;
            line8.Y1 = 10;
            line8.Y2 = 10;

            //полотно для элементов комментария
            Canvas canvas = new Canvas();
            canvas.Height = 60;
            canvas.Width = 120;
            // The text is added before the lines, so at equal z-order the frame strokes paint over
            // it.
            canvas.Children.Add(text);
            // The opaque white fill hides the part of the dashed connector (z-order 0) that runs
            // under the note.
            canvas.Background = Brushes.White;

            //добавление линий
            canvas.Children.Add(line1);
            canvas.Children.Add(line2);
            canvas.Children.Add(line3);
            canvas.Children.Add(line4);
            canvas.Children.Add(line5);
            canvas.Children.Add(line6);
            canvas.Children.Add(line7);
            canvas.Children.Add(line8);
            Content = canvas;
        }

        //изменение комментария
        private void Edit_Click(Object sender, RoutedEventArgs e)
        {
            EditDialog dialog = new EditDialog();//окно редактирования
            // ShowDialog blocks until the dialog closes. Only a true result changes the text, so
            // cancelling keeps the old caption.
            dialog.ShowDialog();

            //записываем введенный заголовок 
            if (dialog.DialogResult == true)
            {
                text.Text = dialog.InputTitle;
            }
        }

        //удаление комментария
        private void Del_Click(Object sender, RoutedEventArgs e)
        {
            // Every lifeline, action and message holding this comment's connector has its
            // reference cleared. If the comment was never connected, ConnectedLine is null and
            // the only matches are items that already hold null, so nothing changes.
            for (int i = 0; i < ParentPanel.LifeLines.Count; i++)
            {
                if (ParentPanel.LifeLines[i].ConnectedLine == ConnectedLine)//если комментарий содержится в ЛЖ
                {
                    ParentPanel.LifeLines[i].ConnectedLine = null;//удаляем связь
                }
                //если комментарий привязан к концу линии жизни
                if (ParentPanel.LifeLines[i].EndPoint != null && ParentPanel.LifeLines[i].EndPoint.ConnectedLine == ConnectedLine)
                    ParentPanel.LifeLines[i].EndPoint.ConnectedLine = null;//удаляем связь
                for (int j = 0; j < ParentPanel.LifeLines[i].ConnectedActions.Count; j++)
                {
                    if (ParentPanel.LifeLines[i].ConnectedActions[j].ConnectedLine == ConnectedLine)//если комментарий содержится в действии
                    {
                        ParentPanel.LifeLines[i].ConnectedActions[j].ConnectedLine = null;//удаляем связь
                    }
                    for (int g = 0; g < ParentPanel.LifeLines[i].ConnectedActions[j].ConnectedMessages.Count; g++)
                    {
                        //если комментарий содержится в сообщении
                        if (ParentPanel.LifeLines[i].ConnectedActions[j].ConnectedMessages[g].ConnectedLine == ConnectedLine)
                        {
                            ParentPanel.LifeLines[i].ConnectedActions[j].ConnectedMessages[g].ConnectedLine = null;//удаляем связь
                        }
                    }
                }
            }
            ParentPanel.Children.Remove(this);//удаляем комментарий с диаграмы
            ParentPanel.Comments.Remove(this);//удаляем комментарий из колллекции комментариев
            ParentPanel.Children.Remove(ConnectedLine);//удаляем линии на диаграме
            //удаленный комментарий больше не ждет привязки
            if (ParentPanel.ActiveComment == this)
                ParentPanel.CommentConnectionAdding = false;
        }

        #endregion

        //получение типа комментария
        public EType GetElementType()
        {
            return EType.Comment;
        }

        #region Шаблон
        //установка шаблона
        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }

        //получение шаблона
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }
        #endregion
    }
}
