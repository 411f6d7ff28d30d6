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

namespace PrivaZo
{
    /// <summary>
    /// A page of the main screen that is told when it is shown and when it is left.
    /// </summary>
    public interface IActivatablePage
    {
        void OnActivate();
        void OnDeactivate();
    }

    /// <summary>
    /// Shows the page named by the token ("Main", "Admin", "MainMedia", "Fragen", ...).
    /// </summary>
    public interface INavigationService
    {
        void Navigate(string token);
    }
}
