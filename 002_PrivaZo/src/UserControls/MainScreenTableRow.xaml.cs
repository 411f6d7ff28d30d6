/*
 * Provides one row of the main-screen table that holds no behaviour of its own: each mouse click
 * on one of its parts is turned into a public event whose sender is the row itself. RowID and
 * moduleID are values that the host sets so that a handler can tell which row and module raised
 * the event. The file name and category text are read and written directly on the labels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for MainScreenTableRow.xaml
    /// </summary>
    public partial class MainScreenTableRow : UserControl
    {
        int pID;
        /// <summary>
        /// Plain backing field pair; the row never reads it itself, it only carries the value for
        /// event handlers.
        /// </summary>
        public int RowID { set { this.pID = value; } get { return this.pID;  } }

        public string CategoryButtonContent { set { this.bCategoryText.Text = value; } get { return this.bCategoryText.Text; } }
        /// <summary>
        /// Returns the label content as a string, so it reflects whatever was last assigned to the
        /// label.
        /// </summary>
        public string sFileName { set { this.lFileName.Content = value; } get { return this.lFileName.Content.ToString(); } }
        public string moduleID;

        public event RoutedEventHandler FileName_Click;
        public event RoutedEventHandler GoToPresentation_Click;
        public event RoutedEventHandler PrintPDF_Click;
        public event RoutedEventHandler DeleteRow_Click;
        public event RoutedEventHandler EditRow_Click;

        public MainScreenTableRow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Raises FileName_Click with a fresh RoutedEventArgs; the sender is the row and not the
        /// label.
        /// </summary>
        private void lFileName_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (FileName_Click != null)
            {
                FileName_Click(this, new RoutedEventArgs());
            }
        }

        private void bGoToPresentation_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (GoToPresentation_Click != null)
            {
                GoToPresentation_Click(this, new RoutedEventArgs());
            }
        }

        private void bPrintPDF_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (PrintPDF_Click != null)
            {
                PrintPDF_Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// This is a second route into FileName_Click, so clicking the icon button and clicking the
        /// file-name label reach the same handlers.
        /// </summary>
        private void UcButtonWithIcon_MouseClick(object sender, RoutedEventArgs e)
        {
            if (FileName_Click != null)
            {
                FileName_Click(this, new RoutedEventArgs());
            }
        }

        private void BEditRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EditRow_Click?.Invoke(this, new RoutedEventArgs());
        }

        private void BDeleteRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DeleteRow_Click != null)
            {
                DeleteRow_Click(this, new RoutedEventArgs());
            }
        }
    }
}
