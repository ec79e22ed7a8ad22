/*
 * Keeps a CaldevanSession in step with an SSOClient and a PurchasingProvider. The static
 * constructor chooses the SSO service environment from the app environment before any instance
 * exists. Public login and logout calls go straight to the client. The client's completion
 * handlers first record or drop the SSO session on the thread that raised them. They then queue
 * HandleLogin or HandleLogout on this object's Dispatcher, which update the session before raising
 * LoginCompleted or LogoutCompleted. Subscription changes from the purchasing provider update only
 * the live-TV flag.
 */
using System.Windows;
using Caldevan.Services;
using Caldevan.Services.Purchasing;
using Caldevan.Services.SSO;

namespace Caldevan
{
    /// <summary>
    /// Bridges SSOClient to CaldevanSession. SSO results are copied into the session on the UI
    /// thread, and live-TV access follows the purchasing provider's current subscription.
    /// </summary>
    public class SessionCore : DependencyObject, ISessionCore
    {
        #region Fields (4) 

        /// <summary>
        /// The client is created once per instance, and its two completion events are wired in the
        /// constructor.
        /// </summary>
        private readonly SSOClient client;
        /// <summary>
        /// This holds the SSO session from the last successful login and is null after a failed
        /// login or any logout completion. LogoutAsync hands it to the client as is.
        /// </summary>
        private ISSOSession sessionSSO;
        private readonly CaldevanSession session;
        private readonly PurchasingProvider purchasingProvider;

        #endregion Fields 

        #region Events (2) 

        public event CaldevanSessionCompletedEventHandler LoginCompleted;
        public event CaldevanSessionCompletedEventHandler LogoutCompleted;
        #endregion Events 

        #region Constructors (2) 

        /// <summary>
        /// Environment values other than the three listed leave SSOClient.ServiceEnvironment
        /// unchanged.
        /// </summary>
        static SessionCore()
        {
            switch (CaldevanCore.Current.Environment)
            {
                case CaldevanEnvironment.Release:
                    SSOClient.ServiceEnvironment = CaldevanServiceEnvironment.Release;
                    return;
                case CaldevanEnvironment.Test:
                    SSOClient.ServiceEnvironment = CaldevanServiceEnvironment.Test;
                    return;
                case CaldevanEnvironment.Preview:
                    SSOClient.ServiceEnvironment = CaldevanServiceEnvironment.Preview;
                    return;
            }
        }

        internal SessionCore(CaldevanSession session, PurchasingProvider purchasingProvider)
        {
            this.session = session;
            this.purchasingProvider = purchasingProvider;

            client = new SSOClient();
            client.LoginCompleted += OnLoginCompleted;
            client.LogoutCompleted += OnLogoutCompleted;

            this.purchasingProvider.SubscriptionChanged += OnSubscriptionChanged;
        }

        #endregion Constructors 

        #region Methods (10) 

        // Public Methods (4) 

        public void LoginAsync()
        {
            client.LoginAsync();
        }

        public void LoginAsync(string username, string password, bool permanent)
        {
            client.LoginAsync(username, password, permanent);
        }

        public void LoginWithTokenAsync(string msisdn, string token, bool permanent)
        {
            client.LoginWithTokenAsync(msisdn, token, permanent);
        }

        public void LogoutAsync()
        {
            client.LogoutAsync(sessionSSO);
        }

        internal void Initialize()
        {
        }

        // Private Methods (5) 

        private void HandleLogin(SSOSessionEventArgs e)
        {
            // A failed login logs the session out rather than leaving an earlier login in place.
            if (e.Error == null)
            {
                session.Login(sessionSSO);
            }
            else
            {
                session.Logout();
            }

            if (LoginCompleted != null)
            {
                // The event is raised on the dispatcher thread after the session has been updated.
                // Handlers therefore see the new state, and Error is null on success.
                LoginCompleted(this, new CaldevanSessionCompletedEventArgs(session, e.Error, null));
            }
        }

        private void HandleLogout(SSOSessionEventArgs e)
        {
            // Logout is applied even when the SSO logout reported an error.
            session.Logout();

            if (LogoutCompleted != null)
            {
                LogoutCompleted(this, new CaldevanSessionCompletedEventArgs(session, e.Error, null));
            }
        }

        private void OnLoginCompleted(object sender, SSOSessionEventArgs e)
        {
            // The field is written before dispatching because HandleLogin reads sessionSSO rather
            // than e.Session.
            if (e.Error == null)
            {
                sessionSSO = e.Session;
            }
            else
            {
                sessionSSO = null;
            }

            // BeginInvoke queues the work to the thread that owns this DependencyObject without
            // waiting for it.
            this.Dispatcher.BeginInvoke(new System.Action<SSOSessionEventArgs>(HandleLogin), e);
        }

        private void OnLogoutCompleted(object sender, SSOSessionEventArgs e)
        {
            sessionSSO = null;

            this.Dispatcher.BeginInvoke(new System.Action<SSOSessionEventArgs>(HandleLogout), e);
        }

        private void OnSubscriptionChanged(object sender, RoutedPropertyChangedEventArgs<PurchasingSubscription> e)
        {
            // A null subscription or any type other than Live clears the live-TV flag.
            var hasLiveTV = e.NewValue != null && e.NewValue.Type == PurchasingSubscriptionType.Live;

            session.SetHasLiveTV(hasLiveTV);
        }

        #endregion Methods 
    }
}
