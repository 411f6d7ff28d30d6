/*
 * One row of an updates table that shows a name, date, version and comment through four labels.
 * Setting isHeader to true turns the row into the table header, with black text on a grey vertical
 * gradient.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucUpdatesTableRow.xaml
    /// </summary>
    public partial class ucUpdatesTableRow : UserControl
    {

        private bool bIsHeader = false;
        public bool isHeader
        {
            get { return this.bIsHeader; }
            set
            {
                this.bIsHeader = value;
                // Only true restyles the row. Setting false later stores the flag but keeps the
                // header colours.
                if (this.bIsHeader == true)
                {
                    this.lName.Foreground = new SolidColorBrush(Colors.Black);
                    this.lUpdateDate.Foreground = new SolidColorBrush(Colors.Black);
                    this.lUpdateVersion.Foreground = new SolidColorBrush(Colors.Black);
                    this.lUpdateComment.Foreground = new SolidColorBrush(Colors.Black);
                    // In the default relative coordinates, (0.5,0) to (0.5,1) runs from top centre
                    // to bottom centre, so the row fades from light grey (214) at the top to
                    // darker grey (168) at the bottom.
                    LinearGradientBrush lgbHeader = new LinearGradientBrush(
                        Color.FromRgb(214, 214, 214),
                        Color.FromRgb(168, 168, 168),
                        new Point(0.5, 0),
                        new Point(0.5, 1));
                    this.Header.Background = lgbHeader;
                }
            }
        }

        public string UpdateName
        {
            // Each getter returns the label content as text, so a string set through the matching
            // setter reads back unchanged.
            get { return this.lName.Content.ToString(); }
            set { this.lName.Content = value; }
        }

        public string UpdateDate
        {
            get { return this.lUpdateDate.Content.ToString(); }
            set { this.lUpdateDate.Content = value; }
        }

        public string UpdateVersion
        {
            get { return this.lUpdateVersion.Content.ToString(); }
            set { this.lUpdateVersion.Content = value; }
        }

        public string UpdateComment
        {
            get { return this.lUpdateComment.Content.ToString(); }
            set { this.lUpdateComment.Content = value; }
        }
        public ucUpdatesTableRow()
        {
            InitializeComponent();
        }
    }
}
