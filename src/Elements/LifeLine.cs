  /*
   * Draws one lifeline of a sequence diagram on a WorkPanel canvas as a bordered title box over a
   * dashed vertical line, and the constructor registers it in both the panel's Children and
   * LifeLines. A mouse press on the lifeline carries out whichever one-shot mode the panel has
   * switched on (adding an ending, an action or a comment link) and clears that flag. The lifeline
   * owns an optional Ending, its list of Actions and at most one dashed line to a comment.
   * Removing any of these also removes comments whose ConnectedLine is that same Line object.
   */
  using SequenceDiagram.Controls;
using SequenceDiagram.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SequenceDiagram.Elements
{
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_HorizontalThumb", Type = typeof(HorizontalMoveThumb))]
    public class LifeLine : ContentControl
    {
        /// <summary>
        /// Point where comment lines attach, in canvas coordinates; 55 and 25 are half of the 110
        /// by 50 title border built in initContent.
        /// </summary>
        public Point Slot;
        /// <summary>
        /// Dashed line to a comment; its X1/Y1 end sits on Slot and its X2/Y2 end on the comment's
        /// Slot, the end that MoveThumb moves.
        /// </summary>
        public Line ConnectedLine;
        public bool IsConnected;
        /// <summary>
        /// Title block; edit_Click replaces its Text and each mouse move copies it into the
        /// tooltip.
        /// </summary>
        public TextBlock text;
        public string Text;
        Line lineText;
        public readonly Guid Id;
        public WorkPanel ParentPanel;
        public Ending EndPoint;
        public List<Action> ConnectedActions;
        public double LastActionPoint;

        /// <summary>
        /// ParentPanel has to be set before the left position is read from it, and Slot is computed
        /// last so it uses the final position: with LastLifeLinePosition 200 and top 20, Slot is
        /// (255, 45).
        /// </summary>
        public LifeLine(WorkPanel panel)
            : base()
        {
            ConnectedActions = new List<Action>();
            Id = Guid.NewGuid();
            this.InitMenu();
            this.ParentPanel = panel;
            this.LastActionPoint = 80;
            Canvas.SetZIndex(this, 2);
            Canvas.SetTop(this, 20);
            // Lifelines are placed at the panel's LastLifeLinePosition. Deleting one moves that
            // position to the first free place.
            Canvas.SetLeft(this, this.ParentPanel.LastLifeLinePosition);
            this.Style = (Style)this.FindResource("LifeLineStyle");
            this.ParentPanel.Children.Add(this);
            this.ParentPanel.LifeLines.Add(this);
            this.SizeChanged += new SizeChangedEventHandler(LifeLine_SizeChanged);
            initContent(); 
            this.MouseMove += new MouseEventHandler(LifeLine_MouseMove);
            Slot = new Point(Canvas.GetLeft(this) + 55, Canvas.GetTop(this) + 25);
        }
        void LifeLine_MouseMove(object sender, MouseEventArgs e)
        {
            // Read on every move, so the tooltip shows the full title even when the box trims it
            // with an ellipsis.
            this.ToolTip = text.Text;
        }
        /// <summary>
        /// Builds a 110 by 50 white box with a 2-pixel black border holding a 100 by 40 wrapped,
        /// ellipsis-trimmed TextBlock, stacked above a 2-pixel dashed line that starts 30 long.
        /// </summary>
        void initContent()
        {
            text = new TextBlock();
            text.Height = 40;
            text.Width = 100;
            text.Background = Brushes.White;
            text.MaxHeight = 50;
            text.TextAlignment = TextAlignment.Center;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.TextWrapping = TextWrapping.Wrap;
            text.Foreground = Brushes.Black;
            text.FontFamily = new System.Windows.Media.FontFamily("Arial");
            text.FontSize = 12;
            lineText = new Line();
            lineText.Stroke = Brushes.Black;
            lineText.StrokeThickness = 2;
            DoubleCollection dashes = new DoubleCollection { 3, 1 };
            lineText.StrokeDashArray = dashes;
            lineText.Y1 = 0;
            lineText.Y2 = 30;
            lineText.HorizontalAlignment = HorizontalAlignment.Center;
            Border b = new Border();
            b.Background = Brushes.White;
            b.BorderBrush = Brushes.Black; b.BorderThickness = new Thickness(2);
            b.Child = text;
            b.Height = 50; b.Width = 110;
            StackPanel panel = new StackPanel();
            panel.Children.Add(b);
            panel.Children.Add(lineText);
            this.Content = panel;
        }
        public void InitMenu()
        {
            this.ContextMenu = new ContextMenu();
            MenuItem m = new MenuItem();
            m.Header = "Удалить конец линии жизни";
            m.Click += new RoutedEventHandler(del_Click);
            this.ContextMenu.Items.Add(m);
            MenuItem m2 = new MenuItem();
            m2.Header = "Редактировать";
            m2.Click += new RoutedEventHandler(edit_Click);
            this.ContextMenu.Items.Add(m2);
            MenuItem m3 = new MenuItem();
            m3.Header = "Удалить";
            m3.Click += new RoutedEventHandler(selfdel_Click);
            this.ContextMenu.Items.Add(m3);
        }
        void edit_Click(object sender, RoutedEventArgs e)
        {
            // InputTitle is not set first, so the dialog does not start from the current title;
            // only an OK result changes the text.
            var editDialog = new EditDialog();
            editDialog.ShowDialog();
            if (editDialog.DialogResult == true)
            {
                this.text.Text = editDialog.InputTitle;
            }
        }
        /// <summary>
        /// Teardown works from the inner parts outward: each action has its connections deleted and
        /// leaves the canvas, then the ending goes, then comments on this lifeline's own line, then
        /// the lifeline, its line and its LifeLines entry. Last, the panel recomputes where the
        /// next lifeline goes.
        /// </summary>
        void selfdel_Click(object sender, RoutedEventArgs e)
        {
           for (int i = 0; i < ConnectedActions.Count; i++)
            {
                ConnectedActions[i].DeleteConnections();
                RemoveAction(ConnectedActions[i]);
            }
           RemoveEnding();
           if (ConnectedLine != null)
               for (int k = 0; k < ParentPanel.Comments.Count; k++)
                   if (ParentPanel.Comments[k].ConnectedLine == this.ConnectedLine)
                   {
                       ParentPanel.Children.Remove(ParentPanel.Comments[k]);
                       ParentPanel.Comments.RemoveAt(k);
                   }
           ParentPanel.Children.Remove(this);
            ParentPanel.Children.Remove(ConnectedLine);
            ParentPanel.LifeLines.Remove(this);
            ParentPanel.SetLastLifeLinePosition();
        }
        void del_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveEnding();
        }
        public EType GetElementType()
        {
            return EType.LifeLine;
        }
        /// <summary>
        /// Defaults to false; the two mouse overrides below make it true while the pointer moves
        /// over the lifeline and false when it leaves.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
         "IsSelected", typeof(Boolean), typeof(LifeLine), new FrameworkPropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.IsSelected = true;
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.IsSelected = false;
        }
        void LifeLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The dashed line fills what lies under the 50-high title box: at ActualHeight 300 it
            // runs 250 long.
            lineText.Y2 = this.ActualHeight - 50;
            // The same ending moves to the new bottom edge, so its comment link stays.
            if (EndPoint != null)
            {
                Canvas.SetTop(EndPoint, Canvas.GetTop(this) + this.ActualHeight - 12.5);
                // The ending's top sits 12.5 above the bottom edge, so its Slot lands on that
                // edge; only Y1 of its comment line moves, since the ending moves only vertically.
                EndPoint.Slot.Y = Canvas.GetTop(EndPoint) + 12.5;
                if (EndPoint.ConnectedLine != null)
                    EndPoint.ConnectedLine.Y1 = EndPoint.Slot.Y;
            }
        }
        /// <summary>
        /// Preview handler, so it runs as the press tunnels down before child elements handle it.
        /// Each panel flag is tested on its own and cleared after use, so one press performs each
        /// pending mode once.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (ParentPanel.DeleteAdding)
            {
                this.AddEnding();
                ParentPanel.DeleteAdding = false;
            }
            if (ParentPanel.ActionAdding)
            {
                this.AddAction();
                ParentPanel.ActionAdding = false;
            }
            if (ParentPanel.CommentConnectionAdding)
            {
                // With a line already present the press does nothing and CommentConnectionAdding
                // stays set. ActiveComment must be non-null whenever that flag is on.
                if (ConnectedLine != null)
                    return;
                Line myLine = new Line();
                myLine.X1 = Slot.X;
                myLine.Y1 = Slot.Y;
                myLine.X2 = ParentPanel.ActiveComment.Slot.X;
                myLine.Y2 = ParentPanel.ActiveComment.Slot.Y;
                DoubleCollection dashes = new DoubleCollection { 3, 1 };
                myLine.StrokeDashArray = dashes;
                myLine.Stroke = Brushes.Black;
                myLine.StrokeThickness = 1;
                ConnectedLine = myLine;
                Canvas.SetZIndex(myLine, 0);
                ParentPanel.ActiveComment.ConnectedLine = myLine;
                ParentPanel.Children.Add(myLine);
                ParentPanel.ActiveComment.IsConnected = true;
                ParentPanel.CommentConnectionAdding = false;
            }
        }

        public static readonly DependencyProperty DragThumbTemplateProperty =
            DependencyProperty.RegisterAttached("DragThumbTemplate",
            typeof(ControlTemplate),
            typeof(LifeLine));

        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }

        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }


        public bool AddAction()
        {
            // Always returns true; LastActionPoint grows by 55 per call, so from the starting 80
            // two calls leave 190.
            Action action = new Action(this);
            LastActionPoint += 55;
            return true;
        }
        /// <summary>
        /// Puts LastActionPoint 5 below the lowest action, so the next action goes under all of
        /// them. With no actions it is 80, as at the start.
        /// </summary>
        public void SetLastActionPoint()
        {
            LastActionPoint = 80;
            for (int i = 0; i < ConnectedActions.Count; i++)
                LastActionPoint = Math.Max(LastActionPoint, Canvas.GetTop(ConnectedActions[i]) + ConnectedActions[i].Height + 5);
        }
        /// <summary>
        /// Removes comments tied to the action's line, then the line, then the action from the
        /// canvas; it does not edit ConnectedActions and always returns true.
        /// </summary>
        public bool RemoveAction(Action elem)
        {
            if (elem.ConnectedLine != null)
            {
                for (int i = 0; i < ParentPanel.Comments.Count; i++)
                    if (ParentPanel.Comments[i].ConnectedLine == elem.ConnectedLine)
                    {
                        ParentPanel.Children.Remove(ParentPanel.Comments[i]);
                        ParentPanel.Comments.RemoveAt(i);
                    }

                this.ParentPanel.Children.Remove(elem.ConnectedLine);
            }
            this.ParentPanel.Children.Remove(elem);
            return true;
        }
        public bool AddEnding()
        {
            // Only one ending per lifeline; a second call returns false and changes nothing.
            if (this.EndPoint == null)
            {
                this.EndPoint = new Ending(this);
                this.EndPoint.Style = (Style)this.FindResource("EndingStyle");
                this.EndPoint.IsHitTestVisible = true;
                // 42.5 plus the 12.5 Slot offset puts the ending's Slot at left + 55, under the
                // lifeline's Slot; the top uses ActualHeight, which is 0 before the first layout
                // pass.
                Canvas.SetLeft(this.EndPoint, Canvas.GetLeft(this) + 42.5);
                Canvas.SetTop(this.EndPoint, Canvas.GetTop(this) + this.ActualHeight - 12.5);
                this.EndPoint.Slot = new Point(Canvas.GetLeft(this.EndPoint) + 12.5, Canvas.GetTop(this.EndPoint) + 12.5);
                this.ParentPanel.Children.Add(this.EndPoint);
                return true;
            }
            return false;
        }
        public bool RemoveEnding()
        {
            if (this.EndPoint != null)
            {
                // A comment linked to the ending goes with its dashed line.
                if (this.EndPoint.ConnectedLine != null)
                {
                    for (int i = 0; i < ParentPanel.Comments.Count; i++)
                        if (ParentPanel.Comments[i].ConnectedLine == EndPoint.ConnectedLine)
                        {
                            ParentPanel.Children.Remove(ParentPanel.Comments[i]);
                            ParentPanel.Comments.RemoveAt(i);
                        }
                    this.ParentPanel.Children.Remove(EndPoint.ConnectedLine);
                }
                this.ParentPanel.Children.Remove(this.EndPoint);
                this.EndPoint = null;
                return true;
            }
            return false;
        }
        public void UpdateConnections()
        {
        }
        public void SetBoardPoint()
        {
            // Each pass sets MinHeight from the lower of the lowest action so far and the next one,
            // taking its bottom minus 20. An empty list leaves MinHeight unchanged.
            int low = 0;
            // Example: with tops 100 and 200, both 50 high, at i = 1 the first is not lower, so
            // low becomes 1 and MinHeight is 200 + 50 - 20 = 230.
            for (int i = 1; i < ConnectedActions.Count; i++)
            {
                if (Canvas.GetTop(ConnectedActions[low]) > Canvas.GetTop(ConnectedActions[i]))
                    this.MinHeight = Canvas.GetTop(ConnectedActions[low]) + ConnectedActions[low].ActualHeight-20;
                else
                {
                    low = i;
                    this.MinHeight = Canvas.GetTop(ConnectedActions[i]) + ConnectedActions[i].ActualHeight-20;
                }
            }
            // The loop starts at 1, so a single action needs this case: top 135 and height 50 give
            // 165. Unlike SetLastActionPoint, this uses ActualHeight.
            if(ConnectedActions.Count==1)
                this.MinHeight = Canvas.GetTop(ConnectedActions[0]) + ConnectedActions[0].ActualHeight-20;
        }
    }
}
