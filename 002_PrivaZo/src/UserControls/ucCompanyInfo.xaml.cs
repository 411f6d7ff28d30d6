/*
 * Shows a company's name, address and logo, filled either through write-only properties or, when
 * the control loads, from the shared Classes.Globals values. The properties and the Loaded handler
 * write to the same elements, so whichever runs last wins. The logo is always built as a
 * BitmapImage from a URI string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucCompanyInfo.xaml
    /// </summary>
    public partial class ucCompanyInfo : UserControl
    {
        public string CompanyName
        {
            set
            {
                this.xCompanyName.Text = value != "" ? value : "";
            }
        }
        public string CompanyAddress
        {
            set
            {
                this.xCompanyAddress.Text = value != "" ? value : "";
            }
        }

        public string CompanyLogo
        {
            set
            {
                // Only an empty string skips loading and keeps the current logo; any other value
                // must parse as an absolute URI for System.Uri to accept it.
                if (value != "")
                {
                    BitmapImage bi3 = new BitmapImage();
                    // UriSource has to be set between BeginInit and EndInit, because BitmapImage
                    // does not accept property changes after initialization has ended.
                    bi3.BeginInit();
                    bi3.UriSource = new System.Uri(value);
                    bi3.EndInit();
                    this.xCompanyLogo.Source = bi3;
                }
            }
        }

        public ucCompanyInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies each global value only when it is non-empty. For example, if CompanyName was set
        /// to "A" before loading and Globals.CompanyName holds "B", the control shows "B"; if the
        /// global is "", "A" stays.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Classes.Globals.CompanyName != "") xCompanyName.Text = Classes.Globals.CompanyName;
            if (Classes.Globals.CompanyAddress != "") xCompanyAddress.Text = Classes.Globals.CompanyAddress;
            if (Classes.Globals.CompanyLogo != "")
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new System.Uri(Classes.Globals.CompanyLogo);
                bi3.EndInit();
                this.xCompanyLogo.Source = bi3;
            }
        }
    }
}
