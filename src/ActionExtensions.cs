/*
 * Runs an action once after a delay, using a one-shot dispatcher timer and, when an application
 * root visual exists, that visual's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Caldevan
{
    public static class ActionExtensions
    {
        public static void BeginInvoke(this Action action, TimeSpan startTime)
        {
            var timer = new DispatcherTimer { Interval = startTime };
            timer.Tick += (o, args) =>
            {
                // Stopping first makes the timer fire only once.
                timer.Stop();

                if (Application.Current != null && Application.Current.RootVisual != null)
                {
                    Application.Current.RootVisual.Dispatcher.BeginInvoke(action);
                }
                else
                {
                    // Without a root visual the action runs inline on the timer tick.
                    action.Invoke();
                }
            };
            timer.Start();
        }
    }
}
