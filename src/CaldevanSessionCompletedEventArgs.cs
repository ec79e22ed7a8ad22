/*
 * Completion arguments for sign-in and sign-out: the error and user state of
 * AsyncCompletedEventArgs, never marked cancelled, plus the session concerned.
 */
using System;
using System.ComponentModel;

namespace Caldevan
{
    public delegate void CaldevanSessionCompletedEventHandler(object sender, CaldevanSessionCompletedEventArgs e);

    public class CaldevanSessionCompletedEventArgs : AsyncCompletedEventArgs
    {
        public CaldevanSessionCompletedEventArgs(ICaldevanSession session, Exception error, object userState)
            : base(error, false, userState)
        {
            this.Session = session;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ICaldevanSession Session { get; private set; }
    }
}
