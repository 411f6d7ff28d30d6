using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo
{
    /// <summary>
    /// Tile of the start page: the module's icon and caption. id is the module's id, or "MainMedia" for
    /// the own media.
    /// </summary>
    public partial class ucBigButtonWithIcon : UserControl
    {
        public ImageSource icon { get { return IconImage.Source; } set { IconImage.Source = value; } }
        public string lbl { get { return tbLabel.Text; } set { tbLabel.Text = value; } }
        public string id { get; set; }

        public ucBigButtonWithIcon()
        {
            InitializeComponent();
        }
    }
}
