// Stand-in for the CefSharp.Wpf library (Chromium browser control, not served here):
// ChromiumWebBrowser hands its Address, a page, local file path or "about:blank", on to WPF's own
// WebBrowser, and reports pages the user follows to as address changes.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IDisposable
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null, OnAddressChanged));

        private readonly WebBrowser browser = new WebBrowser();
        private Uri requested;
        private bool pending;
        private bool followedByUser;

        public event DependencyPropertyChangedEventHandler AddressChanged;

        static ChromiumWebBrowser()
        {
            // The hosted browser is a native window that WPF opacity doesn't reach: opacity 0 hides it.
            OpacityProperty.OverrideMetadata(typeof(ChromiumWebBrowser), new UIPropertyMetadata(1.0, OnOpacityChanged));
        }

        public ChromiumWebBrowser()
        {
            Content = browser;
            browser.Loaded += (s, e) => { if (pending) Navigate(); };
            browser.Navigated += (s, e) =>
            {
                if (e.Uri == null || e.Uri == requested) return;
                requested = e.Uri;
                followedByUser = true;
                Address = e.Uri.ToString();
                followedByUser = false;
            };
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public void Dispose()
        {
            browser.Dispose();
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChromiumWebBrowser b = (ChromiumWebBrowser)d;
            string address = (string)e.NewValue;
            if (!b.followedByUser && !string.IsNullOrEmpty(address))
            {
                Uri uri;
                b.requested = Uri.TryCreate(address, UriKind.Absolute, out uri) ? uri : new Uri(Path.GetFullPath(address));
                b.Navigate();
            }
            b.AddressChanged?.Invoke(b, e);
        }

        private static void OnOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChromiumWebBrowser)d).browser.Visibility = (double)e.NewValue == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void Navigate()
        {
            // The WebBrowser navigates once its native window exists, that is once it is loaded.
            pending = !browser.IsLoaded;
            if (!pending) browser.Navigate(requested);
        }
    }
}
