using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using SequenceDiagram.Tools;
using SequenceDiagram.Elements;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Controls;
using Action = SequenceDiagram.Elements.Action;

namespace SequenceDiagram
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool empty = true;
        public List<TabItem> tabItems;
        public List<WorkPanel> Panels;
        private TabItem tabAdd;
        public MainWindow()
        {
            InitializeComponent();
            // Panels and tabItems are kept index-aligned: Panels[i] is the content of tabItems[i],
            // and the trailing "+" tab has no panel. Every toolbar handler relies on this through
            // Panels[tabCon.SelectedIndex].
            Panels = new List<WorkPanel>();
            tabItems = new List<TabItem>();
            // The "+" tab is a plain TabItem that acts as a button. It always stays the last entry
            // of tabItems, so new tabs are inserted just before it.
            tabAdd = new TabItem();
            tabAdd.Header = "+";
            tabAdd.MouseLeftButtonUp += tabAdd_MouseLeftButtonUp;
            tabItems.Add(tabAdd);
            // Runs while tabItems holds only "+", so count is 1 inside AddTabItem. The first tab
            // is therefore created without the naming dialog and is headed "Вкладка 1".
            AddTabItem();
            tabCon.DataContext = tabItems;
            tabCon.SelectedIndex = 0;
        }
        /// <summary>
        /// A click on "+" opens a new tab. AddTabItem signals a cancelled naming dialog by
        /// returning a tab with an empty Name that was never inserted.
        /// </summary>
        private void tabAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TabItem temp = AddTabItem();
            if (temp.Name != "")
            {
                // List<TabItem> raises no change notifications. Clearing and resetting DataContext
                // forces the TabControl to rebind and show the inserted tab.
                tabCon.DataContext = null;
                tabCon.DataContext = this.tabItems;
                this.tabCon.SelectedItem = temp;
            }
            else tabCon.SelectedIndex = 0;
        }
        /// <summary>
        /// When true, the default "Вкладка N" header and name are skipped. It is reset to false
        /// after every successful insert.
        /// </summary>
        public bool openEmpty = false;
        /// <summary>
        /// Creates a tab with its own WorkPanel and inserts it before "+". For example, with tabs
        /// [Вкладка 1, +], count is 2, so the header proposed is "Вкладка 2" and the Name is
        /// "Вкладка2".
        /// </summary>
        private TabItem AddTabItem()
        {
            int count = tabItems.Count;
            string header = "";
            TabItem tab = new TabItem();
            if (openEmpty == false)
            {
                tab.Header = string.Format("Вкладка {0}", count);
                header = tab.Header.ToString();
                // A non-empty Name marks a tab that was added. It stays "ВкладкаN" whatever header
                // the user gives, because a Name takes letters, digits and "_" only.
                tab.Name = header.Replace(" ", string.Empty);
            }

            // count > 1 means at least one real tab already exists, so the user is asked for a
            // header. The very first tab skips this dialog.
            if (count > 1)
            {
                TabName addtext = new TabName();
                addtext.txtTitle.Text = tab.Header.ToString();
                if (addtext.ShowDialog() == true)
                {
                    tab.Header = addtext.txtTitle.Text.Trim();
                    header = tab.Header.ToString();
                }
                else
                {
                    // An empty Name tells the caller that the dialog was cancelled. The tab is
                    // returned before it is added to Panels or tabItems, so both lists stay
                    // aligned.
                    tab.Name = "";
                    return tab;
                }
            }
            // The template places a close button next to the header, and that button passes this
            // tab itself as its CommandParameter.
            tab.HeaderTemplate = this.tabCon.FindResource("TabHeader") as DataTemplate;

            var panel = new WorkPanel();
            panel.Width = 1050;
            panel.Height = 800;
            // Panels.Add appends while tabItems.Insert places the tab at count - 1. Both land at
            // the same index because "+" has no panel.
            Panels.Add(panel);
            tab.Content = panel;

            tabItems.Insert(count - 1, tab);
            openEmpty = false;
            
            tab.MouseDoubleClick += new MouseButtonEventHandler(tab_MouseDoubleClick);
            return tab;
        }
        /// <summary>
        /// Double-clicking a tab renames only its Header. Name keeps its old value; the close
        /// button does not need it, as it passes the tab itself.
        /// </summary>
        void tab_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TabItem tabItem = sender as TabItem;
            TabName dialog = new TabName();
            dialog.rename = true;
            dialog.txtTitle.Text = tabItem.Header.ToString();
            if (dialog.ShowDialog() == true)
            {
                tabItem.Header = dialog.txtTitle.Text.Trim();
            }
        }
        /// <summary>
        /// The header template passes the tab itself, so tabs with the same name are told apart.
        /// </summary>
        private void btnDeleteTabItem_Click(object sender, RoutedEventArgs e)
        {
            var tabItem = ((System.Windows.Controls.Button)sender).CommandParameter as TabItem;
            
            if (tabItem != null)
            {
                // A Count of 2 means one real tab plus "+". At least one real tab must remain,
                // because the toolbar handlers index Panels by the selection.
                if (tabItems.Count == 2)
                {
                    MessageBox.Show("Нельзя удалить последнюю вкладку.");
                    return;
                }
                if (MessageBox.Show(String.Format("Вы уверены, что хотите удалить '{0}'?",
                                tabItem.Header.ToString()), "Удалить вкладку", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    TabItem s = (TabItem)tabCon.SelectedItem;
                    // The panel is removed first, while IndexOf can still locate the tab in
                    // tabItems. Reversing the two removals would give -1 here.
                    Panels.RemoveAt(tabItems.IndexOf(tabItem));
                    tabCon.DataContext = null;
                    tabItems.Remove(tabItem);
                    tabCon.DataContext = tabItems;
                    // If the deleted tab was the selected one, selection moves to the first tab
                    // rather than onto "+".
                    if (s == null || s.Equals(tabItem)) s = tabItems[0];
                    tabCon.SelectedItem = s;
                }
            }
        }
        /// <summary>
        /// Renders the panel to a 96-dpi PNG. The bitmap size is ActualWidth/ActualHeight truncated
        /// to whole pixels, so the panel must already be laid out, or the size is 0.
        /// </summary>
        private void CreateSaveBitmap(WorkPanel workPanel, string filename, Boolean vz)
        {
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((Int32)workPanel.ActualWidth, (Int32)workPanel.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            // Measure and Arrange at the current size make the panel render at the origin of the
            // bitmap with a settled layout.
            workPanel.Measure(new System.Windows.Size((int)workPanel.ActualWidth, (int)workPanel.ActualHeight));
            workPanel.Arrange(new Rect(new System.Windows.Size((int)workPanel.ActualWidth, (int)workPanel.ActualHeight)));
            renderTargetBitmap.Render(workPanel);
            // When vz is true, the same text is drawn at all four corners, using Width/Height
            // instead of Actual size. With the 1050x800 panel, the points are (10,0), (10,780),
            // (1000,0) and (1000,780).
            if (vz)
            {
                FormattedText ftxt1 = new FormattedText("XYZ-000", System.Globalization.CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface(this.FontFamily, FontStyles.Normal, FontWeights.Thin, new FontStretch()), this.FontSize, System.Windows.Media.Brushes.Chocolate);
                DrawingVisual drawingVisual2 = new DrawingVisual();
                DrawingContext drawingContext2 = drawingVisual2.RenderOpen();
                drawingContext2.DrawText(ftxt1, new System.Windows.Point(10, 0));
                drawingContext2.DrawText(ftxt1, new System.Windows.Point(10, (int)workPanel.Height - 20));
                drawingContext2.DrawText(ftxt1, new System.Windows.Point((int)workPanel.Width - 50, 0));
                drawingContext2.DrawText(ftxt1, new System.Windows.Point((int)workPanel.Width - 50, (int)workPanel.Height - 20));
                drawingContext2.Close();
                renderTargetBitmap.Render(drawingVisual2);
            }
            // The panel is rendered again after the watermark, so the diagram is composited over
            // the corner text.
            renderTargetBitmap.Render(workPanel);
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (Stream fileStream = File.Create(filename))
            {
                pngImage.Save(fileStream);
            }
        }
        /// <summary>
        /// Exports the selected tab as PNG, with or without the watermark. It returns true even
        /// when the dialog is cancelled and only returns false when an exception is caught.
        /// </summary>
        private bool SaveDiagramm(Boolean vz)
        {
            try
            {
                String filename = "diag";
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(filename);
                // Set filter for file extension and default file extension            
                saveFileDialog.Filter = "Изображение (.png)|*.png";
                saveFileDialog.DefaultExt = ".png";
                if (saveFileDialog.ShowDialog() == true && saveFileDialog.FilterIndex == 1)
                {
                    if (vz == false) CreateSaveBitmap(Panels[tabCon.SelectedIndex], saveFileDialog.FileName, false);
                    else CreateSaveBitmap(Panels[tabCon.SelectedIndex], saveFileDialog.FileName, true);
                }
                filename = saveFileDialog.FileName;
                return true;
            }
            catch
            {
                MessageBox.Show("Ошибка сохранения", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the .sqs text format, one value per line. The open handler reads these lines back
        /// strictly in the same order, so any field added, removed or reordered here must change
        /// there too.
        /// </summary>
        private void ExportToFormat(string path)
        {
            FileInfo t = new FileInfo(path);
            using StreamWriter sw = t.CreateText();
            int countVkladok = Panels.Count();
            // The first line is the tab count. It is followed by one "Vkladka Start" ...
            // "EndVkladka" block per panel, and the header is taken from tabItems at the same
            // index.
            sw.WriteLine(countVkladok);
            for (int i = 0; i < Panels.Count(); i++)
            {
                var panel = Panels[i];
                sw.WriteLine("Vkladka Start");
                sw.WriteLine(tabItems[i].Header);

                int count = panel.LifeLines.Count;
                sw.WriteLine(count.ToString());
                for (int j = 0; j < count; j++)
                {
                    LifeLine liifeLine = panel.LifeLines[j];
                    var Height = liifeLine.Height;
                    sw.WriteLine(Height.ToString());
                    var liLeft = Canvas.GetLeft(liifeLine);
                    sw.WriteLine(liLeft);
                    var liTop = Canvas.GetTop(liifeLine);
                    sw.WriteLine(liTop);
                    // Only a true/false flag is stored. On load, "true" calls AddEnding to
                    // recreate the end point.
                    if (liifeLine.EndPoint != null)
                    {
                        sw.WriteLine("true");
                    }
                    else { sw.WriteLine("false"); }
                    var Textt = liifeLine.text.Text;
                    sw.WriteLine(Textt);
                    // "Yes"/"No" marks an optional dashed line, and four coordinates follow only
                    // after "Yes". The action block below uses lowercase "yes"/"no", and the
                    // reader compares case-sensitively.
                    if (liifeLine.ConnectedLine != null)
                    {
                        var t2 = liifeLine.ConnectedLine;
                        sw.WriteLine("Yes");
                        sw.WriteLine(t2.X1.ToString());
                        sw.WriteLine(t2.Y1.ToString());
                        sw.WriteLine(t2.X2.ToString());
                        sw.WriteLine(t2.Y2.ToString());
                    }
                    else { sw.WriteLine("No"); }
                    int count2 = liifeLine.ConnectedActions.Count;
                    sw.WriteLine(count2.ToString());
                    for (int k = 0; k < count2; k++)
                    {
                        // The action Id is saved so that messages can be reconnected to their
                        // receiver action by Guid on load.
                        sw.WriteLine(liifeLine.ConnectedActions[k].Id);
                        Action action = liifeLine.ConnectedActions[k];
                        var height2 = action.Height;
                        sw.WriteLine(height2.ToString());
                        var actionLeft = Canvas.GetLeft(action);
                        sw.WriteLine(actionLeft.ToString());
                        var actionTop = Canvas.GetTop(action);
                        sw.WriteLine(actionTop.ToString());
                        if (action.ConnectedLine != null)
                        {
                            var actionLine = action.ConnectedLine;
                            sw.WriteLine("yes");
                            sw.WriteLine(actionLine.X1.ToString());
                            sw.WriteLine(actionLine.Y1.ToString());
                            sw.WriteLine(actionLine.X2.ToString());
                            sw.WriteLine(actionLine.Y2.ToString());
                        }
                        else { sw.WriteLine("no"); }

                        // The count comes first so the reader knows how many message records
                        // follow. Only messages whose Source is this action are counted and
                        // written. This records each message once, on its sender, even though the
                        // receiver's ConnectedMessages may also list it.
                        int countt = action.ConnectedMessages.Count;
                        int zz = 0;
                        for (int jj = 0; jj < countt; jj++)
                        {
                            if (action.ConnectedMessages[jj].Source.Id == liifeLine.ConnectedActions[k].Id) zz++;
                        }
                        sw.WriteLine(zz.ToString());
                        for (int a = 0; a < countt; a++)
                        {
                            Message mess = action.ConnectedMessages[a];
                            if (mess.Source.Id == liifeLine.ConnectedActions[k].Id)
                            {
                                // The enum is written by name. The reader treats "Synch" as
                                // synchronous and any other text as asynchronous.
                                sw.WriteLine(mess.MessageType);
                                var messLeft = Canvas.GetLeft(mess);
                                sw.WriteLine(messLeft.ToString());
                                var messTop = Canvas.GetTop(mess);
                                sw.WriteLine(messTop.ToString());
                                var idRecevier = mess.Receiver.Id;
                                sw.WriteLine(idRecevier);
                                var messText = mess.Text;
                                sw.WriteLine(messText);
                                if (mess.ConnectedLine != null)
                                {
                                    var messLine = mess.ConnectedLine;
                                    sw.WriteLine("Yes");
                                    sw.WriteLine(messLine.X1.ToString());
                                    sw.WriteLine(messLine.Y1.ToString());
                                    sw.WriteLine(messLine.X2.ToString());
                                    sw.WriteLine(messLine.Y2.ToString());
                                }
                                else { sw.WriteLine("No"); }
                            }

                        }
                    }


                }

                int countComment = panel.Comments.Count();
                sw.WriteLine(countComment.ToString());
                for (int j = 0; j < countComment; j++)
                {
                    Comment com = panel.Comments[j];
                    var comLeft = Canvas.GetLeft(com);
                    sw.WriteLine(comLeft.ToString());
                    var comTop = Canvas.GetTop(com);
                    sw.WriteLine(comTop.ToString());
                    var comText = com.text.Text;
                    sw.WriteLine(comText);
                    if (com.IsConnected == true)
                    {
                        sw.WriteLine("true");
                        // Only the slot point is saved for a connected comment. On load, it is
                        // reattached to whichever recreated line ends exactly at that point.
                        sw.WriteLine(com.Slot.X.ToString());
                        sw.WriteLine(com.Slot.Y.ToString());
                    }
                    else sw.WriteLine("false");
                }
                sw.WriteLine("EndVkladka");
            }

            sw.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Как при запуске: одна пустая "Вкладка 1" и "+".
            Panels.Clear();
            tabItems.RemoveRange(0, tabItems.Count - 1);
            AddTabItem();
            tabCon.DataContext = null;
            tabCon.DataContext = tabItems;
            tabCon.SelectedIndex = 0;
        }

        /// <summary>
        /// Replaces every tab with the contents of an .sqs file, mirroring ExportToFormat line by
        /// line. Any exception leaves whatever was loaded so far on screen and shows a warning.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                String filename;
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Sqs-sequence (.sqs)|*.sqs";
                openFileDialog.DefaultExt = ".sqs";
                if (openFileDialog.ShowDialog() == true)
                {
                    filename = openFileDialog.FileName;
                    using StreamReader sr = new StreamReader(filename);
                    int CountOfVkladkas = Convert.ToInt32(sr.ReadLine());
                    // New lists and a new "+" tab are created rather than clearing the old ones.
                    // The previous tabs are dropped when DataContext is rebound.
                    tabItems = new List<TabItem>();
                    tabAdd = new TabItem();
                    Panels = new List<WorkPanel>();
                    tabAdd.Header = "+";
                    tabAdd.MouseLeftButtonUp += tabAdd_MouseLeftButtonUp;
                    tabItems.Add(tabAdd);
                    this.tabCon.DataContext = null;
                    this.tabCon.DataContext = tabItems;
                    for (int vk = 0; vk < CountOfVkladkas; vk++)
                    {
                        // Discards the "Vkladka Start" marker.
                        sr.ReadLine();
                        // Message data is buffered in parallel lists, one index per message.
                        // Messages are only created after all lifelines and actions of the tab
                        // exist, because a receiver may sit on a lifeline read later.
                        List<Guid> source = new List<Guid>();
                        List<Guid> receiver = new List<Guid>();
                        List<double> top = new List<double>();
                        List<EMessageType> messType = new List<EMessageType>();
                        List<String> Mtext = new List<String>();
                        // Collects every dashed line recreated in this tab, so that connected
                        // comments can find their line by its end point.
                        List<Line> connectedLines = new List<Line>();
                        List<String> conLi = new List<String>();
                        List<double> x1 = new List<double>();
                        List<double> y1 = new List<double>();
                        List<double> x2 = new List<double>();
                        List<double> y2 = new List<double>();
                        int zzaa = 0;
                        int count1 = tabItems.Count;
                        TabItem tab = new TabItem();
                        tab.HeaderTemplate = this.tabCon.FindResource("TabHeader") as DataTemplate;
                        var panel = new WorkPanel();
                        panel.Width = 1050;
                        panel.Height = 800;
                        Panels.Add(panel);
                        tab.Content = panel;

                        tabItems.Insert(count1 - 1, tab);
                        openEmpty = false;

                        tab.MouseDoubleClick += new MouseButtonEventHandler(tab_MouseDoubleClick);
                        string newTabName = sr.ReadLine();
                        tab.Header = newTabName;

                        // The tab gets a Name as AddTabItem gives it, not the header, which may not be
                        // a valid Name. So it is always selected, and the panel fetched back by
                        // SelectedIndex is its own, because "+" is last.
                        tab.Name = string.Format("Вкладка{0}", count1);

                        if (tab.Name != "")
                        {
                            tabCon.DataContext = null;
                            tabCon.DataContext = tabItems;
                            tabCon.SelectedItem = tab;
                        }
                        else tabCon.SelectedIndex = 0;
                        panel = Panels[tabCon.SelectedIndex];
                        int countOfLIne = Convert.ToInt32(sr.ReadLine());
                        for (int i = 0; i < countOfLIne; i++)
                        {
                            LifeLine lift = new LifeLine(panel);
                            lift.Height = Convert.ToDouble(sr.ReadLine());
                            var lifeLineLeft = sr.ReadLine();
                            Canvas.SetLeft(lift, Convert.ToDouble(lifeLineLeft));
                            Canvas.SetTop(lift, Convert.ToDouble(sr.ReadLine()));
                            lift.Slot = new Point(Canvas.GetLeft(lift) + 55, Canvas.GetTop(lift) + 25);
                            panel.SetLastLifeLinePosition();
                            var endPoint = sr.ReadLine();
                            if (endPoint == "true") lift.AddEnding();
                            var liText = sr.ReadLine();
                            lift.text.Text = liText;
                            var connectedLife = sr.ReadLine();
                            if (connectedLife == "Yes")
                            {
                                double connectedLifeX1 = Convert.ToDouble(sr.ReadLine());
                                double connectedLifeY1 = Convert.ToDouble(sr.ReadLine());
                                double connectedLifeX2 = Convert.ToDouble(sr.ReadLine());
                                double connectedLifeY2 = Convert.ToDouble(sr.ReadLine());

                                Line l = new Line();
                                l.X1 = connectedLifeX1;
                                l.Y1 = connectedLifeY1;
                                l.X2 = connectedLifeX2;
                                l.Y2 = connectedLifeY2;
                                Double[] mas = { 3, 1 };
                                l.StrokeDashArray = new DoubleCollection(mas);
                                l.Stroke = System.Windows.Media.Brushes.Black;
                                l.StrokeThickness = 1;
                                lift.ConnectedLine = l;
                                Panel.SetZIndex(l, 0);
                                panel.Children.Add(l);
                                connectedLines.Add(l);
                            }
                            int n = Convert.ToInt32(sr.ReadLine());
                            for (int j = 0; j < n; j++)
                            {
                                Guid guid_a = new Guid(sr.ReadLine());
                                Action act = new Action(lift);
                                act.Id = guid_a;
                                double act_h = Convert.ToDouble(sr.ReadLine());
                                act.Height = act_h;
                                double actLeft = Convert.ToDouble(sr.ReadLine());
                                Canvas.SetLeft(act, actLeft);
                                Canvas.SetTop(act, Convert.ToDouble(sr.ReadLine()));
                                act.Slot = new Point(actLeft + act.MaxWidth / 2, Canvas.GetTop(act) + act.Height / 2);
                                var actLine = sr.ReadLine();
                                if (actLine == "yes")
                                {
                                    double lX1 = Convert.ToDouble(sr.ReadLine());
                                    double lY1 = Convert.ToDouble(sr.ReadLine());
                                    double lX2 = Convert.ToDouble(sr.ReadLine());
                                    double lY2 = Convert.ToDouble(sr.ReadLine());
                                    Line ln = new Line();
                                    ln.X1 = lX1;
                                    ln.Y1 = lY1;
                                    ln.X2 = lX2;
                                    ln.Y2 = lY2;
                                    Double[] mass = { 3, 1 };
                                    ln.StrokeDashArray = new DoubleCollection(mass);
                                    ln.Stroke = System.Windows.Media.Brushes.Black;
                                    ln.StrokeThickness = 1;
                                    act.ConnectedLine = ln;
                                    Panel.SetZIndex(ln, 0);
                                    panel.Children.Add(ln);
                                    connectedLines.Add(ln);
                                }
                                zzaa = Convert.ToInt32(sr.ReadLine());
                                for (int z = 0; z < zzaa; z++)
                                {
                                    String Messg = sr.ReadLine();
                                    var mestype = EMessageType.Synch;
                                    if (Messg == "Synch")
                                        mestype = EMessageType.Synch;
                                    else mestype = EMessageType.Asynch;
                                    var mesLeft = Convert.ToDouble(sr.ReadLine());
                                    var messTop = Convert.ToDouble(sr.ReadLine());
                                    top.Add(messTop);
                                    var receive = new Guid(sr.ReadLine());
                                    receiver.Add(receive);
                                    source.Add(guid_a);
                                    messType.Add(mestype);
                                    var messText = sr.ReadLine();
                                    Mtext.Add(messText);
                                    var lineee = sr.ReadLine();
                                    if (lineee == "Yes")
                                    {
                                        conLi.Add("yes");
                                        var s1 = Convert.ToDouble(sr.ReadLine());
                                        x1.Add(s1); var s2 = Convert.ToDouble(sr.ReadLine()); y1.Add(s2);
                                        var s3 = Convert.ToDouble(sr.ReadLine()); x2.Add(s3);
                                        var s4 = Convert.ToDouble(sr.ReadLine()); y2.Add(s4);
                                    }
                                    else
                                    {
                                        // Messages without a line still get -1 placeholders, so
                                        // x1/y1/x2/y2 stay index-aligned with the other buffered
                                        // lists.
                                        conLi.Add("no"); x1.Add(-1); y1.Add(-1);
                                        x2.Add(-1); y2.Add(-1);
                                    }
                                }
                            }
                            // Новый фокус встанет под самым нижним, как после перетаскивания.
                            lift.SetLastActionPoint();
                        }
                        // Resolves each buffered message's source and receiver actions by Guid
                        // across all lifelines of this panel. If an Id matches none, s or r stays
                        // null.
                        for (int lk = 0; lk < receiver.Count; lk++)
                        {
                            Action s = null; Action r = null;
                            for (int i = 0; i < panel.LifeLines.Count; i++)
                            {
                                LifeLine l = panel.LifeLines[i];
                                int count = l.ConnectedActions.Count;
                                for (int j = 0; j < count; j++)
                                {
                                    if (l.ConnectedActions[j].Id == source[lk])
                                    {
                                        s = l.ConnectedActions[j];
                                    }
                                }
                            }
                            for (int i = 0; i < panel.LifeLines.Count; i++)
                            {
                                LifeLine l = panel.LifeLines[i];
                                int count = l.ConnectedActions.Count;
                                for (int j = 0; j < count; j++)
                                {
                                    if (l.ConnectedActions[j].Id == receiver[lk])
                                    {
                                        r = l.ConnectedActions[j];
                                    }
                                }
                            }
                            Message newMessage = new Message(s, r, messType[lk]);
                            newMessage.Text = Mtext[lk];


                            // Only Top is restored. The saved Left value is read but not applied, as
                            // the message is laid out between its two actions; UpdateText shows its text.
                            Canvas.SetTop(newMessage, top[lk]);
                            newMessage.Slot = new Point(Canvas.GetLeft(newMessage) + newMessage.Width / 2, top[lk] + newMessage.Height / 2 + 10);
                            newMessage.UpdateText();
                            if (conLi[lk] == "yes")
                            {
                                Line l = new Line();
                                l.X1 = x1[lk];
                                l.Y1 = y1[lk];
                                l.X2 = x2[lk];
                                l.Y2 = y2[lk];
                                Double[] mass = { 3, 1 };
                                l.StrokeDashArray = new DoubleCollection(mass);
                                l.Stroke = System.Windows.Media.Brushes.Black;
                                l.StrokeThickness = 1;
                                newMessage.ConnectedLine = l;
                                Panel.SetZIndex(l, 0);
                                panel.Children.Add(l);
                                connectedLines.Add(l);
                            }
                        }
                        int countOfComments = Convert.ToInt32(sr.ReadLine());
                        for (int i = 0; i < countOfComments; i++)
                        {
                            Comment com = new Comment(panel);
                            var cleft = Convert.ToDouble(sr.ReadLine());
                            Canvas.SetLeft(com, cleft);
                            var ctop = Convert.ToDouble(sr.ReadLine());
                            Canvas.SetTop(com, ctop);
                            var ctext = sr.ReadLine();
                            com.text.Text = ctext;
                            panel.Comments.Add(com);
                            panel.Children.Add(com);
                            com.Slot = new Point(cleft + 55, ctop + 25);
                            var coonnC = sr.ReadLine();
                            if (coonnC == "true")
                            {
                                var coonnX = Convert.ToDouble(sr.ReadLine());
                                var coonnY = Convert.ToDouble(sr.ReadLine());
                                com.IsConnected = true;
                                for (int j = 0; j < connectedLines.Count; j++)
                                {
                                    // Matching uses exact double equality against the line's end
                                    // point. It works because both values come from the same saved
                                    // text; if several lines match, the last one wins.
                                    if (coonnX == connectedLines[j].X2 && coonnY == connectedLines[j].Y2)
                                    {
                                        com.ConnectedLine = connectedLines[j];
                                        com.Slot.X = coonnX;
                                        com.Slot.Y = coonnY;
                                    }
                                }

                            }
                            else com.IsConnected = false;
                        }
                        // Discards the "EndVkladka" marker.
                        sr.ReadLine();
                    }
                    sr.Close();
                }
                filename = openFileDialog.FileName;
            }
            catch
            {
                MessageBox.Show("Ошибка открытия. Данные могут отображаться некорректно", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            SaveDiagramm(false);
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                String filename = "diag";
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(filename);
                // Set filter for file extension and default file extension            
                saveFileDialog.Filter = "Sqs-sequence (.sqs)|*.sqs";
                saveFileDialog.DefaultExt = ".sqs";
                // The filter has a single entry, so FilterIndex == 1 holds whenever the dialog is
                // confirmed.
                saveFileDialog.Filter = "Sqs-sequence (.sqs)|*.sqs";
                if (saveFileDialog.ShowDialog() == true && saveFileDialog.FilterIndex == 1)
                {
                    // Save document
                    string path = saveFileDialog.FileName;
                    ExportToFormat(path);
                }
                filename = saveFileDialog.FileName;
            }
            catch
            {
                MessageBox.Show("Ошибка сохранения", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            SaveDiagramm(true);
        }

        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                // Prints only the panel of the selected tab.
                printDialog.PrintVisual(Panels[tabCon.SelectedIndex], "WPF Diagram");
            }
        }

        /// <summary>
        /// Each toolbar button switches the current panel into one mode and clears the others, so
        /// at most one adding/deleting flag is set at a time. Source is reset so that a
        /// half-started message is discarded.
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].DeleteAdding = true;
            Panels[tabCon.SelectedIndex].ActionAdding = false;
            Panels[tabCon.SelectedIndex].MessageAdding = false;
            Panels[tabCon.SelectedIndex].Source = null;
            Panels[tabCon.SelectedIndex].CommentAdding = false;
        }

        private void btn_Action_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].ActionAdding = true;
            Panels[tabCon.SelectedIndex].MessageAdding = false;
            Panels[tabCon.SelectedIndex].Source = null;
            Panels[tabCon.SelectedIndex].DeleteAdding = false;
            Panels[tabCon.SelectedIndex].CommentAdding = false;
        }

        private void btn_Message_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].MessageAdding = true;
            Panels[tabCon.SelectedIndex].MessageType = EMessageType.Asynch;
            Panels[tabCon.SelectedIndex].ActionAdding = false;
            Panels[tabCon.SelectedIndex].DeleteAdding = false;
            Panels[tabCon.SelectedIndex].CommentAdding = false;
        }

        private void btn_ParallelCall_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].MessageAdding = true;
            Panels[tabCon.SelectedIndex].MessageType = EMessageType.Synch;
            Panels[tabCon.SelectedIndex].ActionAdding = false;
            Panels[tabCon.SelectedIndex].DeleteAdding = false;
            Panels[tabCon.SelectedIndex].CommentAdding = false;
        }

        private void btnObject_Click(object sender, RoutedEventArgs e)
        {
            // The number of lifelines is capped by the panel's CountOfLines.
            if (Panels[tabCon.SelectedIndex].LifeLines.Count < Panels[tabCon.SelectedIndex].CountOfLines)
            {
                LifeLine lifeLine = new LifeLine(Panels[tabCon.SelectedIndex]);
                // The next lifeline goes to the first free place, 130 units apart from 20, so it
                // never lands on one that stands there.
                Panels[tabCon.SelectedIndex].SetLastLifeLinePosition();
            }
            else
                MessageBox.Show("Максимальное число линий жизни", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        private void btn_Comment_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].MessageAdding = false;
            Panels[tabCon.SelectedIndex].MessageType = EMessageType.Synch;
            Panels[tabCon.SelectedIndex].ActionAdding = false;
            Panels[tabCon.SelectedIndex].DeleteAdding = false;
            Panels[tabCon.SelectedIndex].CommentAdding = true;
        }
    }
}
