/*
 * Second splash variant: after loading, a background thread waits 6 seconds and then raises
 * StarteEndlichEvent on the window's dispatcher. The window is not closed at that point; it closes
 * and stops its dispatcher only when the DoubleAnimation completes, so the splash can still be on
 * screen after the main window appears.
 */
using System.Windows;

namespace MyAnimelistRecommender
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new System.Threading.Thread(() =>
                                            {
                                                System.Threading.Thread.Sleep(6000);

                                                // The event is raised on the window's own thread,
                                                // not on the worker thread.
                                                this.Dispatcher.Invoke(new System.Action(() =>
                                                                                      {
                                                                                          if (StarteEndlichEvent != null)
                                                                                              StarteEndlichEvent(this, null);
                                                                                      }));
                                            }).Start();
        }
        public event System.EventHandler StarteEndlichEvent;

        private void DoubleAnimation_Completed(object sender, System.EventArgs e)
        {
            this.Close();
            // Stops the Dispatcher.Run loop that keeps this window's thread alive, so that thread
            // can end.
            this.Dispatcher.InvokeShutdown();
        }
    }
}
