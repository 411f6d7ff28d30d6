/*
 * A selectable question card with header and description text and two icons whose visibility can
 * be toggled. Setting IsSelected stores the flag and recolours the card: a dark background with
 * white text and icons when selected, and a white background with dark, partly transparent text
 * and icons when not. Modules is a string the card holds for its host and never uses itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrivaZo.UserControls
{
    public partial class ucQuestionContainer : UserControl
    {

        private string _modules;

        public Visibility ImageIconVisibility
        {
            get { return iImage.Visibility; }
            set { iImage.Visibility = value; }
        }

        public Visibility VideoIconVisibility
        {
            get { return iCamera.Visibility; }
            set { iCamera.Visibility = value; }
        }
        public string HeaderText
        {
            get { return this.lHeader.Text; }
            set { this.lHeader.Text = value; }
        }

        public string DescriptionText
        {
            get { return this.lDescription.Text; }
            set { this.lDescription.Text = value; }
        }

        /// <summary>
        /// The constructor never calls setSelected, so until IsSelected is first set the colours
        /// are the ones InitializeComponent applied.
        /// </summary>
        private bool lIsSelected = false;

        public bool IsSelected
        {
            get
            {
                return this.lIsSelected;
            }
            set
            {
                this.lIsSelected = value;
                // There is no check for an unchanged value, so every assignment re-applies the
                // whole colour set.
                this.setSelected(value);
            }
        }

        // Color Function
        private void setSelected(bool isSelected)
        {
            if (isSelected == true)
            {
                // BrushConverter parses hex colour strings and creates a new brush on each call.
                // Six digits are RGB; eight digits put alpha first. For example, "#99000000" is
                // black at alpha 0x99, which is 153/255, or 60% opacity.
                this.Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#343a40");

                lHeader.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                lDescription.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");

                iCamera.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
                iImage.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
            }
            else
            {
                this.Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");

                lHeader.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#DD0F0F0F");
                lDescription.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#EE000000");

                iCamera.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#99000000");
                iImage.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#99000000");
            }
        }

        public ucQuestionContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a backing field sits behind this property; no member of this class reads it.
        /// </summary>
        public string Modules { get => _modules; set => _modules = value; }
    }
}
