using SequenceDiagram.Controls;
using SequenceDiagram.Resources;
using SequenceDiagram.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace SequenceDiagram.Elements
{
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_VerticalThumb", Type = typeof(VerticalMoveThumb))]
    public class Message:ContentControl
    {
        public static readonly DependencyProperty DragThumbTemplateProperty = DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(Message));
        public bool IsConnected;//привязан ли комментарий
        public Action Source;//действие источник
        public string Text;//текст сообщения
        public Action Receiver;//действие приемник
        public EOrientation Orientation;//ориентация сообщения
        public EMessageType MessageType;//тип сообщения
        public Point Slot;//точка около петли комментария
        public Line ConnectedLine;//линия к треугольнику
        /// <summary>
        /// FromTop and NonTop are set by GetTopPosition. FromTop is the lower of the two action
        /// tops minus 10, and NonTop is the higher of the two bottoms minus 16.
        /// </summary>
        public double FromTop;//положение сверху
        public double NonTop;//положенгие снизу

        public Message(Action source, Action receiver, EMessageType type)
        {
            //если источник и приемник не могут быть одинаковыми
            if (source == receiver)
            {
                MessageBox.Show("Действия одной линии жизни не могут быть одновременно источником и приемником", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            InitMenu();//создание меню
            Source = source;//действие - источник
            Receiver = receiver;//действие - приемник
            // Orientation and FromTop must be known before DrawLine, which reads both.
            GetOrientation();//определение ориентации
            GetTopPosition();//определение положения сверху
            // MessageType has to be set before DrawLine, because DrawLine chooses between the
            // filled and the open arrow from it.
            MessageType = type;//определение типа сообщения
            IsHitTestVisible = true;//видимость

            //если положение сверху - ноль, т.е. элементы располоены не на одном уровне - сообщение не отрисовывается
            if (FromTop == 0)
            {
                return;
            }
            Style = (Style)FindResource("MessageStyle");//стиль
            // DrawLine also adds the message to the panel's children.
            DrawLine();//отрисовка
            // Both actions list the message, so that deletion passes over lifelines and actions
            // can reach it from either side.
            Source.ConnectedMessages.Add(this);//добавление сообщения источнику
            Receiver.ConnectedMessages.Add(this);//добавление сообщения приемнику
            //установка точки для комментария
            Slot = new Point(Canvas.GetLeft(this) + Width / 2, Canvas.GetTop(this) + Height / 2 + 10);
        }

        #region Обработчики событий

        //обработчк события нажатия на элемент
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            //если запущен режим привязки комментария
            if (Source.ParentPanel.CommentConnectionAdding == true)
            {
                // A message holds at most one connector, so a second connection attempt is ignored
                // and the mode stays on.
                if (ConnectedLine != null)//если комментарий уже привязан
                {
                    return;
                }

                Line commentLine = new Line();//создание линиии для комментария
                //координаты первой и второй точки(координаты точек в родительском элементе)
                commentLine.X1 = Slot.X;
                commentLine.Y1 = Slot.Y;
                commentLine.X2 = Source.ParentPanel.ActiveComment.Slot.X;
                commentLine.Y2 = Source.ParentPanel.ActiveComment.Slot.Y;
                double[] dashArray = { 3, 1 };//пунктирная
                commentLine.StrokeDashArray = new DoubleCollection(dashArray);
                commentLine.Stroke = Brushes.Black;
                commentLine.StrokeThickness = 1;
                this.ConnectedLine = commentLine;
                // Z-order 0 puts the connector under comments (1) and messages (2).
                Panel.SetZIndex(commentLine, 0);
                Source.ParentPanel.ActiveComment.ConnectedLine = commentLine;//привязка к комментарию
                Source.ParentPanel.ActiveComment.IsConnected = true;//комментарий привязан
                Source.ParentPanel.Children.Add(commentLine);
                // Leaving connection mode here keeps the next click on another message from
                // attaching the same comment again.
                Source.ParentPanel.CommentConnectionAdding = false;//окончание привязки
            }
        }
        #endregion

        #region Меню

        //создание меню
        private void InitMenu()
        {
            ContextMenu = new ContextMenu();//экземпляр класса

            MenuItem item1 = new MenuItem();//пункт изменить сообщение
            item1.Header = "Изменить подпись";
            item1.Click += new RoutedEventHandler(Edit_Click);//обработчик события

            MenuItem item2 = new MenuItem();//Пункт удалить сообщение
            item2.Header = "Удалить";
            item2.Click += new RoutedEventHandler(Del_Click);//обработчик события

            ContextMenu.Items.Add(item1);
            ContextMenu.Items.Add(item2);
        }

        //удаление сообщения
        private void Del_Click(Object sender, RoutedEventArgs e)
        {
            //если сообщение содержит комментарий
            if (ConnectedLine != null)
            {
                //ищем его
                for (int i = 0; i < Source.ParentPanel.Comments.Count; i++)
                {
                    if (Source.ParentPanel.Comments[i].ConnectedLine == ConnectedLine)//если нашли
                    {
                        Source.ParentPanel.Children.Remove(Source.ParentPanel.Comments[i]);//удаляем комментарий из диаграммы
                        Source.ParentPanel.Comments.RemoveAt(i);//и из колллекции комментариев
                    }
                }
            }
            Source.ParentPanel.Children.Remove(this);//удаляем сообщение из диаграммы
            Source.ConnectedMessages.Remove(this);//удаляем сообщение из действия-источника
            // ConnectedLine is null when no comment was attached.
            Source.ParentPanel.Children.Remove(ConnectedLine);//удаляем линию связи с комментарием
            Receiver.ConnectedMessages.Remove(this);//удаляем сообщение из действия-приемника
        }


        #endregion

        #region Изменение сообщения

        //изменение сообщения
        private void Edit_Click(Object sender, RoutedEventArgs e)
        {
            EditDialog dialog = new EditDialog();//окно редактирования
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                this.Text = dialog.InputTitle;       
            }
            // This also runs after a cancelled dialog and simply reapplies the current Text.
            UpdateText();
        }

        //вывод текста сообщения
        public void UpdateText()
        {
            StackPanel panel = Content as StackPanel;//блок текста
            // Content is the StackPanel built by DrawLine, so before the first draw there is
            // nothing to update.
            if (panel == null)
            {
                return;
            }
            //ищем линию
            for (int i = 0; i < panel.Children.Count; i++)
            {
                //если нашли
                if (panel.Children[i].GetType() == typeof(TextBlock))
                {
                    (panel.Children[i] as TextBlock).Text = Text;//текст сообщения
                }
            }
        }

        #endregion

        //положение сообщения сверху
        public bool GetTopPosition()
        {
            //если условия допустимости связи верны
            if ((Canvas.GetTop(Source) < Canvas.GetTop(Receiver) && Canvas.GetTop(Receiver) > Canvas.GetTop(Source) + Source.Height - 10) ||
                (Canvas.GetTop(Receiver) < Canvas.GetTop(Source) && Canvas.GetTop(Source) > Canvas.GetTop(Receiver) + Receiver.Height - 10))
            {
                MessageBox.Show("Невозмоно построить связь. Элементы расположены наразных уровнях", "Внимание", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            //высчитываем положение
            if (Canvas.GetTop(Source) > Canvas.GetTop(Receiver))
            {
                FromTop = Canvas.GetTop(Source) - 10;
            }
            else
            {
                if (Canvas.GetTop(Source) < Canvas.GetTop(Receiver))
                {
                    FromTop = Canvas.GetTop(Receiver) - 10;
                }
                else
                {
                    FromTop = Canvas.GetTop(Source) - 10;
                }
            }
            //высчитываем положение
            if (Canvas.GetTop(Source) + Source.Height < Canvas.GetTop(Receiver) + Receiver.Height)
            {
                NonTop = Canvas.GetTop(Source) + Source.Height - 16;
            }
            else
            {
                if (Canvas.GetTop(Source) + Source.Height > Canvas.GetTop(Receiver) + Receiver.Height)
                {
                    NonTop = Canvas.GetTop(Receiver) + Receiver.Height - 16;
                }
                else
                {
                    NonTop = Canvas.GetTop(Receiver) + Receiver.Height - 16;
                }
            }
            return true;
        }

        //отрисовка сообщения
        public void DrawLine()
        {
            double top;
            //если отрисовка происходит в процессе смены сообщения
            if (Content != null)
            {
                top = Canvas.GetTop(this);//записываем отступ сверху
                Source.ParentPanel.Children.Remove(this);//удаляем сообщение
                Canvas.SetTop(this, top);//устанавливаем записанный отступ сверху
                Content = null;//содержимое пусто
            }
            //если отрисовка происходит в процессе обычной отрисовке
            else
            {
                // On the first draw the message is placed at FromTop.
                Canvas.SetTop(this, FromTop);//убираем отступ сверху
            }

            // Orientation is recomputed on every draw, so a redraw after the actions have moved
            // picks up their new sides.
            GetOrientation();//выясняем ориентацию сообщения
            double from, to;
            //если ориентация слева на право
            if (Orientation == EOrientation.FromLeftToRight)
            {
                //создаются точки для источника и приемника
                from = Canvas.GetLeft(Source) + 15;
                //координаты начала и конца вообщения соответствуют позиции(координатам расположения) на сцене
                to = Canvas.GetLeft(Receiver);
                Canvas.SetLeft(this, from);//по умолчанию координаты сообщения соответствуют координатам источника
            }
            else//ориентация справа на лево
            {
                //создаются точки для источника и приемника
                from = Canvas.GetLeft(Source);
                //координаты начала и конца вообщения соответствуют позиции(координатам расположения) на сцене
                to = Canvas.GetLeft(Receiver) + 15;
                // The element always starts at the leftmost end, so local X runs from 0 to Width
                // in both orientations and only the arrowhead side changes.
                Canvas.SetLeft(this, to);//по умолчанию координаты сообщения соответствуют координатам приемника
            }

            Line line = new Line();//линия для отрисовки синхронного сообщения
            Polygon polygon;//линия для треугольника
            //если тип сообщение - синхроннное
            if (MessageType == EMessageType.Synch)
            {
                //создаем линию сообщения
                line.Stroke = Brushes.Black;
                line.StrokeThickness = 1.5;
                line.X1 = 0;
                line.Y1 = 5;
                //не зависимо от ориентации - координаты сообщения в родительской панели не меняются
                line.X2 = Math.Abs(to - from);
                line.Y2 = 5;

                polygon = new Polygon();//полигон для треугольника
                polygon.IsHitTestVisible = false;//нельзя взаимодействовать
                polygon.StrokeThickness = 1.5;//толщина стороны
                polygon.Stroke = Brushes.Black;//цвет стороны
                //если ориентация слева на право
                if (Orientation == EOrientation.FromLeftToRight)
                {
                    //создаем точки треугольника, с учетом, что координаты сообщения в родительск. элем. не меняются
                    Point p1 = new Point(Math.Abs(to - from), 5);
                    Point p2 = new Point(Math.Abs(to - from) - 5, line.Y1 - 4);
                    Point p3 = new Point(Math.Abs(to - from) - 5, line.Y1 + 4);
                    polygon.Points.Add(p1);//добавляем точки
                    polygon.Points.Add(p2);
                    polygon.Points.Add(p3);
                    polygon.Fill = Brushes.Black;//закрашиваем треугольник
                }
                else//если ориентация справа на лево
                {
                    //создаем точки треугольника, с учетом, что координаты сообщения в родительск. элем. не меняются
                    Point p1 = new Point(0, 5);
                    Point p2 = new Point(5, line.Y1 - 4);
                    Point p3 = new Point(5, line.Y1 + 4);
                    polygon.Points.Add(p1);
                    polygon.Points.Add(p2);
                    polygon.Points.Add(p3);
                    polygon.Fill = Brushes.Black;
                }
                Width = Math.Abs(to - from);//ширина простарнства занимаемая сообщением
                Height = 9;//высота сообщения

                //вывод текста сообщения
                StackPanel panel = new StackPanel();//элемент для вывода тектса
                TextBlock textBlock = new TextBlock();//тектс для вывода
                textBlock.Width = 100;
                textBlock.Height = 10;
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;//выравнивания по горизонтали
                textBlock.Foreground = Brushes.Black;//цвет текста
                textBlock.FontSize = 10;//размер текста
                textBlock.FontFamily = new FontFamily("Arial");//шрифт текста
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;//сокращение неумещ. текста
                textBlock.Text = Text;//текст сообщения
                // The caption panel is as wide as the arrow, so the centred caption sits over the
                // arrow's middle.
                panel.Width = Width;//ширина как и ширина сообщения

                //вывод сообщения с учетом всего вышесказанного
                panel.Children.Add(textBlock);
                Canvas newCanvas = new Canvas();//канвас для линий
                newCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;//выравнивание по горизонтали
                newCanvas.Children.Add(line);//добавляем линию
                newCanvas.VerticalAlignment = VerticalAlignment.Stretch;//выравнивание по вертикали
                newCanvas.Children.Add(polygon);//треугольник
                panel.Children.Add(newCanvas);
                Content = panel;//помещаем все в сообщение
                // Z-order 2 keeps messages above comments (1) and connectors (0).
                Panel.SetZIndex(this, 2);//сообщение на 2м уровне
                Source.ParentPanel.Children.Add(this);//добавление сообщения на диаграму
            }
            else//если тип сообщения - засинхроннное
            {
                //линии для треугольника
                Line line2 = new Line();
                Line line3 = new Line();

                //линия сообщения
                line.Stroke = Brushes.Black;
                line.StrokeThickness = 1.5;
                line.X1 = 0;
                line.Y1 = 5;
                line.X2 = Math.Abs(to - from);
                line.Y2 = 5;
                //задаем пунктирный формат для линии
                double[] dashArray = { 2, 1 };
                line.StrokeDashArray = new DoubleCollection(dashArray);

                //если ориентация слева на право
                if (Orientation == EOrientation.FromLeftToRight)
                {
                    //линии треугольника
                    line2.IsHitTestVisible = false;
                    line2.Stroke = Brushes.Black;
                    line2.StrokeThickness = 1.5;
                    line2.X1 = line.X2;//координаты точек не зависят от ориентации
                    line2.Y1 = 5;
                    line2.X2 = line.X2 - 5;
                    line2.Y2 = 1;

                    line3.IsHitTestVisible = false;
                    line3.Stroke = Brushes.Black;
                    line3.StrokeThickness = 1.5;
                    line3.X1 = line.X2;//координаты точек не зависят от ориентации
                    line3.Y1 = 5;
                    line3.X2 = line.X2 - 5;
                    line3.Y2 = 9;
                }
                else//если ориентация справа на лево
                {
                    line2.IsHitTestVisible = false;
                    line2.Stroke = Brushes.Black;
                    line2.StrokeThickness = 2;
                    line2.X1 = 0;//координаты точек не зависят от ориентации
                    line2.Y1 = 5;
                    line2.X2 = 5;
                    line2.Y2 = 0;

                    line3.IsHitTestVisible = false;
                    line3.Stroke = Brushes.Black;
                    line3.StrokeThickness = 2;
                    line3.X1 = 0;//координаты точек не зависят от ориентации
                    line3.Y1 = 5;
                    line3.X2 = 5;
                    line3.Y2 = 10;
                }
                Width = Math.Abs(to - from);//ширина простарнства занимаемая сообщением
                Height = 9;//высота сообщения

                //вывод текста сообщения
                StackPanel panel = new StackPanel();//элемент для вывода тектса
                TextBlock textBlock = new TextBlock();//тектс для вывода
                textBlock.Width = 100;
                textBlock.Height = 10;
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;//выравнивания по горизонтали
                textBlock.Foreground = Brushes.Black;//цвет текста
                textBlock.FontSize = 10;//размер текста
                textBlock.FontFamily = new FontFamily("Arial");//шрифт текста
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;//сокращение неумещ. текста
                textBlock.Text = Text;//текст сообщения
                panel.Width = Width;//ширина как и ширина сообщения

                //вывод сообщения с учетом всего вышесказанного
                panel.Children.Add(textBlock);
                Canvas newCanvas = new Canvas();//канвас для линий
                newCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;//выравнивание по горизонтали
                newCanvas.Children.Add(line);//добавляем линию
                newCanvas.Children.Add(line2);//первую линию треугольника
                newCanvas.Children.Add(line3);//вторую линию треугольника
                newCanvas.VerticalAlignment = VerticalAlignment.Stretch;//выравнивание по вертикали
                panel.Children.Add(newCanvas);
                Content = panel;//помещаем все в сообщение
                Panel.SetZIndex(this, 2);//сообщение на 2м уровне
                Source.ParentPanel.Children.Add(this);
            }
        }

        //определение ориентации элемента
        public void GetOrientation()
        {
            // Equal left positions count as right to left.
            if (Canvas.GetLeft(Source) < Canvas.GetLeft(Receiver))
            {
                Orientation = EOrientation.FromLeftToRight;//слева на право
            }
            else
            {
                Orientation = EOrientation.FromRightToLeft;//справа на лево
            }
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
