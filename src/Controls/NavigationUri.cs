/*
 * Converts between a view, action and identifier and a relative page address, and back from an
 * address to its view.
 */
using System;

namespace Caldevan.Controls
{
    /// <summary>
    /// The address of a view's page, "/Views/{view}.xaml?action={action}&amp;id={identifier}".
    /// </summary>
    public class NavigationUri
    {
        private const string PageFormat = "/Views/{0}.xaml";

        public NavigationUri(CaldevanViews view, CaldevanViewActions action, string identifier)
        {
            this.View = view;
            // The identifier is escaped, and null becomes empty; for example LiveTV, Play and "a
            // b" give "/Views/LiveTV.xaml?action=Play&id=a%20b".
            this.Uri = new Uri(string.Format(PageFormat + "?action={1}&id={2}", view, action, Uri.EscapeDataString(identifier ?? string.Empty)), UriKind.Relative);
        }

        /// <summary>
        /// A page that is no view's gives None.
        /// </summary>
        public NavigationUri(Uri uri)
        {
            this.Uri = uri;

            // Only the part before '?' is compared with each view's page path. When nothing
            // matches, View keeps its default, None.
            var page = uri.OriginalString.Split('?')[0];
            foreach (CaldevanViews view in Enum.GetValues(typeof(CaldevanViews)))
            {
                if (page == string.Format(PageFormat, view))
                {
                    this.View = view;
                }
            }
        }

        public Uri Uri { get; private set; }
        public CaldevanViews View { get; private set; }
    }
}
