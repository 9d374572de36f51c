/*
 * Gives any FrameworkElement a fading value swap through attached properties. When the Binding
 * attached value changes, BindingChanged raises the bubbling OwnAnimation routed event with the
 * new value. If no handler marks that event handled, the FadeOutStoryboard starts on the element.
 * When it completes, reflection sets the CLR property named by the Property attached value to the
 * current Binding value, and then the FadeInStoryboard starts. Property and both storyboards are
 * read when Binding changes, so they need to be set on the element first.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LorraLor.Animation
{
    public class ContentTransition : DependencyObject
    {
        /// <summary>
        /// Setting this attached value is what starts the transition, through the BindingChanged
        /// callback.
        /// </summary>
        public static DependencyProperty BindingProperty =
            DependencyProperty.RegisterAttached("Binding", typeof (Object), typeof (ContentTransition),
                                                new PropertyMetadata(BindingChanged));

        public static Object GetBinding(DependencyObject e)
        {
            return e.GetValue(BindingProperty);
        }

        public static void SetBinding(DependencyObject e, Object value)
        {
            e.SetValue(BindingProperty, value);
        }

        public static DependencyProperty PropertyProperty =
            DependencyProperty.RegisterAttached("Property", typeof (String), typeof (ContentTransition));

        public static String GetProperty(DependencyObject e)
        {
            return (String) e.GetValue(PropertyProperty);
        }

        public static void SetProperty(DependencyObject e, String value)
        {
            e.SetValue(PropertyProperty, value);
        }

        public static DependencyProperty FadeInStoryboard =
            DependencyProperty.RegisterAttached("FadeInStoryboard", typeof (Storyboard), typeof (ContentTransition));

        public static Storyboard GetFadeInStoryboard(DependencyObject e)
        {
            return (Storyboard) e.GetValue(FadeInStoryboard);
        }

        public static void SetFadeInStoryboard(DependencyObject e, Storyboard value)
        {
            e.SetValue(FadeInStoryboard, value);
        }

        public static DependencyProperty FadeOutStoryboard =
            DependencyProperty.RegisterAttached("FadeOutStoryboard", typeof (Storyboard), typeof (ContentTransition));

        public static Storyboard GetFadeOutStoryboard(DependencyObject e)
        {
            return (Storyboard) e.GetValue(FadeOutStoryboard);
        }

        public static void SetFadeOutStoryboard(DependencyObject e, Storyboard value)
        {
            e.SetValue(FadeOutStoryboard, value);
        }

        public static readonly RoutedEvent OwnAnimationEvent = EventManager.RegisterRoutedEvent(
            "OwnAnimation", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ContentTransition));

        public static void AddOwnAnimationHandler(DependencyObject d, RoutedEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null) element.AddHandler(OwnAnimationEvent, handler);
        }

        public static void RemoveOwnAnimationHandler(DependencyObject d, RoutedEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null) element.RemoveHandler(OwnAnimationEvent, handler);
        }

        private static void BindingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;

            // The new value is passed as the event's source argument, so OwnAnimation handlers can
            // see what is arriving.
            RoutedEventArgs eventArgs = new RoutedEventArgs(OwnAnimationEvent, e.NewValue);
            element.RaiseEvent(eventArgs);

            // A handler that sets Handled takes over the change, and then neither storyboard nor
            // the property write runs.
            if (!eventArgs.Handled)
            {
                var fadeOut = GetFadeOutStoryboard(dependencyObject);
                var fadeIn = GetFadeInStoryboard(dependencyObject);

                // Declared before it is assigned so the lambda can refer to itself and
                // unsubscribe.
                EventHandler onCompleted = null;
                onCompleted =
                    (sender, args) =>
                        {
                            // Removing itself stops repeated changes, which reuse the same
                            // storyboard, from stacking handlers that would each write the value
                            // and fade in again.
                            fadeOut.Completed -= onCompleted;
                            // The value is read from Binding when the fade-out finishes rather
                            // than captured at the change, so a later change made during the fade
                            // wins.
                            dependencyObject.GetType().GetProperty(
                                GetProperty(dependencyObject))
                                .SetValue(dependencyObject, GetBinding(dependencyObject), null);
                            fadeIn.Begin(element);
                        };
                fadeOut.Completed += onCompleted;
                fadeOut.Begin(element);
            }
        }
    }
}
