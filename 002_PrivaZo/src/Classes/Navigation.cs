using System.Windows;

namespace PrivaZo.Classes
{
    public static class NavEvents 
    {
        /// <summary>
        /// Bubbling routed event; NavigateEventArgs carries the target token.
        /// </summary>
        public static readonly RoutedEvent NavigateEvent =
        EventManager.RegisterRoutedEvent("Navigate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(NavEvents));
    }
    public class NavigateEventArgs : RoutedEventArgs
    {
        public string Token { get; }
        public NavigateEventArgs(string token) : base(NavEvents.NavigateEvent) => Token = token;
    }
}
