/*
 * Gives each test a fresh core, wired as the phone app wires it, and helpers that wait on the
 * library's UI thread. The HostTest constructor points the production address at a new stub
 * server, builds the core with a RecordingUICore and initializes it; Dispose stops the server. The
 * Frame and the Application are static and shared by all tests, and the base address sits in a
 * static table, so parallel test runs are switched off.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Caldevan.Logic;
using Caldevan.Services;
using Caldevan.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caldevan.Tests
{
    /// <summary>
    /// The phone app's part: it records what the core hands over.
    /// </summary>
    public class RecordingUICore : ICaldevanUICore
    {
        /// <summary>
        /// One entry per hand-off: its name, then the arguments as passed.
        /// </summary>
        public readonly List<object[]> Calls = new List<object[]>();

        public Frame Frame { get; set; }

        public void OnLogin(ICaldevanSession session, Action<ICaldevanSession> callback) { this.Calls.Add(new object[] { "Login", session, callback }); }
        public void OnLogout(ICaldevanSession session, Action<ICaldevanSession> callback) { this.Calls.Add(new object[] { "Logout", session, callback }); }
        public void OnSubscribe(Action callback) { this.Calls.Add(new object[] { "Subscribe", callback }); }
        public void OnPurchase(MediaInfo media, Action<MediaInfo> callback) { this.Calls.Add(new object[] { "Purchase", media, callback }); }
        public void OnShowMessageBox(string title, object content) { this.Calls.Add(new object[] { "MessageBox", title, content }); }
    }

    /// <summary>
    /// Each test gets a fresh server stand-in and a core created as the phone app creates it,
    /// in an application whose root visual is a Frame.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected static readonly Frame Frame = new Frame();

        protected readonly StubServer Server = new StubServer(0);
        protected readonly RecordingUICore UI = new RecordingUICore { Frame = Frame };
        protected readonly CaldevanCore Core;

        static HostTest()
        {
            // Created once per process; the Application constructor makes this the current
            // application.
            new Application { RootVisual = Frame };
        }

        protected HostTest()
        {
            // Set before the core is built, so the core created next talks to this test's server.
            ServiceClient.BaseAddresses[CaldevanServiceEnvironment.Production] = this.Server.Address;
            this.Core = new CaldevanCore(this.UI);
            this.Core.Initialize();
        }

        public void Dispose()
        {
            this.Server.Dispose();
        }

        /// <summary>
        /// Runs the function on the UI thread, where the library changes its state.
        /// </summary>
        protected static T OnUI<T>(Func<T> function)
        {
            var result = default(T);
            var done = new ManualResetEventSlim();
            // The finally block sets the event even when the function throws, so the wait ends;
            // the result then stays default.
            CaldevanCore.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    result = function();
                }
                finally
                {
                    done.Set();
                }
            }));
            // Waits ten seconds at most, so a stuck UI thread fails the test instead of hanging
            // it.
            Assert.True(done.Wait(10000));
            return result;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            // Polls every 20 ms for up to ten seconds, with each check on the UI thread; the final
            // assert turns a timeout into a failure.
            while (!OnUI(condition) && DateTime.UtcNow < until)
            {
                Thread.Sleep(20);
            }

            Assert.True(OnUI(condition));
        }

        /// <summary>
        /// Starts a call and waits for the event it completes with.
        /// </summary>
        protected static T Await<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            var done = new ManualResetEventSlim();
            start(value =>
            {
                result = value;
                done.Set();
            });
            Assert.True(done.Wait(10000));
            return result;
        }

        protected CaldevanSessionCompletedEventArgs SignIn(Action<ISessionCore> login)
        {
            return Await<CaldevanSessionCompletedEventArgs>(done =>
            {
                // Subscribed before the login starts, so a quick completion is not missed.
                this.Core.SessionCore.LoginCompleted += (s, e) => done(e);
                login(this.Core.SessionCore);
            });
        }

        protected CaldevanSessionCompletedEventArgs SignOut()
        {
            return Await<CaldevanSessionCompletedEventArgs>(done =>
            {
                // Same order as SignIn: the handler first, then the call.
                this.Core.SessionCore.LogoutCompleted += (s, e) => done(e);
                this.Core.SessionCore.LogoutAsync();
            });
        }
    }
}
