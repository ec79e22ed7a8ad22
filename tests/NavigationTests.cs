/*
 * Checks that the navigation core drives the host's UI frame and reports the current view.
 * Navigating to a view loads a relative XAML page address, with the action and media identifier as
 * query values. External addresses are written to the console, which the test redirects to read
 * them back.
 */
using System;
using System.IO;
using Caldevan.Logic;
using Xunit;

namespace Caldevan.Tests
{
    public class NavigationTests : HostTest
    {
        [Fact]
        public void NavigateGoesToTheViewsPage()
        {
            // The frame's Navigated event records the address of the last completed navigation, so
            // the assertions check what the frame actually loaded.
            var navigation = this.Core.NavigationCore;
            Uri page = null;
            navigation.Frame.Navigated += (s, e) => page = e.Uri;

            navigation.Navigate(CaldevanViews.LiveEvents, CaldevanViewActions.Show, new MediaInfo { Identifier = "e1" });
            Assert.Same(this.UI.Frame, navigation.Frame);
            // The view maps to /Views/<view>.xaml, and the action and media Identifier become the
            // action and id query values.
            Assert.Equal("/Views/LiveEvents.xaml?action=Show&id=e1", page.OriginalString);
            Assert.Equal(CaldevanViews.LiveEvents, navigation.CurrentView);

            navigation.Navigate(CaldevanViews.Radio);
            // With no action or media given, only the page path is checked, so StartsWith leaves
            // any query string open.
            Assert.StartsWith("/Views/Radio.xaml", page.OriginalString);
            Assert.Equal(CaldevanViews.Radio, navigation.CurrentView);

            // Navigating the frame directly to a page that is not one of the views sets
            // CurrentView to None.
            navigation.Frame.Navigate(new Uri("/Views/Settings.xaml", UriKind.Relative));
            Assert.Equal(CaldevanViews.None, navigation.CurrentView);
        }

        [Fact]
        public void ExternalLinksGoToTheBrowser()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output goes to a StringWriter, and the finally block restores the earlier
            // writer even if a call throws.
            Console.SetOut(output);
            try
            {
                this.Core.NavigationCore.OpenExternalUri(new Uri("http://example.org/a"));
                this.Core.NavigationCore.OpenExternalPopup(new Uri("http://example.org/b"), 480, 800);
                // A null address writes nothing: the expected text holds only the two addresses,
                // each followed by a newline.
                this.Core.NavigationCore.OpenExternalUri(null);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("http://example.org/a" + Environment.NewLine + "http://example.org/b" + Environment.NewLine, output.ToString());
        }
    }
}
