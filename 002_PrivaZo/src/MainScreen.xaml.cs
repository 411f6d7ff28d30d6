using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using PrivaZo.Classes;
using PrivaZo.UserControls;
using PrivaZo.ucWindows;

namespace PrivaZo
{
    /// <summary>
    /// The main window: the top menu above the page that Navigate shows. Each page is made once
    /// and keeps its state between visits.
    /// </summary>
    public partial class MainScreen : Window, INavigationService
    {
        public ucwMainScreen mainWindow;
        public ucwCreatePresentation createPresentation;
        public ucwShowPresentation showPresentation;
        public ucwFragenkatalog fragenWindow;
        public ucwEigeneMedien mainMediaWindow;
        /// <summary>
        /// The tokens of the page shown and of the page shown before it.
        /// </summary>
        public string currentPage;
        public string previousPage;
        private readonly Dictionary<string, UIElement> pages;
        private static readonly string[] adminPages = { "Admin", "AdminExportImport", "Updates", "OurUpdates" };

        public ucTopMenu getTopMenu => topMenu;

        public MainScreen()
        {
            // the pages take the main screen from Globals while they are made
            Globals.windowMainScreen = this;
            InitializeComponent();
            topMenu.NavigationService = this;
            pages = new Dictionary<string, UIElement>
            {
                { "Main", mainWindow = new ucwMainScreen() },
                { "CreatePresentation", createPresentation = new ucwCreatePresentation() },
                { "ShowPresentation", showPresentation = new ucwShowPresentation() },
                { "Fragen", fragenWindow = new ucwFragenkatalog() },
                { "MainMedia", mainMediaWindow = new ucwEigeneMedien() },
                { "Admin", new ucwTeacherList() },
                { "AdminExportImport", new ucwAdminExportImport() },
                { "Updates", new ucwUpdates() },
                { "OurUpdates", new ucwOurUpdates() }
            };
            AddHandler(NavEvents.NavigateEvent, new RoutedEventHandler((sender, e) => Navigate(((NavigateEventArgs)e).Token)));
            SetContentTopOffsetForMenu(true);
            Navigate("Main");
        }

        /// <summary>
        /// Leaves the page shown for the page of the token and marks its entry in the top menu.
        /// </summary>
        public void Navigate(string token)
        {
            (ccContent.Content as IActivatablePage)?.OnDeactivate();
            previousPage = currentPage;
            currentPage = token;
            ccContent.Content = pages[token];
            // pages read their templated parts when activated
            ccContent.UpdateLayout();
            topMenu.setActiveItem(token == "MainMedia" ? "Eigene" : Array.IndexOf(adminPages, token) >= 0 ? "Admin" : token);
            (ccContent.Content as IActivatablePage)?.OnActivate();
        }

        /// <summary>
        /// The page starts below the top menu, or at the top when the menu is hidden (full screen).
        /// </summary>
        public void SetContentTopOffsetForMenu(bool withPx)
        {
            ccContent.Margin = new Thickness(0, withPx ? topMenu.Height : 0, 0, 0);
        }

        /// <summary>
        /// A logout closes this window while XExit is false and the login window stays; any other
        /// closing ends the program: wExit closes every other window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Globals.XExit) new wExit(true);
        }
    }
}
