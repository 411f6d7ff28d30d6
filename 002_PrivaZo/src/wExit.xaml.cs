/*
 * Constructing this window closes application windows and records through Globals.XExit how the
 * exit happened; each constructor ends by closing the window itself. The parameterless form closes
 * every window except Globals.newWindow. The bool form does the same and also forces garbage
 * collection. The string form closes only Globals.windowMainScreen.
 */
using PrivaZo.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PrivaZo
{
    /// <summary>
    /// Логика взаимодействия для wExit.xaml
    /// </summary>
    public partial class wExit : System.Windows.Window
    {
        public wExit()
        {
            InitializeComponent();
            foreach (System.Windows.Window o in Application.Current.Windows)
            {
                // XExit is overwritten on every pass of the loop, so its final value depends on
                // whether Globals.newWindow is the last window enumerated.
                if (o.Equals(Globals.newWindow))
                {
                    Globals.XExit = true;
                }
                else
                {
                    Globals.XExit = false;
                    System.Windows.Window window = o;
                    window.Close();
                    window=null;
                }
            }
            Close();
        }

        public wExit(bool partial) {
            InitializeComponent();
            Globals.XExit = partial;
            foreach (System.Windows.Window o in Application.Current.Windows)
            {
                if (o.Equals(Globals.newWindow))
                {
                }
                else
                {
                    System.Windows.Window window = o;
                    window.Close();
                    window = null;
                }
            }
            Close();
            // Collecting, waiting for finalizers, then collecting again also reclaims objects
            // released by finalizers. XExit keeps the passed value until after this.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            Globals.XExit = true;

        }
        public wExit(string logout) {
            InitializeComponent();
            Globals.XExit = false;
            Globals.windowMainScreen.Close();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            Close();
        }
     }
}
