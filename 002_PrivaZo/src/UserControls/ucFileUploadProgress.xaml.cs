/*
 * One row of an upload list that shows the file name, a description and a progress bar. A progress
 * value of exactly 100 switches the row to a green success state, and setting hasError to true
 * forces a full bar, a red background and a size-limit failure message. Both states write the same
 * bar, background and description, so whichever is set last decides how the row looks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucFileUploadProgress.xaml
    /// </summary>
    public partial class ucFileUploadProgress : UserControl
    {
        public Brush bgColor
        {
            get { return this.MainGrid.Background; }
            set { this.MainGrid.Background = value; }
        }

        public string sFileName
        {
            get { return this.fName.Content.ToString(); }
            set { this.fName.Content = value; }
        }

        public string sDescription
        {
            get { return this.upDescription.Content.ToString(); }
            set { this.upDescription.Content = value; }
        }

        public bool hasError
        {
            set
            {
                // Only true has an effect; setting false does not undo an earlier error state.
                if (value == true)
                {
                    pgProgress.Value = 100;
                    pgProgress.IsIndeterminate = false;
                    // ARGB 200,255,203,203 is a mostly opaque light red.
                    MainGrid.Background = new SolidColorBrush(Color.FromArgb(200, 255, 203, 203));
                    upDescription.Content = "Hochladen fehlgeschlagen! Die Dateigröße darf 1 Gigabyte nicht überschreiten.";
                }
            }
        }

        public double ProgressValue
        {
            get { return this.pgProgress.Value; }
            set
            {
                this.pgProgress.Value = value;
                // The check compares the incoming value, not the bar's value, and needs an exact
                // match. For example, 100.0 turns the row green, but 99.99 or 150 leaves the
                // background and text unchanged.
                if (value == 100)
                {
                    pgProgress.IsIndeterminate = false;
                    MainGrid.Background = new SolidColorBrush(Color.FromArgb(125, 188, 255, 191));
                    upDescription.Content = "Datei erfolgreich hochgeladen";

                }
            }
        }
        public ucFileUploadProgress()
        {
            InitializeComponent();
        }
    }
}
