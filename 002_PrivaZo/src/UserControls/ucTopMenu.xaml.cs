/*
 * Builds the top navigation bar: its menu buttons sit in spMenuContainer, and the code keeps just
 * one of them marked active. A click is routed by the button's Name to a page key on
 * NavigationService, and second-screen windows (Fragenkatalog2, wShowPresentation2) belonging to
 * the page being left are closed. The start of the external MagneticBoard program is guarded by a
 * process check and tied to a repeating export timer. Shared state lives in Globals: CurrentPart
 * and PreviousPart decide whether the back button shows, windowMainScreen supplies page names and
 * page objects, and oldWindow and newWindow record the windows involved in a switch or logout.
 */
using PrivaZo.Classes;
using WpfTest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrivaZo.UserControls
{
    /// <summary>
    /// Interaction logic for ucTopMenu.xaml
    /// </summary>
    public partial class ucTopMenu : UserControl
    {
        /// <summary>
        /// Being a dependency property, it can be bound in XAML; while it is null, every Navigate
        /// call in the click handler is skipped by the null-conditional operator.
        /// </summary>
        public INavigationService NavigationService
        {
            get => (INavigationService)GetValue(NavigationServiceProperty);
            set => SetValue(NavigationServiceProperty, value);
        }

        /// <summary>
        /// Registered under the CLR property's name with a default of null, so no navigation
        /// happens until a host sets it.
        /// </summary>
        public static readonly DependencyProperty NavigationServiceProperty =
            DependencyProperty.Register("NavigationService",
                typeof(INavigationService),
                typeof(ucTopMenu),
                new PropertyMetadata(null));

        /// <summary>
        /// These getters expose the named XAML buttons so a host page can read or change their
        /// state, such as isActive or Visibility.
        /// </summary>
        public ucMenuButton buttonStartSite
        {
            get
            {
                return bStartSite;
            }
        }

        public ucMenuButton buttonAdminPanel
        {
            get
            {
                return bAdminPanel;
            }
        }

        public ucMenuButton buttonEigeneMedien
        {
            get
            {
                return bEigeneMedien;
            }
        }

        public ucMenuButton buttonFragenkatalog
        {
            get
            {
                return bFragenkatalog;
            }
        }

        /// <summary>
        /// An empty string leaves the current photo as it is; null or a relative path throws from
        /// the Uri constructor, and unlike UserControl_Loaded nothing here catches it.
        /// </summary>
        public void setUserPhoto(string url)
        {
            if (url != "")
            {
                System.Windows.Media.Imaging.BitmapImage     bi3 = new System.Windows.Media.Imaging.BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(url);
                // Decodes the bitmap at 50 pixels wide, keeping the aspect ratio, so a large photo
                // is not held in memory at full size.
                bi3.DecodePixelWidth = 50;
                bi3.EndInit();
                UserPhoto.ImageSource = bi3;
            }
        }

        /// <summary>
        /// Read-only; reports whatever the constructor or the click handler last set on
        /// bBackToShow.
        /// </summary>
        public Visibility buttonBackVisibility
        {
            get
            {
                return bBackToShow.Visibility;
            }
        }

        public string UserName { set { tbUserName.Text = value; } }

        /// <summary>
        /// Clears every child first so that only one button stays highlighted, then maps the key,
        /// e.g. "Fragen" to bFragenkatalog; any other key, including null or "Main", falls through
        /// to bStartSite. Every child of spMenuContainer must be a ucMenuButton or the foreach cast
        /// throws.
        /// </summary>
        public void setActiveItem(string part)
        {
            foreach (ucMenuButton el in spMenuContainer.Children)
            {
                el.isActive = false;
            }
            switch (part)
            {
                case "Admin":
                    bAdminPanel.isActive = true;
                    break;
                case "Eigene":
                    bEigeneMedien.isActive = true;
                    break;
                case "Fragen":
                    bFragenkatalog.isActive = true;
                    break;
                case "Magnetic":
                    bMagneticBoard.isActive = true;
                    break;
                default:
                    bStartSite.isActive = true;
                    break;
            }
        }

        /// <summary>
        /// When true, the next HideAllWindows call leaves the Fragenkatalog2 window open; the flag
        /// is reset after every pass.
        /// </summary>
        private bool isFragenSecondOpened = false;
        /// <summary>
        /// Both checks read Globals once, at construction: the Fragen button is collapsed when the
        /// flag is off, and the back button shows only when the user arrived at Fragenkatalog from
        /// wShowPresentation.
        /// </summary>
        public ucTopMenu()
        {
            InitializeComponent();
            if (!Globals.showFragenInMenu)
            {
                bFragenkatalog.Visibility = Visibility.Collapsed;
            }
            if (Globals.PreviousPart == "wShowPresentation" && Globals.CurrentPart == "Fragenkatalog")
                bBackToShow.Visibility = Visibility.Visible;
            else
                bBackToShow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shifts only on a real change, so repeating a part never overwrites PreviousPart with
        /// itself. Example: Current "Fragenkatalog", call with "wShowPresentation" gives Previous
        /// "Fragenkatalog", Current "wShowPresentation"; a second identical call changes nothing.
        /// </summary>
        private void setPreviousPart(string currentPart)
        {
            if (Globals.CurrentPart != currentPart)
            {
                Globals.PreviousPart = Globals.CurrentPart;
                Globals.CurrentPart = currentPart;
            }
        }

        /// <summary>
        /// Returns the first open window whose runtime type name matches, or null when none is
        /// open; the twin method below does the same for wShowPresentation2.
        /// </summary>
        private Fragenkatalog2 getFragenSecondWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType().Name == "Fragenkatalog2")
                {
                    return (Fragenkatalog2)window;
                }
            }
            return null;
        }

        private wShowPresentation2 getShowPresentationSecondWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType().Name == "wShowPresentation2")
                {
                    return (wShowPresentation2)window;
                }
            }
            return null;
        }

        /// <summary>
        /// Every application window except Globals.newWindow is dealt with: the two second-screen
        /// types are closed, all others only hidden, and Fragenkatalog2 is passed over when
        /// isFragenSecondOpened is set.
        /// </summary>
        private void HideAllWindows()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (! window.Equals(Globals.newWindow))
                {
                    if (window.GetType().Name == "Fragenkatalog2")
                    {
                        if (isFragenSecondOpened)
                        {
                            continue;
                        }
                    }
                    if (window.GetType().Name != "wShowPresentation2" && window.GetType().Name != "Fragenkatalog2")
                        window.Hide();
                    else
                        window.Close();
                }
            }
            // Resetting here means the Fragenkatalog2 exemption covers a single pass.
            isFragenSecondOpened = false;
        }

        /// <summary>
        /// The sender must be a ucMenuButton. The order is: mark it active, store the hosting
        /// window in Globals.oldWindow, collapse the back button, navigate by button Name, then
        /// close second-screen windows for the page named in previousPage.
        /// </summary>
        private void MenuButton_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (ucMenuButton el in spMenuContainer.Children)
            {
                el.isActive = false;
            }
            ucMenuButton mbtn = (ucMenuButton)sender;
            mbtn.isActive = true;

            Globals.oldWindow = System.Windows.Window.GetWindow(this);
            bBackToShow.Visibility = Visibility.Collapsed;
            if (mbtn.Name == "bStartSite")
            {
                NavigationService?.Navigate("Main");
            }
            if (mbtn.Name == "bAdminPanel")
            {
                NavigationService?.Navigate("Admin");
            }
            if (mbtn.Name == "bEigeneMedien")
            {
                NavigationService?.Navigate("MainMedia");
            }
            if (mbtn.Name == "bFragenkatalog")
            {
                // The presentation's card state is saved before navigation leaves that page.
                if (Globals.windowMainScreen.currentPage == "ShowPresentation")
                {
                    Globals.windowMainScreen.showPresentation.saveCardsState();
                }
                NavigationService?.Navigate("Fragen");
                Globals.windowMainScreen.fragenWindow.setBackButtonVisible(Globals.windowMainScreen.previousPage == "ShowPresentation");
                if (Globals.windowMainScreen.previousPage == "ShowPresentation")
                {
                    // When coming from the presentation with its second window open, that window
                    // is swapped for the Fragen second window.
                    wShowPresentation2 window = getShowPresentationSecondWindow();
                    if (window != null)
                    {
                        window.Close();
                        Globals.windowMainScreen.fragenWindow.OpenSecondWindow();
                    }
                }
            }
            if (mbtn.Name == "bBackToShow")
            {
                setPreviousPart("wShowPresentation");
                NavigationService?.Navigate("ShowPresentation");
                // A new list is passed, so the presentation gets its own copy of Globals.lCards
                // rather than the global instance.
                Globals.windowMainScreen.showPresentation.fillCardList(new List<string>(Globals.lCards));
            }

            // These two checks run for every button, after navigation. When bFragenkatalog has
            // already swapped windows above, the lookup below finds no wShowPresentation2 and does
            // nothing.
            if (Globals.windowMainScreen.previousPage == "Fragen")
            {
                Fragenkatalog2 window = getFragenSecondWindow();
                if (window != null)
                {
                    window.Close();
                }
            }
            if (Globals.windowMainScreen.previousPage == "ShowPresentation")
            {
                wShowPresentation2 window = getShowPresentationSecondWindow();
                if (window != null)
                {
                    window.Close();
                }
            }


            // If a MagneticBoard process is already running, only an alert is shown and no second
            // copy is started.
            if (mbtn.Name == "bMagneticBoard")
            {
                if (Globals.IsProcessOpen("MagneticBoard"))
                {
                    Alert alert = new Alert("Aufmerksamkeit", "Dieses Programm läuft bereits. Warten Sie, bis es geladen ist.", "OK");
                    alert.ShowDialog();
                }
                else
                {
                    string workingDir = System.IO.Directory.GetCurrentDirectory();
                    // The path is resolved relative to the current directory, e.g. C:\App\bin
                    // gives C:\App\Magnetic\, and the executable name is appended to it.
                    string magneticDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(workingDir, @"..\Magnetic\"));
                    System.Diagnostics.Process Proc = new System.Diagnostics.Process();
                    // Without EnableRaisingEvents the Exited event never fires, and the timer
                    // would never be disposed.
                    Proc.EnableRaisingEvents = true;
                    Proc.StartInfo.FileName = magneticDir + "MagneticBoard.exe";
                    // Launches through the shell; output is not redirected, which also requires
                    // UseShellExecute to be false.
                    Proc.StartInfo.UseShellExecute = true;
                    
                    Proc.StartInfo.WorkingDirectory = magneticDir;
                    Proc.StartInfo.RedirectStandardOutput = false;
                    Proc.Exited += new EventHandler(Proc_Exited);
                    // Starts Globals.exportTimerWork immediately and repeats it every 3 seconds
                    // until the board process exits. It is assigned before the start, so Exited
                    // always disposes this timer.
                    Globals.exportTimer = new System.Threading.Timer(Globals.exportTimerWork, "", TimeSpan.Zero, TimeSpan.FromSeconds(3));
                    Proc.Start();
                }
            }

                
        }

        /// <summary>
        /// Exited is raised on a thread-pool thread once the board process ends; disposing the
        /// timer stops the periodic export work.
        /// </summary>
        void Proc_Exited(object sender, EventArgs e)
        {
            Globals.exportTimer.Dispose();
        }

        /// <summary>
        /// Logout resets the teacher globals and clears DbUserList, then shows a new login
        /// MainWindow and records it as Globals.newWindow, the window that HideAllWindows leaves
        /// alone.
        /// </summary>
        private void BLogOut_Click(object sender, RoutedEventArgs e)
        {
            Globals.oldWindow = System.Windows.Window.GetWindow(this);
            Globals.teacherID = "1";
            Globals.teacherName = "";
            Globals.DbUserList.Clear();
            MainWindow loginWindow = new WpfTest.MainWindow();
            loginWindow.Show();
            Globals.newWindow = loginWindow;
            wExit w = new wExit();
            Globals.XExit = true;
        }

        /// <summary>
        /// The two try blocks are independent, so a missing or bad photo URI does not stop the
        /// admin check and name display; any failure silently keeps the XAML defaults.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage bi3 = new System.Windows.Media.Imaging.BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(Globals.currentUser.userphoto);
                bi3.DecodePixelWidth = 50;
                bi3.EndInit();
                UserPhoto.ImageSource = bi3;
            }
            catch { }

            try
            {
                // If currentUser is null the exception is swallowed, leaving the admin button
                // visible and the name unset.
                if (!Globals.currentUser.isadmin) bAdminPanel.Visibility = Visibility.Collapsed;
                tbUserName.Text = Globals.teacherName;
            }
            catch { }
        }
    }
}
