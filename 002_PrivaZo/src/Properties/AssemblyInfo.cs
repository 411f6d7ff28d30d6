using System.Windows;

// ResizeChrome and ResizeRotateChrome take their default styles from Themes/Generic.xaml in this
// assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
