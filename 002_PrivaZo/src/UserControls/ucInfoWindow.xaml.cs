using System.Windows.Controls;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Short notice (icon and text) in the middle of its host. It starts hidden; the host shows it and
    /// hides it again.
    /// </summary>
    public partial class ucInfoWindow : UserControl
    {
        public ImageSource icon { get { return InfoIcon.Source; } set { InfoIcon.Source = value; } }
        public string Text { get { return InfoText.Text; } set { InfoText.Text = value; } }

        public ucInfoWindow()
        {
            InitializeComponent();
        }
    }
}
