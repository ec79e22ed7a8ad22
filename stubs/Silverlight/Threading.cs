// Stand-in for Windows Phone's Silverlight runtime (System.Windows.Threading): one UI thread for
// the process that runs queued calls in order, and a timer that ticks on it.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private Dispatcher()
        {
            new Thread(this.Run) { IsBackground = true, Name = "UI" }.Start();
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            this.queue.Add(() => method.DynamicInvoke(args));
        }

        /// <summary>
        /// An exception from a queued call is written to standard error and the loop goes on.
        /// </summary>
        private void Run()
        {
            foreach (var call in this.queue.GetConsumingEnumerable())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public void Start()
        {
            this.Stop();
            var current = new Timer(state => Dispatcher.UI.BeginInvoke(new Action<Timer>(this.OnTick), state));
            this.timer = current;
            current.Change(this.Interval, this.Interval > TimeSpan.Zero ? this.Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        private void OnTick(Timer source)
        {
            if (source == this.timer && this.Tick != null)
            {
                this.Tick(this, EventArgs.Empty);
            }
        }
    }
}
