/*
 * A folder picker that exposes its inner TreeView so the host can fill it and read the selection.
 * Close raises CloseClick and then hides the panel, while Move only raises MoveClick and leaves
 * hiding to its handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucTreeView.xaml
    /// </summary>
    public partial class ucTreeView : UserControl
    {
        public event RoutedEventHandler CloseClick;
        public event RoutedEventHandler MoveClick;
        /// <summary>
        /// Returns the control's own TreeView, so items the caller adds appear directly in this
        /// panel.
        /// </summary>
        public TreeView FolderList
        {
            get { return this.tvFolderList; }
        }

        public ucTreeView()
        {
            InitializeComponent();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            CloseClick?.Invoke(this, new RoutedEventArgs());
            this.Visibility = Visibility.Hidden;
        }

        private void BMove_Click(object sender, RoutedEventArgs e)
        {
            MoveClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
