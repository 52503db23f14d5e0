/*
 * Main window of a sequence-diagram editor that keeps one WorkPanel per tab and offers menu
 * commands to create, open, save, export and print diagrams. tabItems and Panels run in parallel:
 * the tab at index i shows Panels[i], and the "+" tab stays last in tabItems with no panel of its
 * own. New tabs come from AddTabItem or from the open handler, and both insert just before "+" and
 * append the panel. Every handler that acts on the current diagram indexes Panels by
 * tabCon.SelectedIndex. Export writes a text format with one value per line, and the open handler
 * reads it back in the same order, creating messages only after all of a tab's actions exist.
 */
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
        /// <summary>
        /// Items shown by tabCon; every insertion goes at Count - 1, so the "+" tab is kept as the
        /// last entry.
        /// </summary>
        public List<TabItem> tabItems;
        /// <summary>
        /// One panel per diagram tab, in the same order as tabItems, so Panels[i] is the content of
        /// tabItems[i].
        /// </summary>
        public List<WorkPanel> Panels;
        private TabItem tabAdd;
        /// <summary>
        /// The "+" tab goes in first so that AddTabItem, which inserts at Count - 1, places the
        /// first tab before it. Count is 1 at that call, so the tab gets the header "Вкладка 1"
        /// without a name dialog, and index 0 is selected afterwards.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Panels = new List<WorkPanel>();
            tabItems = new List<TabItem>();
            tabAdd = new TabItem();
            tabAdd.Header = "+";
            // Clicking "+" adds a new tab instead of just showing the "+" tab.
            tabAdd.MouseLeftButtonUp += tabAdd_MouseLeftButtonUp;
            tabItems.Add(tabAdd);
            AddTabItem();
            tabCon.DataContext = tabItems;
            tabCon.SelectedIndex = 0;
        }
        /// <summary>
        /// AddTabItem returns a tab with an empty Name when its dialog was cancelled and nothing
        /// was inserted; in that case the first tab is selected instead of the new one.
        /// </summary>
        private void tabAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TabItem temp = AddTabItem();
            if (temp.Name != "")
            {
                // List<TabItem> sends no change notifications, so DataContext is cleared and set
                // again to make tabCon read the updated list before the new tab is selected.
                tabCon.DataContext = null;
                tabCon.DataContext = this.tabItems;
                this.tabCon.SelectedItem = temp;
            }
            else tabCon.SelectedIndex = 0;
        }
        public bool openEmpty = false;
        /// <summary>
        /// Creates a tab with its own 1050x800 WorkPanel, inserts it just before "+" and returns
        /// it. The default header counts the items including "+": with [Вкладка 1, +] the count is
        /// 2, which gives "Вкладка 2". After the first tab a name dialog is shown; on cancel the
        /// tab is returned unused with an empty Name, and neither list changes.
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

            // Count is 1 only while the list holds just "+", as in the constructor and in New, so
            // the first tab is made without asking.
            if (count > 1)
            {
                TabName addtext = new TabName();
                addtext.txtTitle.Text = tab.Header.ToString();
                if (addtext.ShowDialog() == true)
                {
                    // The trimmed dialog text replaces the header; Name keeps the value set above.
                    tab.Header = addtext.txtTitle.Text.Trim();
                    header = tab.Header.ToString();
                }
                else
                {
                    tab.Name = "";
                    return tab;
                }
            }
            // The template places a close button next to the header, and that button passes this
            // tab itself as its CommandParameter.
            tab.HeaderTemplate = this.tabCon.FindResource("TabHeader") as DataTemplate;

            // The panel is appended to Panels while the tab is inserted at Count - 1, before "+",
            // which keeps both lists at the same index.
            var panel = new WorkPanel();
            panel.Width = 1050;
            panel.Height = 800;
            Panels.Add(panel);
            tab.Content = panel;

            tabItems.Insert(count - 1, tab);
            openEmpty = false;
            
            // A double-click opens the rename dialog for this tab.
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
            // CommandParameter is the tab itself; when it is not a TabItem the result is null and
            // nothing happens.
            var tabItem = ((System.Windows.Controls.Button)sender).CommandParameter as TabItem;
            
            if (tabItem != null)
            {
                // Two items means one diagram tab plus "+", so the last diagram cannot be removed.
                if (tabItems.Count == 2)
                {
                    MessageBox.Show("Нельзя удалить последнюю вкладку.");
                    return;
                }
                if (MessageBox.Show(String.Format("Вы уверены, что хотите удалить '{0}'?",
                                tabItem.Header.ToString()), "Удалить вкладку", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The current selection is kept so it can be restored after rebinding; if the
                    // deleted tab was the selected one, the first tab is selected instead.
                    TabItem s = (TabItem)tabCon.SelectedItem;
                    // The panel goes first, at the tab's index, while that index is still valid;
                    // removing the tab first would make IndexOf return -1 and RemoveAt throw.
                    // Example: with [A, B, +], deleting B removes Panels[1].
                    Panels.RemoveAt(tabItems.IndexOf(tabItem));
                    tabCon.DataContext = null;
                    tabItems.Remove(tabItem);
                    tabCon.DataContext = tabItems;
                    if (s == null || s.Equals(tabItem)) s = tabItems[0];
                    tabCon.SelectedItem = s;
                }
            }
        }
        /// <summary>
        /// Renders workPanel into a PNG file at 96 DPI, at the panel's current rendered size
        /// truncated to whole pixels (1050.6 becomes 1050). File.Create replaces an existing file
        /// with the same name.
        /// </summary>
        private void CreateSaveBitmap(WorkPanel workPanel, string filename, Boolean watermark)
        {
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((Int32)workPanel.ActualWidth, (Int32)workPanel.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            // Measure and Arrange lay the panel out at the origin with its current size, so the
            // capture starts at its top-left corner rather than at its position inside the window.
            workPanel.Measure(new System.Windows.Size((int)workPanel.ActualWidth, (int)workPanel.ActualHeight));
            workPanel.Arrange(new Rect(new System.Windows.Size((int)workPanel.ActualWidth, (int)workPanel.ActualHeight)));
            renderTargetBitmap.Render(workPanel);
            // When watermark is true, the same text is drawn at all four corners, using Width/Height
            // instead of Actual size. With the 1050x800 panel, the points are (10,0), (10,780),
            // (1000,0) and (1000,780).
            if (watermark)
            {
                FormattedText watermarkText = new FormattedText("XYZ-000", System.Globalization.CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface(this.FontFamily, FontStyles.Normal, FontWeights.Thin, new FontStretch()), this.FontSize, System.Windows.Media.Brushes.Chocolate);
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawText(watermarkText, new System.Windows.Point(10, 0));
                drawingContext.DrawText(watermarkText, new System.Windows.Point(10, (int)workPanel.Height - 20));
                drawingContext.DrawText(watermarkText, new System.Windows.Point((int)workPanel.Width - 50, 0));
                drawingContext.DrawText(watermarkText, new System.Windows.Point((int)workPanel.Width - 50, (int)workPanel.Height - 20));
                drawingContext.Close();
                renderTargetBitmap.Render(drawingVisual);
            }
            renderTargetBitmap.Render(workPanel);
            // The encoder gets a single frame, built from the bitmap after all Render calls.
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (Stream fileStream = File.Create(filename))
            {
                pngImage.Save(fileStream);
            }
        }
        /// <summary>
        /// Asks for a .png path and saves the selected tab's panel through CreateSaveBitmap. It
        /// returns false only when an exception is thrown, after showing an error box; a cancelled
        /// dialog also returns true.
        /// </summary>
        private bool SaveDiagramm(Boolean watermark)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "diag";
                // Set filter for file extension and default file extension            
                saveFileDialog.Filter = "Изображение (.png)|*.png";
                saveFileDialog.DefaultExt = ".png";
                // The filter has a single entry, so FilterIndex 1 is the PNG filter. Panels is
                // indexed by the selected tab, which depends on the two lists staying parallel.
                if (saveFileDialog.ShowDialog() == true && saveFileDialog.FilterIndex == 1)
                {
                    CreateSaveBitmap(Panels[tabCon.SelectedIndex], saveFileDialog.FileName, watermark);
                }
                return true;
            }
            catch
            {
                MessageBox.Show("Ошибка сохранения", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes every tab to path as plain text, one value per line, in the exact order
        /// MenuItem_Click_1 reads them back. The file starts with the tab count. For each tab it
        /// holds the marker "Vkladka Start", the header, the lifelines with their actions and sent
        /// messages, the comments and the marker "EndVkladka". Each list is preceded by its count
        /// so that the reader knows how many entries follow.
        /// </summary>
        private void ExportToFormat(string path)
        {
            using StreamWriter sw = new FileInfo(path).CreateText();
            sw.WriteLine(Panels.Count());
            for (int i = 0; i < Panels.Count(); i++)
            {
                // Panels[i] pairs with tabItems[i]; "+" is last in tabItems and has no panel, so
                // the loop never reaches it.
                var panel = Panels[i];
                sw.WriteLine("Vkladka Start");
                sw.WriteLine(tabItems[i].Header);

                int count = panel.LifeLines.Count;
                sw.WriteLine(count.ToString());
                for (int j = 0; j < count; j++)
                {
                    LifeLine lifeLine = panel.LifeLines[j];
                    // A lifeline record holds its height, left, top, "true" or "false" for an
                    // ending and the caption text. It ends with "Yes" followed by the four end
                    // points of its connected line, or with "No".
                    sw.WriteLine(lifeLine.Height.ToString());
                    sw.WriteLine(Canvas.GetLeft(lifeLine));
                    sw.WriteLine(Canvas.GetTop(lifeLine));
                    if (lifeLine.EndPoint != null)
                    {
                        sw.WriteLine("true");
                    }
                    else { sw.WriteLine("false"); }
                    sw.WriteLine(lifeLine.text.Text);
                    if (lifeLine.ConnectedLine != null)
                    {
                        var lifeLineLine = lifeLine.ConnectedLine;
                        sw.WriteLine("Yes");
                        sw.WriteLine(lifeLineLine.X1.ToString());
                        sw.WriteLine(lifeLineLine.Y1.ToString());
                        sw.WriteLine(lifeLineLine.X2.ToString());
                        sw.WriteLine(lifeLineLine.Y2.ToString());
                    }
                    else { sw.WriteLine("No"); }
                    // Action records hold the Id, height, left, top and then "yes"/"no" in lower
                    // case plus the line points; the reader compares every flag exactly, so each
                    // flag's case must match its reader.
                    int countOfActions = lifeLine.ConnectedActions.Count;
                    sw.WriteLine(countOfActions.ToString());
                    for (int k = 0; k < countOfActions; k++)
                    {
                        Action action = lifeLine.ConnectedActions[k];
                        sw.WriteLine(action.Id);
                        sw.WriteLine(action.Height.ToString());
                        sw.WriteLine(Canvas.GetLeft(action).ToString());
                        sw.WriteLine(Canvas.GetTop(action).ToString());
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

                        // Messages are counted in a first pass because the count has to be written
                        // before the entries. Only messages whose Source Id equals this action's
                        // Id are counted and written, so a message in this list whose Source is
                        // another action is skipped here and written under its Source.
                        int countOfMessages = action.ConnectedMessages.Count;
                        int countOfSent = 0;
                        for (int a = 0; a < countOfMessages; a++)
                        {
                            if (action.ConnectedMessages[a].Source.Id == action.Id) countOfSent++;
                        }
                        sw.WriteLine(countOfSent.ToString());
                        for (int a = 0; a < countOfMessages; a++)
                        {
                            Message mess = action.ConnectedMessages[a];
                            if (mess.Source.Id == action.Id)
                            {
                                // MessageType is written by its enum name; the reader maps "Synch"
                                // to Synch and any other text to Asynch.
                                sw.WriteLine(mess.MessageType);
                                sw.WriteLine(Canvas.GetLeft(mess).ToString());
                                sw.WriteLine(Canvas.GetTop(mess).ToString());
                                sw.WriteLine(mess.Receiver.Id);
                                sw.WriteLine(mess.Text);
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

                // Comment record: left, top and text, then "true" with the Slot coordinates when
                // IsConnected is true, otherwise "false".
                int countComment = panel.Comments.Count();
                sw.WriteLine(countComment.ToString());
                for (int j = 0; j < countComment; j++)
                {
                    Comment com = panel.Comments[j];
                    sw.WriteLine(Canvas.GetLeft(com).ToString());
                    sw.WriteLine(Canvas.GetTop(com).ToString());
                    sw.WriteLine(com.text.Text);
                    if (com.IsConnected == true)
                    {
                        sw.WriteLine("true");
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
            // Panels is emptied and every tab except the last one ("+") is removed, so AddTabItem
            // sees Count 1 and adds "Вкладка 1" without a dialog; rebinding then shows the new
            // list.
            tabItems.RemoveRange(0, tabItems.Count - 1);
            AddTabItem();
            tabCon.DataContext = null;
            tabCon.DataContext = tabItems;
            tabCon.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads a .sqs file in the layout written by ExportToFormat and replaces all tabs with its
        /// contents. New lists and a new "+" tab are created, so the earlier tabs and panels are
        /// dropped. On any exception a notice is shown, and whatever was built before the failure
        /// stays on screen.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Sqs-sequence (.sqs)|*.sqs";
                openFileDialog.DefaultExt = ".sqs";
                if (openFileDialog.ShowDialog() == true)
                {
                    using StreamReader sr = new StreamReader(openFileDialog.FileName);
                    // The first line is the tab count; each tab then runs from "Vkladka Start" to
                    // "EndVkladka".
                    int countOfTabs = Convert.ToInt32(sr.ReadLine());
                    tabItems = new List<TabItem>();
                    tabAdd = new TabItem();
                    Panels = new List<WorkPanel>();
                    tabAdd.Header = "+";
                    tabAdd.MouseLeftButtonUp += tabAdd_MouseLeftButtonUp;
                    tabItems.Add(tabAdd);
                    this.tabCon.DataContext = null;
                    this.tabCon.DataContext = tabItems;
                    for (int vk = 0; vk < countOfTabs; vk++)
                    {
                        // Skips the "Vkladka Start" marker.
                        sr.ReadLine();
                        // Message data is buffered in these parallel lists, one entry per message
                        // at the same index, because a receiver action may sit on a lifeline that
                        // is read later. Messages are created only after all lifelines of the tab
                        // exist. connectedLines gathers every restored dashed line so that
                        // comments can be reattached at the end.
                        List<Guid> source = new List<Guid>();
                        List<Guid> receiver = new List<Guid>();
                        List<double> top = new List<double>();
                        List<EMessageType> messType = new List<EMessageType>();
                        List<String> messText = new List<String>();
                        List<Line> connectedLines = new List<Line>();
                        List<String> messLine = new List<String>();
                        List<double> x1 = new List<double>();
                        List<double> y1 = new List<double>();
                        List<double> x2 = new List<double>();
                        List<double> y2 = new List<double>();
                        int countOfMessages = 0;
                        // Same placement as AddTabItem: the tab goes before "+" and its panel at
                        // the end of Panels, with no name dialog.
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
                        tab.Header = sr.ReadLine();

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
                        int countOfLines = Convert.ToInt32(sr.ReadLine());
                        for (int i = 0; i < countOfLines; i++)
                        {
                            LifeLine lifeLine = new LifeLine(panel);
                            lifeLine.Height = Convert.ToDouble(sr.ReadLine());
                            Canvas.SetLeft(lifeLine, Convert.ToDouble(sr.ReadLine()));
                            Canvas.SetTop(lifeLine, Convert.ToDouble(sr.ReadLine()));
                            // Slot is rebuilt from the position: a lifeline at left 20, top 10
                            // gets Slot (75, 35).
                            lifeLine.Slot = new Point(Canvas.GetLeft(lifeLine) + 55, Canvas.GetTop(lifeLine) + 25);
                            panel.SetLastLifeLinePosition();
                            // Only the exact text "true" adds an ending.
                            if (sr.ReadLine() == "true") lifeLine.AddEnding();
                            lifeLine.text.Text = sr.ReadLine();
                            // A saved line is rebuilt as a black stroke 1 unit thick, with a dash
                            // pattern of 3 on and 1 off, at Z-index 0, and is added to the panel.
                            if (sr.ReadLine() == "Yes")
                            {
                                Line l = new Line();
                                l.X1 = Convert.ToDouble(sr.ReadLine());
                                l.Y1 = Convert.ToDouble(sr.ReadLine());
                                l.X2 = Convert.ToDouble(sr.ReadLine());
                                l.Y2 = Convert.ToDouble(sr.ReadLine());
                                Double[] dashValues = { 3, 1 };
                                l.StrokeDashArray = new DoubleCollection(dashValues);
                                l.Stroke = System.Windows.Media.Brushes.Black;
                                l.StrokeThickness = 1;
                                lifeLine.ConnectedLine = l;
                                Panel.SetZIndex(l, 0);
                                panel.Children.Add(l);
                                connectedLines.Add(l);
                            }
                            int countOfActions = Convert.ToInt32(sr.ReadLine());
                            for (int j = 0; j < countOfActions; j++)
                            {
                                // The saved Id is put back on the action so that messages can find
                                // it by Id in the second pass.
                                Guid actionId = new Guid(sr.ReadLine());
                                Action act = new Action(lifeLine);
                                act.Id = actionId;
                                act.Height = Convert.ToDouble(sr.ReadLine());
                                double actLeft = Convert.ToDouble(sr.ReadLine());
                                Canvas.SetLeft(act, actLeft);
                                Canvas.SetTop(act, Convert.ToDouble(sr.ReadLine()));
                                // The action's Slot is its centre: left plus half of MaxWidth, top
                                // plus half of Height.
                                act.Slot = new Point(actLeft + act.MaxWidth / 2, Canvas.GetTop(act) + act.Height / 2);
                                if (sr.ReadLine() == "yes")
                                {
                                    Line ln = new Line();
                                    ln.X1 = Convert.ToDouble(sr.ReadLine());
                                    ln.Y1 = Convert.ToDouble(sr.ReadLine());
                                    ln.X2 = Convert.ToDouble(sr.ReadLine());
                                    ln.Y2 = Convert.ToDouble(sr.ReadLine());
                                    Double[] dashValues = { 3, 1 };
                                    ln.StrokeDashArray = new DoubleCollection(dashValues);
                                    ln.Stroke = System.Windows.Media.Brushes.Black;
                                    ln.StrokeThickness = 1;
                                    act.ConnectedLine = ln;
                                    Panel.SetZIndex(ln, 0);
                                    panel.Children.Add(ln);
                                    connectedLines.Add(ln);
                                }
                                // This count covers only the messages sent by this action, as the
                                // export wrote them.
                                countOfMessages = Convert.ToInt32(sr.ReadLine());
                                for (int z = 0; z < countOfMessages; z++)
                                {
                                    String messTypeName = sr.ReadLine();
                                    var mestype = EMessageType.Synch;
                                    if (messTypeName == "Synch")
                                        mestype = EMessageType.Synch;
                                    else mestype = EMessageType.Asynch;
                                    // The saved left value is read only to keep the reader in step
                                    // with the file.
                                    var mesLeft = Convert.ToDouble(sr.ReadLine());
                                    top.Add(Convert.ToDouble(sr.ReadLine()));
                                    receiver.Add(new Guid(sr.ReadLine()));
                                    // source gets the Id of the action being read, because each
                                    // message was written under its sender.
                                    source.Add(actionId);
                                    messType.Add(mestype);
                                    messText.Add(sr.ReadLine());
                                    if (sr.ReadLine() == "Yes")
                                    {
                                        messLine.Add("yes");
                                        x1.Add(Convert.ToDouble(sr.ReadLine()));
                                        y1.Add(Convert.ToDouble(sr.ReadLine()));
                                        x2.Add(Convert.ToDouble(sr.ReadLine()));
                                        y2.Add(Convert.ToDouble(sr.ReadLine()));
                                    }
                                    else
                                    {
                                        // A message without a line gets "no" and -1 for each
                                        // point, so all parallel lists keep the same length and
                                        // index.
                                        messLine.Add("no"); x1.Add(-1); y1.Add(-1);
                                        x2.Add(-1); y2.Add(-1);
                                    }
                                }
                            }
                            // Новый фокус встанет под самым нижним, как после перетаскивания.
                            lifeLine.SetLastActionPoint();
                        }
                        // Second pass: for each buffered message, finds its sender and receiver
                        // actions by Id across all lifelines of this panel. If more than one
                        // action has the Id, the last one found wins; if none has it, null is
                        // passed on.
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
                            newMessage.Text = messText[lk];


                            // Only Top is restored. The saved Left value is read but not applied, as
                            // the message is laid out between its two actions; UpdateText shows its text.
                            Canvas.SetTop(newMessage, top[lk]);
                            // The message Slot sits at its horizontal centre and 10 units below
                            // its vertical centre: with top 100 and height 20, it lies at y 120.
                            newMessage.Slot = new Point(Canvas.GetLeft(newMessage) + newMessage.Width / 2, top[lk] + newMessage.Height / 2 + 10);
                            newMessage.UpdateText();
                            if (messLine[lk] == "yes")
                            {
                                Line l = new Line();
                                l.X1 = x1[lk];
                                l.Y1 = y1[lk];
                                l.X2 = x2[lk];
                                l.Y2 = y2[lk];
                                Double[] dashValues = { 3, 1 };
                                l.StrokeDashArray = new DoubleCollection(dashValues);
                                l.Stroke = System.Windows.Media.Brushes.Black;
                                l.StrokeThickness = 1;
                                newMessage.ConnectedLine = l;
                                Panel.SetZIndex(l, 0);
                                panel.Children.Add(l);
                                connectedLines.Add(l);
                            }
                        }
                        // Comments come last in each tab's block.
                        int countOfComments = Convert.ToInt32(sr.ReadLine());
                        for (int i = 0; i < countOfComments; i++)
                        {
                            Comment com = new Comment(panel);
                            var cleft = Convert.ToDouble(sr.ReadLine());
                            Canvas.SetLeft(com, cleft);
                            var ctop = Convert.ToDouble(sr.ReadLine());
                            Canvas.SetTop(com, ctop);
                            com.text.Text = sr.ReadLine();
                            panel.Comments.Add(com);
                            panel.Children.Add(com);
                            // The slot of an unconnected comment is left + 55, top + 25, the same
                            // offset used for lifelines.
                            com.Slot = new Point(cleft + 55, ctop + 25);
                            if (sr.ReadLine() == "true")
                            {
                                var slotX = Convert.ToDouble(sr.ReadLine());
                                var slotY = Convert.ToDouble(sr.ReadLine());
                                com.IsConnected = true;
                                // The saved slot is compared with the end point (X2, Y2) of every
                                // line restored in this tab. The comparison is exact, and a later
                                // match replaces an earlier one. With no match, IsConnected stays
                                // true but no line is set.
                                for (int j = 0; j < connectedLines.Count; j++)
                                {
                                    if (slotX == connectedLines[j].X2 && slotY == connectedLines[j].Y2)
                                    {
                                        com.ConnectedLine = connectedLines[j];
                                        com.Slot.X = slotX;
                                        com.Slot.Y = slotY;
                                    }
                                }

                            }
                            else com.IsConnected = false;
                        }
                        // Consumes the "EndVkladka" marker so that the next tab starts at its own
                        // marker.
                        sr.ReadLine();
                    }
                    sr.Close();
                }
            }
            catch
            {
                MessageBox.Show("Ошибка открытия. Данные могут отображаться некорректно", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Saves the current tab as a PNG without the watermark.
        /// </summary>
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            SaveDiagramm(false);
        }

        /// <summary>
        /// Asks for a .sqs path and writes all tabs with ExportToFormat; any exception ends in a
        /// notice.
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "diag";
                // Set filter for file extension and default file extension            
                saveFileDialog.Filter = "Sqs-sequence (.sqs)|*.sqs";
                saveFileDialog.DefaultExt = ".sqs";
                if (saveFileDialog.ShowDialog() == true && saveFileDialog.FilterIndex == 1)
                {
                    // Save document
                    ExportToFormat(saveFileDialog.FileName);
                }
            }
            catch
            {
                MessageBox.Show("Ошибка сохранения", "Внимание", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Same PNG save, with the watermark text in the corners.
        /// </summary>
        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            SaveDiagramm(true);
        }

        /// <summary>
        /// Prints the selected tab's panel as a visual, with the job name "WPF Diagram", once the
        /// user confirms the print dialog.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(Panels[tabCon.SelectedIndex], "WPF Diagram");
            }
        }

        /// <summary>
        /// Each tool button switches the selected panel into one mode: it sets its own flag and
        /// clears the other Adding flags, so after a click only that one of the delete, action,
        /// message and comment flags is true.
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Panels[tabCon.SelectedIndex].DeleteAdding = true;
            Panels[tabCon.SelectedIndex].ActionAdding = false;
            Panels[tabCon.SelectedIndex].MessageAdding = false;
            // Clearing Source drops any message start picked earlier.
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

        /// <summary>
        /// The plain message button uses Asynch, while the parallel-call button below uses Synch.
        /// </summary>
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

        /// <summary>
        /// Adds a lifeline to the selected panel while it holds fewer than CountOfLines; at the
        /// limit only a notice is shown.
        /// </summary>
        private void btnObject_Click(object sender, RoutedEventArgs e)
        {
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
        /// <summary>
        /// Comment mode; it also resets MessageType to Synch and, unlike the delete and action
        /// buttons, leaves Source unchanged.
        /// </summary>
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
