/*
 * Window code-behind that binds to the shared App.Datamodel and forwards UI events to it: loading
 * on startup, a forced reload, and recalculation from a button or a checkbox. The two ranking
 * lists are scroll-locked, so scrolling either one moves the other's inner ScrollViewer to the
 * same vertical offset. Clicking a text block opens the selected recommendation's link only when
 * it parses as an absolute http or https URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace MyAnimelistRecommender
{
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            // The model is assigned before the XAML loads, so bindings have it from the start.
            DataContext = App.Datamodel;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // No force, so a list saved in settings is reused instead of being downloaded again.
            App.Datamodel.LoadData();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App.Datamodel.CalcBestAnime();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Forcing skips the saved list and downloads everything again.
            App.Datamodel.LoadData(true);
        }

        private void lbNormal_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The ListBox is not a ScrollViewer itself, so the one inside its template is searched
            // for.
            var scrollViewer = GetDescendantByType(lbWeighted, typeof(ScrollViewer)) as ScrollViewer;
            scrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void lbWeighted_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = GetDescendantByType(lbNormal, typeof(ScrollViewer)) as ScrollViewer;
            scrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }

        

        /// <summary>
        /// Depth-first search for the first element whose type matches exactly (subclasses do not
        /// match). Templates are applied first so that template-made children exist; it returns
        /// null when nothing matches.
        /// </summary>
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) return null;
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (App.Datamodel.SelectedRecommendation != null)
            {
                Uri link;
                if (Uri.TryCreate(App.Datamodel.SelectedRecommendation.Uri, UriKind.Absolute, out link)
                    && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(link.AbsoluteUri);
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            App.Datamodel.CalcBestAnime();
        }
    }
}
