/*
 * Console host that drives the core the way the phone app would, with guide output printed instead
 * of shown on pages. It points the production service address at the third argument or a local
 * default. It then builds and initializes the core around a console UI core, signs in with the
 * given user and password, and waits for the live channels and the live-TV flag. Next it prints
 * each live channel with its current programme and today's events, then signs out. Guide and
 * session values are read only inside OnUI, which runs a function on the core's dispatcher and
 * blocks until it returns. The exit code is 2 for too few arguments, 1 for a failed or unanswered
 * sign-in, and 0 otherwise.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Caldevan.Controls.Converters;
using Caldevan.Logic;
using Caldevan.Services;

namespace Caldevan.Example
{
    /// <summary>
    /// Does the host's and the phone app's part: signs in, shows the live channels and today's
    /// events, signs out. Usage: Example USER PASSWORD [SERVICE-ADDRESS]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Example USER PASSWORD [SERVICE-ADDRESS]");
                return 2;
            }

            var frame = new Frame();
            new Application { RootVisual = frame };
            // The third argument, when given, replaces the production base address; without it a
            // local default is used.
            ServiceClient.BaseAddresses[CaldevanServiceEnvironment.Production] = new Uri(args.Length > 2 ? args[2] : "http://127.0.0.1:5081/");

            // The core is initialized before any session call, and the console UI core supplies
            // the frame it works with.
            var core = new CaldevanCore(new ConsoleUICore { Frame = frame });
            core.Initialize();

            var signedIn = new ManualResetEventSlim();
            CaldevanSessionCompletedEventArgs login = null;
            // The handler is attached before LoginAsync so that a completion raised during the
            // call is not missed.
            core.SessionCore.LoginCompleted += (s, e) =>
            {
                login = e;
                signedIn.Set();
            };
            core.SessionCore.LoginAsync(args[0], args[1], false);
            // The wait gives up after 10 seconds. On a timeout the || stops evaluation before
            // login.Error is read, and login is then still null, so the message below reports "no
            // answer" instead of an error.
            if (!signedIn.Wait(10000) || login.Error != null)
            {
                Console.WriteLine("Sign-in failed: {0}", login != null ? login.Error.Message : "no answer");
                return 1;
            }

            var logic = core.LogicCore;
            var session = core.CurrentSession;
            // Polls up to 100 times, 100 ms apart (about 10 seconds plus dispatch time), until at
            // least one live channel exists and HasLiveTV is no longer null. When that never
            // happens, the loop still ends and printing goes on with whatever has arrived.
            for (int i = 0; i < 100 && !OnUI(() => logic.GetLiveChannels().Count > 0 && session.HasLiveTV != null); i++)
            {
                Thread.Sleep(100);
            }

            var time = new TimeTextConverter();
            OnUI(() =>
            {
                Console.WriteLine("Signed in: {0} (IPTV: {1}, live TV: {2})", session.Name, session.HasIPTV, session.HasLiveTV);
                Console.WriteLine("Live TV:");
                foreach (var channel in logic.GetLiveChannels())
                {
                    // Picks the first on-air programme whose ChannelIdentifier equals the
                    // channel's Identifier; a channel with no match is printed with "-".
                    var program = logic.GetLivePrograms().FirstOrDefault(p => p.ChannelIdentifier == channel.Identifier);
                    Console.WriteLine("  {0}: {1}", channel.Title, program != null ? program.Title + ", since " + time.Convert(program.Start, typeof(string), null, null) : "-");
                }

                Console.WriteLine("Today's events:");
                foreach (var program in logic.GetLiveEventsToday())
                {
                    Console.WriteLine("  {0}, {1}", program.Title, time.Convert(program.Start, typeof(string), null, null));
                }

                // The value is discarded; it exists only because OnUI needs a result type.
                return true;
            });

            var signedOut = new ManualResetEventSlim();
            core.SessionCore.LogoutCompleted += (s, e) => signedOut.Set();
            core.SessionCore.LogoutAsync();
            // The result of the wait is ignored, so "Signed out." is printed even after a
            // 10-second timeout.
            signedOut.Wait(10000);
            Console.WriteLine("Signed out.");
            return 0;
        }

        /// <summary>
        /// Queues the function on the dispatcher and blocks the calling thread on the event until
        /// it has run. Setting the event after the assignment makes the result visible to the
        /// caller once Wait returns.
        /// </summary>
        private static T OnUI<T>(Func<T> function)
        {
            var result = default(T);
            var done = new ManualResetEventSlim();
            CaldevanCore.Dispatcher.BeginInvoke(new Action(() =>
            {
                result = function();
                done.Set();
            }));
            done.Wait();
            return result;
        }

        /// <summary>
        /// The phone app's pages, here lines on the console.
        /// </summary>
        private class ConsoleUICore : ICaldevanUICore
        {
            public Frame Frame { get; set; }

            /// <summary>
            /// Each handler of this console UI core only prints; none of the callbacks it receives
            /// is invoked.
            /// </summary>
            public void OnLogin(ICaldevanSession session, Action<ICaldevanSession> callback)
            {
                Console.WriteLine("Asked to show the sign-in page.");
            }

            public void OnLogout(ICaldevanSession session, Action<ICaldevanSession> callback)
            {
                Console.WriteLine("Asked to sign {0} out.", session.Name);
            }

            public void OnSubscribe(Action callback)
            {
                Console.WriteLine("Asked to show the subscription page.");
            }

            public void OnPurchase(MediaInfo media, Action<MediaInfo> callback)
            {
                Console.WriteLine("Asked to sell {0}.", media.Title);
            }

            public void OnShowMessageBox(string title, object content)
            {
                Console.WriteLine("{0}: {1}", title, content);
            }
        }
    }
}
