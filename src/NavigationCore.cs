/*
 * Wraps a phone Frame for navigation between views, encoding view, action and identifier into a
 * URI through NavigationUri. Initialize must be called before any Navigate, since Frame starts
 * null. External links open in the phone browser.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Caldevan.Controls;

namespace Caldevan
{
    public class NavigationCore : INavigationCore
    {
        #region Constructor/Destructor
        internal NavigationCore()
        {
            this.Frame = null;
            this.CurrentView = CaldevanViews.None;
        }
        #endregion

        #region INavigationCore implementation

        public Frame Frame { get; private set; }
        public CaldevanViews CurrentView { get; private set; }

        public void Initialize(Frame frame)
        {
            this.Frame = frame;
            // CurrentView follows the Navigated event, so it changes only after a navigation
            // completes, not when Navigate is called.
            this.Frame.Navigated += (s, e) => this.SetCurrentView(e.Uri);
        }

        public void Navigate(CaldevanViews view)
        {
            this.Navigate(view, CaldevanViewActions.None, (string)null);
        }

        public void Navigate(CaldevanViews view, CaldevanViewActions action, Caldevan.Logic.MediaInfo media)
        {
            // media must be non-null; only its Identifier is passed on.
            this.Navigate(view, action, media.Identifier);
        }

        public void Navigate(CaldevanViews view, CaldevanViewActions action, string identifier)
        {
            this.Frame.Navigate(new NavigationUri(view, action, identifier).Uri);
        }

        public void OpenExternalUri(Uri uri)
        {
            // Any failure to launch the browser is swallowed, leaving the caller unaware.
            try
            {
                var webBrowserTask = new WebBrowserTask { URL = uri.ToString() };
                webBrowserTask.Show();
            }
            catch
            {
            }
        }

        public void OpenExternalPopup(Uri uri, double width, double height)
        {
            // width and height are ignored; the URI opens in the browser instead of a popup.
            this.OpenExternalUri(uri);
        }
        #endregion

        #region Helper methods
        private void SetCurrentView(Uri uri)
        {
            var navigation = new NavigationUri(uri);
            this.CurrentView = navigation.View;
        }
        #endregion
    }
}
