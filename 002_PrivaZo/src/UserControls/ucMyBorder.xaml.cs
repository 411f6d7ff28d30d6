/*
 * A card element that carries a card ID, content-type flags and an expanded state as plain public
 * fields, with no logic of its own.
 */
using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    public partial class ucMyBorder : UserControl
    {
        public string cardID;
        public bool isImage = false;
        public bool isHTML = false;
        public bool isVideo = false;
        public bool isPdf = false;
        public bool isFile = false;

        public bool isExpanded = false;

        public ucMyBorder()
        {
            InitializeComponent();
        }
    }
}
