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
        public bool rename; public string str, tmp; public int i;
        public List<TabItem> tabItems;
        public TabName()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This needs a window named MainWin. Its tab list and selected index identify the tab
        /// being created or renamed.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
                tabItems = new List<TabItem>();
                MainWindow win = (MainWindow)Application.Current.Windows.OfType<Window>().Where(x => x.Name == "MainWin").
                                                                 FirstOrDefault();
                tabItems = win.tabItems;
                i = win.tabCon.SelectedIndex;
                tmp = tabItems[i].Header.ToString();
                string str = txtTitle.Text.Trim();
                // The duplicate check uses the trimmed name. The empty check uses the name with
                // all spaces removed, so a name of only spaces is refused.
                TabItem result = tabItems.Find(t => t.Header.ToString() == str);
                str = str.Replace(" ", string.Empty);
                // An empty name skips this and gets the empty-name message below.
                if (rename && str != "")
                {
                    // The tab's own header is blanked so that keeping the same name on rename is
                    // not a duplicate.
                    tabItems[i].Header="";
                    result = tabItems.Find(t => t.Header.ToString() == txtTitle.Text.Trim());
                }
                // Without rename, a duplicate only shows the message and sets no DialogResult, so
                // the dialog stays open.
                if (result != null)
                {
                    System.Windows.Forms.MessageBox.Show("Такая вкладка уже существует");
                    if (rename)
                        if (tmp != null)
                        {
                            tabItems[i].Header = tmp;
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
            // tmp is set only once OK has been pressed, so cancelling before that leaves the
            // header untouched.
            if (rename)
                if (tmp != null)
                {
                    rename = false;
                    tabItems[i].Header = tmp;
                }
        }
    }
}
