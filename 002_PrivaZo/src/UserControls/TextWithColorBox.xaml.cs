using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Chapter entry of the theme list: a square in the chapter's colour and its title.
    /// </summary>
    public partial class TextWithColorBox : UserControl
    {
        public string Text { get { return tbText.Text; } set { tbText.Text = value; } }
        public Brush BoxColor { get { return ColorBox.Background; } set { ColorBox.Background = value; } }
        /// <summary>
        /// The chapter's id, or "folder1" to "folder3" for the own-media entries.
        /// </summary>
        public string chapterID { get; set; }

        public TextWithColorBox()
        {
            InitializeComponent();
        }
    }
}
