using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SequenceDiagram.Elements;
using System.Windows.Controls.Primitives;
using Action = SequenceDiagram.Elements.Action;

namespace SequenceDiagram.Tools
{
    /// <summary>
    /// Canvas that holds every diagram element. The Adding flags decide what the next click on an
    /// element or on the canvas does.
    /// </summary>
    public class WorkPanel:Canvas
    {
        //Списки всех объектов
        public List<LifeLine> LifeLines;
        public List<Comment> Comments;

        public double LastLifeLinePosition;

        public bool DeleteAdding;
        public bool ActionAdding;
        public int CountOfLines;//количество экземпляров класса линии жизни для последующей нумерации в образце диаграммы
        public bool MessageAdding;
        public bool CommentAdding,CommentConnectionAdding;//события для переводов работы программы в соответствующие режимы
        public EMessageType MessageType;
        //"букмарки" для сообщений,чтобы добавить к объекту
        public Action Source,Receiver;
        public Comment ActiveComment;
        public WorkPanel()
        {
            // A transparent background, unlike a null one, can be hit-tested, so clicks on empty
            // canvas areas reach OnMouseDown.
            Background = Brushes.Transparent;                
            LifeLines = new List<LifeLine>();
            Comments = new List<Comment>();

            LastLifeLinePosition = 20;
            CountOfLines = 8;

            DeleteAdding = false;
            ActionAdding = false;                   

            MessageAdding = false;
            Source = null;
            Receiver = null;
        }
        /// <summary>
        /// Puts LastLifeLinePosition at the first place, from 20 in steps of 130, where no lifeline
        /// stands, so a new lifeline takes a freed place and never lands on another.
        /// </summary>
        public void SetLastLifeLinePosition()
        {
            LastLifeLinePosition = 20;
            while (LifeLines.Exists(l => Math.Abs(Canvas.GetLeft(l) - LastLifeLinePosition) < 110))
                LastLifeLinePosition += 130;
        }
        #region Events
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            //добавление комментариев
            if (CommentAdding&&e.LeftButton == MouseButtonState.Pressed)
            {
                Comment newcomment = new Comment(this);
                Point mousepos = e.GetPosition(this);
                Canvas.SetLeft(newcomment, mousepos.X);
                Canvas.SetTop(newcomment, mousepos.Y);
                // The attach point is offset from the click, so a click at (100, 200) gives Slot
                // (160, 230).
                newcomment.Slot = new Point(mousepos.X+60,mousepos.Y+30);
                CommentAdding = false;
                Children.Add(newcomment);
                Comments.Add(newcomment);
            }
        }
        #endregion
    }
}
