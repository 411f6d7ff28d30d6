// Stand-in for the HtmlRenderer.WPF library (HTML rendering panel, not served here): HtmlPanel
// shows its Text, an HTML fragment, in WPF's own WebBrowser.
using System.Windows;
using System.Windows.Controls;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public class HtmlPanel : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(HtmlPanel), new PropertyMetadata(null, OnTextChanged));

        private readonly WebBrowser browser = new WebBrowser();
        private bool pending;

        public HtmlPanel()
        {
            Content = browser;
            browser.Loaded += (s, e) => { if (pending) Show(); };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HtmlPanel)d).Show();
        }

        private void Show()
        {
            // The WebBrowser shows a page once its native window exists, that is once it is loaded.
            pending = !browser.IsLoaded;
            if (pending) return;
            // The meta tag makes the browser read the handed-on text as UTF-8, so umlauts stay intact.
            browser.NavigateToString("<meta http-equiv='Content-Type' content='text/html; charset=utf-8'>" + Text);
        }
    }
}
