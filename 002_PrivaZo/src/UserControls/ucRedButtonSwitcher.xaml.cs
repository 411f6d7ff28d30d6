/*
 * Acts as a two-state toggle button: each left click flips the active flag, restyles the inner
 * button and then raises MouseClick. The active state shows white bold text and the inactive state
 * shows a coloured text of normal weight. The background comes from four brushes, chosen by the
 * state and by whether the pointer is over the button. The brushes stay null until set through the
 * bg properties, and a null brush leaves the button without a background.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucRedButtonSwitcher.xaml
    /// </summary>
    public partial class ucRedButtonSwitcher : UserControl
    {
        private Brush mFGColor = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        private Brush mFGColorInactive = new SolidColorBrush(Color.FromArgb(255, 197, 21, 59));
        /// <summary>
        /// This brush and the three below are null until the matching bg property is assigned.
        /// </summary>
        private Brush mBGNormal = null;
        private Brush mBGInactive = null;
        private Brush mBGMouseOverNormal = null;
        private Brush mBGMouseOverInactive = null;
        private bool mIsActive = true;

        public Brush bgNormal
        {
            get
            {
                return mBGNormal;
            }
            set
            {
                mBGNormal = value;
            }
        }
        /// <summary>
        /// Maps to mBGMouseOverNormal, the hover brush for the active state.
        /// </summary>
        public Brush bgMouseOver
        {
            get
            {
                return mBGMouseOverNormal;
            }
            set
            {
                mBGMouseOverNormal = value;
            }
        }
        public Brush bgInactive
        {
            get
            {
                return mBGInactive;
            }
            set
            {
                mBGInactive = value;
            }
        }
        public Brush bgMouseOverInactive
        {
            get
            {
                return mBGMouseOverInactive;
            }
            set
            {
                mBGMouseOverInactive = value;
            }
        }
        /// <summary>
        /// Reads Content through ToString, so a null Content throws NullReferenceException.
        /// </summary>
        public String ButtonText
        {
            get
            {
                return this.MainButton.Content.ToString();
            }
            set
            {
                this.MainButton.Content = value;
            }
        }
        /// <summary>
        /// Setting this restyles the button at once and uses the hover brush of the new state;
        /// MouseLeave later switches to the plain brush. It does not raise MouseClick.
        /// </summary>
        public bool isActive
        {
            set
            {
                mIsActive = value;
                if (mIsActive)
                {
                    this.MainButton.Foreground = mFGColor;
                    this.MainButton.Background = mBGMouseOverNormal;
                    this.MainButton.FontWeight = FontWeights.Bold;
                }
                else
                {
                    this.MainButton.Foreground = mFGColorInactive;
                    this.MainButton.Background = mBGMouseOverInactive;
                    this.MainButton.FontWeight = FontWeights.Normal;
                }
            }
            get
            {
                return mIsActive;
            }
        }
        public event RoutedEventHandler MouseClick;

        public ucRedButtonSwitcher()
        {
            InitializeComponent();
        }

        private void MainButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag flips first, so both the styling and the MouseClick subscribers see the new
            // state. The hover brush is used because the pointer is still over the button.
            mIsActive = !mIsActive;
            if (mIsActive)
            {
                this.MainButton.Foreground = mFGColor;
                this.MainButton.Background = mBGMouseOverNormal;
                this.MainButton.FontWeight = FontWeights.Bold;
            }
            else
            {
                this.MainButton.Foreground = mFGColorInactive;
                this.MainButton.Background = mBGMouseOverInactive;
                this.MainButton.FontWeight = FontWeights.Normal;
            }
            if (MouseClick != null)
            {
                MouseClick(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Hovering switches to the mouse-over brush of the current state, and MouseLeave restores
        /// the plain brush for that state.
        /// </summary>
        private void MainButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mIsActive)
                MainButton.Background = mBGMouseOverNormal;
            else
                MainButton.Background = mBGMouseOverInactive;
        }

        private void MainButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (mIsActive)
                MainButton.Background = mBGNormal;
            else
                MainButton.Background = mBGInactive;
        }
    }
}
