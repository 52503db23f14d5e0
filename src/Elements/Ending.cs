using SequenceDiagram.Tools;
using System;
using System.Windows.Controls;
using SequenceDiagram.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SequenceDiagram.Elements
{
    /// <summary>
    /// The template part name must match the part name in the template that EndingStyle supplies.
    /// </summary>
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class Ending : ContentControl
    {
        public Point Slot;//точка для прикрепления сообщений к объекту
        public Line ConnectedLine;//линия комментария, прикрепленного к объекту
        public readonly Guid Id;//GUID для идентификации объектов при сохранении/загрузке из файла
        public LifeLine ParentLifeLine;//линия жизни, на которой расположен объект
        public Ending(LifeLine par)
        {

            IsHitTestVisible = true;
            Id = Guid.NewGuid();
            ParentLifeLine = par;
            // Z-index 1 keeps the ending above comment lines, which are placed at z-index 0.
            Panel.SetZIndex(this, 1);
            // FindResource throws if no resource named EndingStyle can be found from this element,
            // so construction fails without it.
            Style = (Style)FindResource("EndingStyle");
        }

        //события при нажатии на объект
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // In comment-connection mode a click draws a dashed line from this ending's Slot to
            // the active comment's Slot. The mode is then switched off, so one click makes one
            // link.
            if (ParentLifeLine.ParentPanel.CommentConnectionAdding)
            {
                // An ending holds at most one comment link, as a lifeline does; the mode stays on.
                if (ConnectedLine != null)
                    return;
                Line newline = new Line();
                newline.X1 = Slot.X;
                newline.Y1 = Slot.Y;
                newline.X2 = ParentLifeLine.ParentPanel.ActiveComment.Slot.X;
                newline.Y2 = ParentLifeLine.ParentPanel.ActiveComment.Slot.Y;
                // Dash lengths are in units of stroke thickness, so at thickness 1 this is 3 drawn
                // and 1 blank.
                double[] dashValues = { 3, 1 };//свойства линии для привязки комментария
                newline.StrokeDashArray = new System.Windows.Media.DoubleCollection(dashValues);
                newline.Stroke = System.Windows.Media.Brushes.Black;
                newline.StrokeThickness = 1;
                ConnectedLine = newline;
                Panel.SetZIndex(newline,0);
                ParentLifeLine.ParentPanel.ActiveComment.ConnectedLine = newline;
                ParentLifeLine.ParentPanel.ActiveComment.IsConnected = true;
                ParentLifeLine.ParentPanel.CommentConnectionAdding = false;
                ParentLifeLine.ParentPanel.Children.Add(newline);
            }
        }
        //тип объекта в контексте диаграммы
        public EType GetElementType()
        {
            return EType.Ending;
        }
    }
}
