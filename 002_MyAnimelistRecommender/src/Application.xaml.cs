/*
 * Starts the program by building the main window hidden (minimized, no taskbar entry), then shows
 * a splash window on a separate STA thread with its own dispatcher loop, choosing one of two
 * splash windows at random. When the splash raises StarteEndlichEvent, the handler hands control
 * back to the main window's thread, which makes it the application's main window and shows it.
 * Datamodel is a shared static instance, created on first read.
 */
using System;
using System.Windows;

namespace MyAnimelistRecommender
{
    /// <summary>
    /// Interaction logic for Application.xaml
    /// </summary>
    public partial class App : Application
    {
        private static MyAnimelistRecommender.Datamodel _Datamodel;

        /// <summary>
        /// Created on first read and reused afterwards; the setter is private, so only App can
        /// replace it.
        /// </summary>
        public static MyAnimelistRecommender.Datamodel Datamodel
        {
            get
            {
                if (_Datamodel == null)
                {
                    _Datamodel = new MyAnimelistRecommender.Datamodel();
                }
                return _Datamodel;
            }
            private set
            {
                _Datamodel = value;
            }
        }

        MainWindow View;
        SplashScreen splash;
        Random r = new Random();
        Splash splash2;
        void Application_Startup(object sender, StartupEventArgs e)
        {
            View = new MainWindow();

            View.ShowInTaskbar = false;
            View.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            View.WindowState = WindowState.Minimized;

            // WPF windows need an STA thread and a running dispatcher, and Dispatcher.Run keeps
            // this thread alive until the splash calls InvokeShutdown.
            new System.Threading.Thread(() =>
            {
                // Even or odd picks one of the two splash windows, about half the time each.
                if (r.Next(10000000) % 2 == 0)
                {
                    splash = new SplashScreen();
                    splash.StarteEndlichEvent += new EventHandler(splash_StarteEndlichEvent);
                    splash.Show();
                }
                else
                {
                    splash2 = new Splash();
                    splash2.StarteEndlichEvent += new EventHandler(splash_StarteEndlichEvent);
                    splash2.Show();
                }

                
                System.Windows.Threading.Dispatcher.Run();
            }) { 
                ApartmentState = System.Threading.ApartmentState.STA
                
            }.Start();

            
        
        }

        void splash_StarteEndlichEvent(object sender, EventArgs e)
        {
            // The event is raised on the splash thread, so the work is queued to View's own
            // dispatcher, because View can only be touched from the thread that created it.
            View.Dispatcher.BeginInvoke(new Action(() =>
              {
                  Application.Current.MainWindow = View;
                  // From here on, closing View ends the application.
                  Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;

                  View.ShowInTaskbar = true;
                  View.WindowState = WindowState.Normal;
                  View.Show();
              }));
        }
    }
}
