/*
 * Shows an overlay form for naming a presentation and choosing its category; the host reads
 * nameContent and ComboCategories when OkClick fires. The close button collapses the control,
 * while OK only raises the event and leaves hiding to the handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucWindowSavePresentation.xaml
    /// </summary>
    public partial class ucWindowSavePresentation : UserControl
    {
        /// <summary>
        /// Raised directly with this control as sender; it is not routed through the element tree.
        /// </summary>
        public event RoutedEventHandler OkClick;

        public ucComboBox ComboCategories
        {
            get
            {
                return cbPresentationCategories;
            }
        }

        public string nameContent
        {
            get
            {
                return tbPresentationName.Text;
            }
            set
            {
                tbPresentationName.Text = value;
            }
        }

        public ucWindowSavePresentation()
        {
            InitializeComponent();
        }

        private void bSavePresentationClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void bSavePresentation_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OkClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
