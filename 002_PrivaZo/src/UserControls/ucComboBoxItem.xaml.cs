/*
 * An entry for ucComboBox with its own Content dependency property; each change of Content becomes
 * DisplayContent, with a string wrapped in a padded TextBlock, and is announced through
 * PropertyChanged. The owning combo box reads and writes the public IsSelected field and attaches
 * its click handler, and hovering tints the background unless IsHoverActive is false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucComboBoxItem.xaml
    /// </summary>
    public partial class ucComboBoxItem : UserControl, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Plain fields rather than dependency properties, so setting them updates no bindings and
        /// triggers no redraw; ucComboBox keeps IsSelected in step with its selection.
        /// </summary>
        public bool IsSelected = false;
        public bool IsHoverActive = true;

        /// <summary>
        /// Registered under this type with a black default and the Inherits option, so a value set
        /// here passes down the element tree to descendants that read this property.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(
                nameof(Foreground),
                typeof(Brush),
                typeof(ucComboBoxItem),
                new FrameworkPropertyMetadata(
                    Brushes.Black,
                    FrameworkPropertyMetadataOptions.Inherits));

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        /// <summary>
        /// Walks the visual tree depth first and gives each TextBlock it reaches the brush; content
        /// presenters and other elements are searched through their visual children, panels through
        /// their Children collection, and a TextBlock's own children are not visited.
        /// </summary>
        private void ApplyTextColorToChildren(DependencyObject parent, Brush textColor)
        {
            if (parent == null) return;

            // Iterate through all child elements
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

                // Handle TextBlock directly
                if (child is TextBlock textBlock)
                {
                    textBlock.Foreground = textColor;
                }
                // Handle ContentPresenter that might wrap TextBlock
                else if (child is ContentPresenter contentPresenter)
                {
                    ApplyTextColorToChildren(contentPresenter, textColor);
                }
                // Handle other containers
                else if (child is Panel panel)
                {
                    foreach (UIElement element in panel.Children)
                    {
                        if (element is DependencyObject dependencyObject)
                        {
                            ApplyTextColorToChildren(dependencyObject, textColor);
                        }
                    }
                }
                // Handle any other element
                else if (child is DependencyObject otherChild)
                {
                    ApplyTextColorToChildren(otherChild, textColor);
                }
            }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                nameof(Content),
                typeof(object),
                typeof(ucComboBoxItem),
                new PropertyMetadata(null, OnContentChanged));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone's fields refer to the same objects as
        /// the original's.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        private object _displayContent;

        public object DisplayContent
        {
            get => _displayContent;
            private set
            {
                _displayContent = value;
                OnPropertyChanged(nameof(DisplayContent));
            }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as ucComboBoxItem;
            item?.UpdateContent(e.NewValue);
        }

        private void UpdateContent(object newContent)
        {
            // For example, Content "Fast" gives a vertically centred TextBlock with 5 pixels of
            // padding on each side; a StackPanel or any other object is shown unchanged, and null
            // gives null.
            if (newContent is string text)
            {
                // Create a new TextBlock with the string content
                DisplayContent = new TextBlock
                {
                    Text = text,
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(5)
                };
            }
            else
            {
                // Keep the original content
                DisplayContent = newContent;
            }
        }

        public ucComboBoxItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised for DisplayContent, so the XAML binding picks up every change of Content.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // A light grey of RGB 244, 243, 241 on hover; MouseLeave sets the background back to
            // transparent.
            if (IsHoverActive)
                this.Background = new SolidColorBrush(Color.FromRgb(244, 243, 241));
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHoverActive)
                this.Background = Brushes.Transparent;
        }
    }
}
