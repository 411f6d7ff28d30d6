using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucVideoProgress.xaml
    /// </summary>
    public partial class ucVideoProgress : UserControl
    {
        public ucVideoProgress()
        {
            InitializeComponent();
        }
    }
}
