/*
 * A checkbox drawn from two elements, iChecked and iUnChecked, where isChecked stores a plain bool
 * and shows exactly one of the two.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucCheckbox.xaml
    /// </summary>
    public partial class ucCheckbox : UserControl
    {

        private bool lIsChecked = false;
        public bool isChecked
        {
            get { return lIsChecked; }
            set 
            {
                lIsChecked = value;
                // Hidden rather than Collapsed keeps the space of the unshown element, so the
                // control keeps its size when toggled.
                if (value == true)
                {
                    iChecked.Visibility = Visibility.Visible;
                    iUnChecked.Visibility = Visibility.Hidden;
                }
                else
                {
                    iChecked.Visibility = Visibility.Hidden;
                    iUnChecked.Visibility = Visibility.Visible;
                }
            }
        }

        public ucCheckbox()
        {
            InitializeComponent();
        }
    }
}
