/*
 * Holds the signed-in user's session state as dependency properties and raises typed change events
 * for authentication, language, IPTV and live TV. Login copies an SSO session into the properties
 * and sets IsAuthenticated last. Logout clears everything and sets the flags to false. SetLanguage
 * narrows any culture to German, French, Italian or English. Each of the four events is raised
 * from a static property-changed callback, so it fires only when the stored value changes; Type,
 * Token, Identifier and Name have no callbacks and raise nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Caldevan.Controls;
using Caldevan.Services.SSO;

namespace Caldevan
{
    public class CaldevanSession : DependencyObject, ICaldevanSession
    {
        #region Constructor/Destructor
        internal CaldevanSession()
        {
            // No handlers can be attached yet, so resetting here raises no events; it only puts
            // the properties in their unset state.
            this.Reset();
        }
        #endregion

        #region Events
        public event RoutedPropertyChangedEventHandler<bool?> IsAuthenticatedChanged;
        public event RoutedPropertyChangedEventHandler<CultureInfo> LanguageChanged;
        public event RoutedPropertyChangedEventHandler<bool?> HasIPTVChanged;
        public event RoutedPropertyChangedEventHandler<bool?> HasLiveTVChanged;
        #endregion

        #region DependencyProperties
        /// <summary>
        /// Only the four properties registered with a callback in their metadata feed the public
        /// change events.
        /// </summary>
        public static readonly DependencyProperty IsAuthenticatedProperty =
            DependencyProperty.Register("IsAuthenticated", typeof(bool?), typeof(CaldevanSession), new PropertyMetadata(null, OnIsAuthenticatedPropertyChanged));

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(CaldevanSessionType), typeof(CaldevanSession), null);

        public static readonly DependencyProperty TokenProperty =
            DependencyProperty.Register("Token", typeof(Guid), typeof(CaldevanSession), null);

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register("Identifier", typeof(string), typeof(CaldevanSession), null);

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(CaldevanSession), null);

        public static readonly DependencyProperty LanguageProperty =
            DependencyProperty.Register("Language", typeof(CultureInfo), typeof(CaldevanSession), new PropertyMetadata(null, OnLanguagePropertyChanged));

        public static readonly DependencyProperty HasIPTVProperty =
            DependencyProperty.Register("HasIPTV", typeof(bool?), typeof(CaldevanSession), new PropertyMetadata(null, OnHasIPTVPropertyChanged));

        public static readonly DependencyProperty HasLiveTVProperty =
            DependencyProperty.Register("HasLiveTV", typeof(bool?), typeof(CaldevanSession), new PropertyMetadata(null, OnHasLiveTVPropertyChanged));
        #endregion

        #region Public properties
        public bool? IsAuthenticated
        {
            get { return (bool?)GetValue(IsAuthenticatedProperty); }
            set { SetValue(IsAuthenticatedProperty, value); }
        }
        public CaldevanSessionType Type
        {
            get { return (CaldevanSessionType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        public Guid Token
        {
            get { return (Guid)GetValue(TokenProperty); }
            set { SetValue(TokenProperty, value); }
        }
        public string Identifier
        {
            get { return (string)GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public CultureInfo Language
        {
            get { return (CultureInfo)GetValue(LanguageProperty); }
            set { SetValue(LanguageProperty, value); }
        }
        public bool? HasIPTV
        {
            get { return (bool?)GetValue(HasIPTVProperty); }
            set { SetValue(HasIPTVProperty, value); }
        }
        public bool? HasLiveTV
        {
            get { return (bool?)GetValue(HasLiveTVProperty); }
            set { SetValue(HasLiveTVProperty, value); }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Precondition: session must be non-null, since its members are read without a check.
        /// HasLiveTV is left untouched here and is set separately through SetHasLiveTV.
        /// </summary>
        internal void Login(ISSOSession session)
        {
            this.Type = CaldevanSessionType.Caldevan;

            this.Token = session.Token;
            this.Identifier = session.Identifier;
            // Joining then trimming handles missing parts: a first name alone leaves a trailing
            // space that Trim removes, and both missing leave an empty string.
            this.Name = string.Format("{0} {1}", session.FirstName, session.LastName).Trim();

            // Fallback order is phone number, then Identifier; if both are empty, Name stays the
            // empty string.
            if (string.IsNullOrEmpty(this.Name))
            {
                if (!string.IsNullOrEmpty(session.MSISDN))
                {
                    // The number gets a leading plus, so MSISDN "123" becomes "+123".
                    this.Name = string.Format("+{0}", session.MSISDN);
                }
                else if (!string.IsNullOrEmpty(session.Identifier))
                {
                    this.Name = session.Identifier;
                }
            }

            // Any non-empty IPTV value counts as having IPTV.
            this.HasIPTV = !string.IsNullOrEmpty(session.IPTV);
            // Set last so IsAuthenticatedChanged handlers already see the new token, name and IPTV
            // flag.
            this.IsAuthenticated = true;
        }

        internal void Logout()
        {
            // Reset first moves the flags to null, so a logged-in user produces two
            // IsAuthenticatedChanged events, true to null and then null to false; HasIPTV and
            // HasLiveTV behave the same way. Language is kept across logout.
            this.Reset();

            this.HasIPTV = false;
            this.HasLiveTV = false;
            this.IsAuthenticated = false;
        }

        internal void SetHasLiveTV(bool value)
        {
            this.HasLiveTV = value;
        }

        /// <summary>
        /// Normalises any culture to a neutral one among de, fr, it and en; for example fr-CH
        /// becomes fr, while es-ES and null both become en.
        /// </summary>
        internal void SetLanguage(CultureInfo language)
        {
            if (language != null)
            {
                switch (language.TwoLetterISOLanguageName)
                {
                    case "de":
                        language = new CultureInfo("de");
                        break;

                    case "fr":
                        language = new CultureInfo("fr");
                        break;

                    case "it":
                        language = new CultureInfo("it");
                        break;

                    default:
                        language = new CultureInfo("en");
                        break;
                }
            }
            else
            {
                language = new CultureInfo("en");
            }
            
            // Returns early when the two-letter name already matches, so the stored instance is
            // kept and no LanguageChanged is raised.
            if (this.Language != null && this.Language.TwoLetterISOLanguageName == language.TwoLetterISOLanguageName)
            {
                return;
            }

            this.Language = language;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns every property except Language to its unset value: empty token, None type and
        /// null strings and flags.
        /// </summary>
        private void Reset()
        {
            this.Token = Guid.Empty;
            this.Identifier = null;
            this.Type = CaldevanSessionType.None;
            this.Name = null;
            this.HasIPTV = null;
            this.HasLiveTV = null;
            this.IsAuthenticated = null;
        }
        #endregion

        #region Private property changed methods
        private static void OnIsAuthenticatedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered only on CaldevanSession.
            var instance = (CaldevanSession)d;

            // fire event to notify anyone listening that current user authentication status has changed
            if (instance.IsAuthenticatedChanged != null)
            {
                // The as casts yield null for an unset value, so handlers get null rather than an
                // exception.
                instance.IsAuthenticatedChanged(instance, new RoutedPropertyChangedEventArgs<bool?>(e.OldValue as bool?, e.NewValue as bool?));
            }
        }

        private static void OnLanguagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (CaldevanSession)d;

            // fire event to notify anyone listening that current language has changed
            if (instance.LanguageChanged != null)
            {
                instance.LanguageChanged(instance, new RoutedPropertyChangedEventArgs<CultureInfo>(e.OldValue as CultureInfo, e.NewValue as CultureInfo));
            }
        }

        private static void OnHasIPTVPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (CaldevanSession)d;

            // fire event to notify anyone listening that current user IPTV status has changed
            if (instance.HasIPTVChanged != null)
            {
                instance.HasIPTVChanged(instance, new RoutedPropertyChangedEventArgs<bool?>(e.OldValue as bool?, e.NewValue as bool?));
            }
        }

        private static void OnHasLiveTVPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (CaldevanSession)d;

            // fire event to notify anyone listening that current user live TV status has changed
            if (instance.HasLiveTVChanged != null)
            {
                instance.HasLiveTVChanged(instance, new RoutedPropertyChangedEventArgs<bool?>(e.OldValue as bool?, e.NewValue as bool?));
            }
        }
        #endregion
    }
}
