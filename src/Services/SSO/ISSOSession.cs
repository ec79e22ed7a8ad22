/*
 * Describes a signed-in account as the sign-in service returns it, and the arguments that carry
 * such a session or an error to sign-in and sign-out listeners.
 */
using System;

namespace Caldevan.Services.SSO
{
    public interface ISSOSession
    {
        Guid Token { get; }
        string Identifier { get; }
        string FirstName { get; }
        string LastName { get; }
        string MSISDN { get; }
        string IPTV { get; }
    }

    public class SSOSessionEventArgs : EventArgs
    {
        public SSOSessionEventArgs(ISSOSession session, Exception error)
        {
            this.Session = session;
            this.Error = error;
        }

        public ISSOSession Session { get; private set; }
        public Exception Error { get; private set; }
    }
}
