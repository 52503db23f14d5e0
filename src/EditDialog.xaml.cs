/*
 * Modal text prompt where InputTitle reads and writes the title box, and each button sets
 * DialogResult, which closes a window opened with ShowDialog; true means OK was pressed.
 */
using System.Windows;

namespace SequenceDiagram
{
    public partial class EditDialog : Window
    {
        public EditDialog()
        {
            InitializeComponent();
        }

        public string InputTitle
        {
            get
            {
                return this.TitleTextBox.Text;
            }
            set
            {
                this.TitleTextBox.Text = value;
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
