/*
 * A folder tile that shows a name, carries a FolderID and reacts to the mouse: a light grey
 * background and an edit icon while hovered, and a grey outline while something is dragged over
 * it. A click raises FolderClick, and a drop raises onFolderDrop. The edit icon opens a rename
 * prompt, either on the media window passed to the constructor or, when none was passed, on the
 * main screen's media window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucEMFolder.xaml
    /// </summary>
    public partial class ucEMFolder : System.Windows.Controls.UserControl
    {
        public string FolderName
        {
            get { return this.tbFolderName.Text; }
            set { this.tbFolderName.Text = value; }
        }
        /// <summary>
        /// Stays 0 until the host assigns it; the rename prompt receives it as EditID, so the
        /// update handler knows which folder to rename.
        /// </summary>
        public int FolderID { get; set; } = 0;
        public event RoutedEventHandler FolderClick;
        public event RoutedEventHandler onFolderDrop;

        /// <summary>
        /// Set only by the second constructor. It stays null with the parameterless one, and that
        /// null makes the edit icon fall back to the global main media window.
        /// </summary>
        readonly private ucWindows.ucwEigeneMedien parentUC = null;

        public ucEMFolder()
        {
            InitializeComponent();
        }
        public ucEMFolder(ucWindows.ucwEigeneMedien uc)
        {
            this.parentUC = uc;
            InitializeComponent();
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // RGB 238,238,238 is a light grey. The edit icon uses Hidden rather than Collapsed, so
            // it keeps its space and the layout does not shift on hover.
            Background = new SolidColorBrush(Color.FromRgb((byte)238, (byte)238, (byte)238));
            EditIcon.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Background = Brushes.Transparent;
            EditIcon.Visibility = Visibility.Hidden;
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This is the preview (tunnelling) event, so it runs before elements inside the tile
            // receive the button-up.
            FolderClick?.Invoke(this, new RoutedEventArgs());
        }

        private void Element_DragOver(object sender, DragEventArgs e)
        {
            // The grey outline marks the tile as a drop target; DragLeave and Drop both clear it
            // back to transparent.
            DragOverRect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Gray);
        }
        private void Element_DragLeave(object sender, DragEventArgs e)
        {
            DragOverRect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }
        
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            DragOverRect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // The outline is reset here as well, since the drag ends on this tile. The raised
            // event carries no drag data, so handlers cannot read what was dropped from it.
            onFolderDrop?.Invoke(this, new RoutedEventArgs());
        }

        private void EditIcon_MouseClick(object sender, RoutedEventArgs e)
        {
            // Both branches do the same steps and differ only in which media window owns the
            // ucNewFolder prompt.
            if (this.parentUC == null)
            {
                var mediaWindow = Classes.Globals.windowMainScreen.mainMediaWindow;

                mediaWindow.ucNewFolder.PHeader = "        Ordner umbenennen        ";
                mediaWindow.ucNewFolder.EditID = this.FolderID;
                // The prompt is shared between creating and renaming folders. Both handlers are
                // removed before the update handler is added, because removing a handler that is
                // not attached does nothing. Without this, one OK could run the create logic too,
                // or run the update handler twice after several edit clicks.
                mediaWindow.ucNewFolder.OkClick -= mediaWindow.UcNewFolder_OkClickNewFolder;
                mediaWindow.ucNewFolder.OkClick -= mediaWindow.UcNewFolder_OkClickUpdateFolder;
                mediaWindow.ucNewFolder.OkClick += mediaWindow.UcNewFolder_OkClickUpdateFolder;
                // Pre-fills the prompt with the current name; the prompt's getter returns "bild"
                // if the user clears it.
                mediaWindow.ucNewFolder.windowValue = this.FolderName;

                mediaWindow.ucNewFolder.Visibility = Visibility.Visible;
            } else
            {
                var mediaWindow = parentUC;

                mediaWindow.ucNewFolder.PHeader = "        Ordner umbenennen        ";
                mediaWindow.ucNewFolder.EditID = this.FolderID;
                mediaWindow.ucNewFolder.OkClick -= mediaWindow.UcNewFolder_OkClickNewFolder;
                mediaWindow.ucNewFolder.OkClick -= mediaWindow.UcNewFolder_OkClickUpdateFolder;
                mediaWindow.ucNewFolder.OkClick += mediaWindow.UcNewFolder_OkClickUpdateFolder;
                mediaWindow.ucNewFolder.windowValue = this.FolderName;

                mediaWindow.ucNewFolder.Visibility = Visibility.Visible;
            }

            // Marks the click as handled so it does not route on to the tile's ancestors.
            e.Handled = true;
        }
    }
}
