/*
 * A text-entry prompt with a settable header, placeholder, button texts and an EditID that tells
 * the OkClick handler which record is being edited. Cancel raises CancelClick and then hides the
 * prompt, while OK only raises OkClick and leaves hiding to the handler. The text box takes focus
 * whenever the prompt loads or its visibility changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucPrompt.xaml
    /// </summary>
    public partial class ucPrompt : UserControl
    {
        public event RoutedEventHandler OkClick;
        public event RoutedEventHandler CancelClick;

        public string windowValue { 
            // An empty box reads back as "bild". For example, if the user clears the field and
            // presses OK, the handler receives "bild" rather than "".
            get { return (this.tbEnteredString.Text == "") ? "bild" : this.tbEnteredString.Text; }
            set { this.tbEnteredString.Text = value; }
        }
        public TextBox inputText
        {
            get { return this.tbEnteredString; }
        }

        public string PHeader { set { this.PromptHeader.Text = value; } }
        /// <summary>
        /// The placeholder is stored in the text box's Tag, not in its Text, so windowValue never
        /// returns it.
        /// </summary>
        public string PlaceHolder { set { this.tbEnteredString.Tag = value; } }
        public string OkText { set { this.bOK.Content = value; } }
        public string CancelText { set { this.bCancel.Content = value; } }

        private int lEditID = 0;
        public int EditID
        {
            get { return this.lEditID; }
            set { this.lEditID = value; }
        }

        public ucPrompt()
        {
            InitializeComponent();
        }
        
        private void bClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelClick?.Invoke(this, new RoutedEventArgs());
            // The event is raised before the prompt hides, so handlers still see it as visible.
            this.Visibility = Visibility.Hidden;
        }
        private void bOk_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike cancel, this does not hide the prompt, so the OK handler must hide it once
            // the input is accepted.
            OkClick?.Invoke(this, new RoutedEventArgs());
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires when the prompt is hidden as well as when it is shown, so
            // Focus is requested in both cases.
            this.tbEnteredString.Focus();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbEnteredString.Focus();
        }
    }
}
