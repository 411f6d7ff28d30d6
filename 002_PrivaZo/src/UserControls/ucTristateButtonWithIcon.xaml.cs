/*
 * Draws a button-like grid holding a FontAwesome icon, with normal, active and disabled looks plus
 * a hover highlight. The icon colour's RGB part is kept in strForegroundColor and rejoined with an
 * alpha prefix, so the active and inactive icons differ only in opacity. Setting IsActive or
 * IsDisabled repaints at once, and the mouse handlers change the background only in the plain
 * enabled, inactive state.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucTristateButtonWithIcon.xaml
    /// </summary>
    public partial class ucTristateButtonWithIcon : UserControl
    {
        public FontAwesome.WPF.FontAwesomeIcon Icon
        {
            get { return MainIcon.Icon; }
            set { MainIcon.Icon = value; }
        }

        public double IconWidth
        {
            get { return MainIcon.Width; }
            set { MainIcon.Width = value; }
        }

        public double IconAngle
        {
            get { return MainIcon.Rotation; }
            set { MainIcon.Rotation = value; }
        }

        public Brush IconColor
        {
            get { return MainIcon.Foreground; }
            set
            {
                MainIcon.Foreground = value;
                // For a SolidColorBrush, ToString gives "#AARRGGBB", so dropping three characters
                // keeps the RGB, e.g. "#FF336699" gives "336699"; a shorter string throws.
                strForegroundColor = value.ToString().Substring(3);
            }
        }

        /// <summary>
        /// Black RGB is used until IconColor is set; the ARGB brushes below share one palette, with
        /// the disabled one as the normal colour at reduced alpha.
        /// </summary>
        string strForegroundColor = "000000";
        Brush normalBackground = (Brush)new BrushConverter().ConvertFromString("#FFE0E1E2");
        Brush activeBackground = (Brush)new BrushConverter().ConvertFromString("#FFC0C1C2");
        Brush disabledBackground = (Brush)new BrushConverter().ConvertFromString("#99E0E1E2");
        Brush mouseOverBackground = (Brush)new BrushConverter().ConvertFromString("#FFCACBCD");

        bool mIsActive = false;
        /// <summary>
        /// Active gives alpha F2 and inactive gives 99, e.g. "#F2336699" or "#99336699". The setter
        /// repaints even while IsDisabled is true, so whichever of the two is set last decides the
        /// background.
        /// </summary>
        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                mIsActive = value;
                if (mIsActive)
                {
                    MainGrid.Background = activeBackground;
                    MainIcon.Foreground = (Brush)new BrushConverter().ConvertFromString("#F2" + strForegroundColor);
                }
                else
                {
                    MainGrid.Background = normalBackground;
                    MainIcon.Foreground = (Brush)new BrushConverter().ConvertFromString("#99" + strForegroundColor);
                }
            }
        }
        bool mIsDisabled = false;
        public bool IsDisabled
        {
            get { return mIsDisabled; }
            set
            {
                mIsDisabled = value;
                if (mIsDisabled)
                {
                    // The icon colour is left as it was when disabling; re-enabling always
                    // restores full alpha F2 and the active or normal background.
                    MainGrid.Background = disabledBackground;
                    MainGrid.Cursor = Cursors.Arrow;
                }
                else
                {
                    MainGrid.Background = mIsActive ? activeBackground : normalBackground;
                    MainGrid.Cursor = Cursors.Hand;
                    MainIcon.Foreground = (Brush)new BrushConverter().ConvertFromString("#F2" + strForegroundColor);
                }
            }
        }

        /// <summary>
        /// Hover is ignored while active or disabled, and MouseLeave restores only the normal
        /// background, so an active button keeps its look.
        /// </summary>
        private void MainGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mIsActive || mIsDisabled) return;
            MainGrid.Background = mouseOverBackground;
        }

        private void MainGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (mIsActive || mIsDisabled) return;
            MainGrid.Background = normalBackground;
        }

        public ucTristateButtonWithIcon()
        {
            InitializeComponent();
        }
    }
}
