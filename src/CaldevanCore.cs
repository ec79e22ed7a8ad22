/*
 * Serves as the application's root object. The constructor publishes the instance through the
 * static Current property, records the start time in UTC, creates the one session and sets the UI
 * culture. Initialize must run afterwards: it builds navigation and the EPG, streaming and
 * purchasing providers, then passes those same instances and the session to LogicCore and
 * SessionCore. Login, Logout, Subscribe, Purchase and ShowMessageBox forward to the UI core when
 * one was supplied and otherwise do nothing. Cultures are narrowed to German, French, Italian or
 * English, and CurrentCultureChanged is raised only when the value differs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Caldevan.Logic;
using Caldevan.Services;

namespace Caldevan
{
    public class CaldevanCore : ICaldevanCore
    {
        /// <summary>
        /// Raised by SetCurrentCulture with the old and new culture; during the constructor's call
        /// no handler can be attached yet.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<CultureInfo> CurrentCultureChanged;

        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed instance;
        /// GetServiceEnvironment reads it.
        /// </summary>
        public static ICaldevanCore Current { get; private set; }

        /// <summary>
        /// Looked up on every access, so Application.Current.RootVisual must already be assigned.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get { return Application.Current.RootVisual.Dispatcher; }
        }

        private CultureInfo currentCulture;
        private readonly CaldevanSession currentSession;

        public DateTime StartupTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the version number of the library.
        /// </summary>
        public string Version
        {
            get { return "1.0"; }
        }

        public ICaldevanSession CurrentSession
        {
            get
            {
                return this.currentSession;
            }
        }

        private LogicCore logicCore;
        public ILogicCore LogicCore
        {
            get { return this.logicCore; }
        }

        private SessionCore sessionCore;
        public ISessionCore SessionCore
        {
            get { return this.sessionCore; }
        }

        private NavigationCore navigationCore;
        public INavigationCore NavigationCore
        {
            get { return this.navigationCore; }
        }

        private EPGProvider epgProvider;
        private EPGTeaseringHelper epgTeasering;

        private IDiagnosticCore diagnosticCore;
        public IDiagnosticCore DiagnosticCore
        {
            get { return this.diagnosticCore; }
        }

        private StreamingProvider streamingProvider;

        private PurchasingProvider purchasingProvider;
        public IPurchasingCore PurchasingCore
        {
            get { return this.purchasingProvider; }
        }

        public ICaldevanUICore UICore
        {
            get;
            private set;
        }
        

        public CaldevanCore(ICaldevanUICore core)
        {
            Current = this;
            this.StartupTime = DateTime.UtcNow;
            this.UICore = core;

            // The session must exist before SetCurrentCulture runs, because that method calls
            // currentSession.SetLanguage.
            currentSession = new CaldevanSession();
            SetCurrentCulture(CultureInfo.CurrentUICulture);
        }

        public void Initialize()
        {
            this.navigationCore = new NavigationCore();
            // Unlike Login and Logout, this step does not check UICore for null, so a UI core with
            // a frame is required here.
            this.navigationCore.Initialize(UICore.Frame);

            var environment = GetServiceEnvironment();

            // The three fetch flags are cleared before any later code starts the provider.
            this.epgProvider = new EPGProvider(environment, this.CurrentSession)
            {
                FetchMovies = false,
                FetchClips = false,
                FetchRadio = false
            };

            this.epgTeasering = new EPGTeaseringHelper(this.epgProvider, this.currentSession)
            {
                ClipHighlightsCount = 40
            };

            this.diagnosticCore = null;

            this.streamingProvider = new StreamingProvider(environment, this.currentSession);
            this.purchasingProvider = new PurchasingProvider(environment, this.currentSession);

            // The five-argument constructor is used here, so LogicCore shares these provider
            // instances instead of building its own.
            this.logicCore = new LogicCore(currentSession, purchasingProvider, streamingProvider, epgProvider, epgTeasering);
            
            this.sessionCore = new SessionCore(currentSession, purchasingProvider);

            // LogicCore.Initialize queues an EPG refresh on the dispatcher and starts the EPG
            // provider.
            this.logicCore.Initialize();

            this.sessionCore.Initialize();
        }

        public CultureInfo CurrentCulture
        {
            get { return currentCulture; }
            set { SetCurrentCulture(value); }
        }

        public string CurrentCultureCode
        {
            // SetCurrentCulture only stores the neutral cultures de, fr, it or en, so this yields
            // one of those four codes, lower-cased with invariant rules.
            get { return this.CurrentCulture.TwoLetterISOLanguageName.ToLower(CultureInfo.InvariantCulture); }
        }

        public void Login()
        {
            this.Login(null);
        }

        public void Logout()
        {
            this.Logout(null);
        }

        /// <summary>
        /// If there is no UI core, the callback is never invoked.
        /// </summary>
        public void Login(Action<ICaldevanSession> callback)
        {
            if (this.UICore != null)
            {
                this.UICore.OnLogin(CurrentSession, callback);
            }
        }

        public void Logout(Action<ICaldevanSession> callback)
        {
            if (UICore != null)
            {
                UICore.OnLogout(CurrentSession, callback);
            }
        }

        public void Subscribe()
        {
            this.Subscribe(null);
        }

        public void Purchase(MediaInfo media)
        {
            this.Purchase(media, null);
        }

        public void Subscribe(Action callback)
        {
            if (UICore != null)
            {
                UICore.OnSubscribe(callback);
            }
        }

        public void Purchase(MediaInfo media, Action<MediaInfo> callback)
        {
            if (UICore != null)
            {
                UICore.OnPurchase(media, callback);
            }
        }

        public void ShowMessageBox(string title, object content)
        {
            if (UICore != null)
            {
                UICore.OnShowMessageBox(title, content);
            }
        }

        public CaldevanEnvironment Environment
        {
            get
            {
                // This always returns Live, so GetServiceEnvironment falls through to Production.
                return CaldevanEnvironment.Live;
            }
        }

        /// <summary>
        /// Reduces any culture to one of four neutral cultures. For example, de-CH becomes "de",
        /// es-ES becomes "en" and null becomes "en". The session language is updated on every call.
        /// The event fires only when the new culture differs; on the first call old is null, so
        /// Equals returns false.
        /// </summary>
        private void SetCurrentCulture(CultureInfo culture)
        {
            if (culture != null)
            {
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "de":
                        culture = new CultureInfo("de");
                        break;
                    case "fr":
                        culture = new CultureInfo("fr");
                        break;
                    case "it":
                        culture = new CultureInfo("it");
                        break;
                    default:
                        culture = new CultureInfo("en");
                        break;
                }
            }
            else
            {
                culture = new CultureInfo("en");
            }

            var old = currentCulture;
            currentCulture = culture;
            currentSession.SetLanguage(culture);

            if (!culture.Equals(old) && CurrentCultureChanged != null)
            {
                CurrentCultureChanged(this, new RoutedPropertyChangedEventArgs<CultureInfo>(old, culture));
            }
        }

        /// <summary>
        /// Stage maps to Stage and Dev maps to Develop. Any other value, or a null Current, yields
        /// Production.
        /// </summary>
        internal static CaldevanServiceEnvironment GetServiceEnvironment()
        {
            if (Current != null)
            {
                switch (Current.Environment)
                {
                    case CaldevanEnvironment.Stage: return CaldevanServiceEnvironment.Stage;
                    case CaldevanEnvironment.Dev: return CaldevanServiceEnvironment.Develop;
                }
            }

            return CaldevanServiceEnvironment.Production;
        }

        /// <summary>
        /// Returns the culture for the code, or the current UI culture if the CultureInfo
        /// constructor throws.
        /// </summary>
        private static CultureInfo GetLanguage(string languageCode)
        {
            try
            {
                return new CultureInfo(languageCode);
            }
            catch { }

            return CultureInfo.CurrentUICulture;
        }
    }
}
