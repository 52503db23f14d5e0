/*
 * Asks for a tab name and checks it against the main window's tabs. OK finds the window named
 * MainWin and takes its tab list and selected index. It rejects a name that matches an existing
 * header or is empty once spaces are removed, and otherwise closes with DialogResult true. When
 * the caller sets rename, the selected tab's header is blanked during the check so its current
 * name does not count; the header is put back on a duplicate or on cancel and left empty on
 * success.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace SequenceDiagram
{
    /// <summary>
    /// Логика взаимодействия для TabName.xaml
    /// </summary>
    public partial class TabName : Window
    {
        public bool rename; public string oldHeader; public int index;
        public List<TabItem> tabItems;
        public TabName()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
                MainWindow win = (MainWindow)Application.Current.Windows.OfType<Window>().Where(x => x.Name == "MainWin").
                                                                 FirstOrDefault();
                tabItems = win.tabItems;
                index = win.tabCon.SelectedIndex;
                oldHeader = tabItems[index].Header.ToString();
                string str = txtTitle.Text.Trim();
                // The duplicate test uses the trimmed text, while the space-free copy below only
                // tests emptiness; an input of three spaces becomes empty.
                TabItem result = tabItems.Find(t => t.Header.ToString() == str);
                str = str.Replace(" ", string.Empty);
                // An empty name skips this and gets the empty-name message below.
                if (rename && str != "")
                {
                    // Blanking the header first lets a rename to the tab's own name pass.
                    tabItems[index].Header="";
                    result = tabItems.Find(t => t.Header.ToString() == txtTitle.Text.Trim());
                }
                if (result != null)
                {
                    System.Windows.Forms.MessageBox.Show("Такая вкладка уже существует");
                    if (rename)
                        if (oldHeader != null)
                        {
                            tabItems[index].Header = oldHeader;
                            return;
                        }
                }
                else if (str == "")
                {
                    System.Windows.Forms.MessageBox.Show("Придумайте название или отмените создание вкладки");
                    return;
                }
                else
                    this.DialogResult = true;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            // oldHeader is set only once OK has been pressed, so cancelling before that leaves the
            // header untouched.
            if (rename)
                if (oldHeader != null)
                {
                    rename = false;
                    tabItems[index].Header = oldHeader;
                }
        }
    }
}
