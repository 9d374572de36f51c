/*
 * Splash window that, once loaded, waits 4.2 seconds on a background thread and then, on its own
 * dispatcher, raises StarteEndlichEvent, closes itself and shuts that dispatcher down, which ends
 * the thread it runs on. If no handler is attached, the window stays open. Storyboard_Completed
 * restarts Storyboard1, so that animation repeats.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using MyAnimelistRecommender.DataObject;
using HtmlAgilityPack;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace MyAnimelistRecommender
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        public Splash()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(4200);
                // Invoke runs the block on the window's thread, because the window cannot be
                // closed from the sleeping worker thread.
                this.Dispatcher.Invoke(new Action(() =>
                {

                    if (StarteEndlichEvent != null)
                    {
                        StarteEndlichEvent(this, null);
                        // Closing and shutting down happen only when a handler exists.
                        this.Close();
                        this.Dispatcher.InvokeShutdown();
                    }
                }));
            })).Start();
        }

        public event EventHandler StarteEndlichEvent;

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            ((Storyboard)this.FindResource("Storyboard1")).Begin();
        }

        private void Storyboard_Completed_1(object sender, System.EventArgs e)
        {
        }
    }
}
