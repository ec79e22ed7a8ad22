/*
 * Every sign-in, whether from stored credentials, a username or an MSISDN and token, ends in the
 * private LoginAsync, which posts a form to ServiceEnvironment and, on success only, runs its
 * store action before raising LoginCompleted with an SSOSession read from the answer. Logout
 * clears storage, then ends the token at the service. Both events are raised from ServiceClient's
 * callback, or at once when nothing is sent, not on the dispatcher.
 */
using System;
using System.Xml.Linq;

namespace Caldevan.Services.SSO
{
    /// <summary>
    /// Signs in and out at the sign-in service. A permanent sign-in keeps the credentials in
    /// SessionStorage, where LoginAsync() finds them again; a token sign-in keeps the token in the
    /// password's place beside the MSISDN.
    /// </summary>
    public class SSOClient
    {
        /// <summary>
        /// Static, so shared by every client; until set it is Production, the enum's zero value.
        /// </summary>
        public static CaldevanServiceEnvironment ServiceEnvironment { get; set; }

        public event EventHandler<SSOSessionEventArgs> LoginCompleted;
        public event EventHandler<SSOSessionEventArgs> LogoutCompleted;

        public void LoginAsync()
        {
            string username, password, msisdn;
            SessionStorage.Load(out username, out password, out msisdn);

            // A stored username wins over a stored MSISDN; a token sign-in stores null there, so
            // its MSISDN and the token in the password slot are used.
            if (!string.IsNullOrEmpty(username))
            {
                // permanent is false since the credentials are already stored.
                this.LoginAsync(username, password, false);
            }
            else if (!string.IsNullOrEmpty(msisdn))
            {
                this.LoginWithTokenAsync(msisdn, password, false);
            }
            else
            {
                // Raised before this method returns, with a null session.
                this.OnLoginCompleted(null, new InvalidOperationException("No credentials are stored."));
            }
        }

        public void LoginAsync(string username, string password, bool permanent)
        {
            // Storing null as MSISDN makes a later LoginAsync() take the username branch.
            this.LoginAsync("sso/login", ServiceClient.Query("username", username, "password", password), permanent ? new Action(() => SessionStorage.Store(username, password, null)) : null);
        }

        public void LoginWithTokenAsync(string msisdn, string token, bool permanent)
        {
            this.LoginAsync("sso/token", ServiceClient.Query("msisdn", msisdn, "token", token), permanent ? new Action(() => SessionStorage.Store(null, token, msisdn)) : null);
        }

        /// <summary>
        /// The stored credentials are cleared; a null session makes no request.
        /// </summary>
        public void LogoutAsync(ISSOSession session)
        {
            // Cleared before the request, so a failed sign-out still forgets them.
            SessionStorage.Store(null, null, null);

            if (session == null)
            {
                this.OnLogoutCompleted(null);
                return;
            }

            ServiceClient.GetAsync(ServiceEnvironment, "sso/logout?" + ServiceClient.Query("token", session.Token.ToString()), (element, error) => this.OnLogoutCompleted(error));
        }

        private void LoginAsync(string path, string form, Action store)
        {
            ServiceClient.PostAsync(ServiceEnvironment, path, form, (element, error) =>
            {
                // A failed or non-permanent sign-in leaves the stored credentials as they were.
                if (error == null && store != null)
                {
                    store();
                }

                this.OnLoginCompleted(error == null ? new SSOSession(element) : null, error);
            });
        }

        private void OnLoginCompleted(ISSOSession session, Exception error)
        {
            if (this.LoginCompleted != null)
            {
                this.LoginCompleted(this, new SSOSessionEventArgs(session, error));
            }
        }

        private void OnLogoutCompleted(Exception error)
        {
            if (this.LogoutCompleted != null)
            {
                this.LogoutCompleted(this, new SSOSessionEventArgs(null, error));
            }
        }

        private class SSOSession : ISSOSession
        {
            public SSOSession(XElement element)
            {
                // The token attribute must hold a Guid; if it is missing or malformed the
                // constructor throws, and LoginCompleted is not raised. Other missing attributes
                // give null.
                this.Token = new Guid((string)element.Attribute("token"));
                this.Identifier = (string)element.Attribute("identifier");
                this.FirstName = (string)element.Attribute("firstName");
                this.LastName = (string)element.Attribute("lastName");
                this.MSISDN = (string)element.Attribute("msisdn");
                this.IPTV = (string)element.Attribute("iptv");
            }

            public Guid Token { get; private set; }
            public string Identifier { get; private set; }
            public string FirstName { get; private set; }
            public string LastName { get; private set; }
            public string MSISDN { get; private set; }
            public string IPTV { get; private set; }
        }
    }
}
