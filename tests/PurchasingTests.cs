/*
 * Exercises subscriptions, purchases, stream entitlements and movie licences against the host's
 * test server. Each test signs a user in and waits for the session or guide data to settle. Where
 * a test needs it, the user is marked as paying with MakePaying before subscribing or buying. The
 * Subscribe, Purchase and Stream helpers wrap the callback-based logic calls in Await and return
 * the completion arguments or the streamed address.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Caldevan.Logic;
using Caldevan.Services;
using Caldevan.Services.Purchasing;
using Xunit;

namespace Caldevan.Tests
{
    public class PurchasingTests : HostTest
    {
        /// <summary>
        /// This one live event with identifier e1 is both purchased and streamed, so the same
        /// reference can be expected back in completion arguments.
        /// </summary>
        private static readonly MediaInfo Event = new MediaInfo { Identifier = "e1" };

        [Fact]
        public void LiveTVFollowsTheSubscription()
        {
            // The core is cast to PurchasingProvider so the test can read its Subscription.
            var provider = (PurchasingProvider)this.Core.PurchasingCore;
            this.SignIn(c => c.LoginAsync("ben", "bernina", false));
            // Before MakePaying, the signed-in user has no live TV, and waiting for that state
            // lets sign-in settle before subscribing.
            WaitFor(() => this.Core.CurrentSession.HasLiveTV == false);

            this.Server.MakePaying("ben");
            var e = this.Subscribe();
            Assert.Null(e.Error);
            // The "state" value passed in by the Subscribe helper comes back as UserState on the
            // completion.
            Assert.Equal("state", e.UserState);
            Assert.Equal(PurchasingSubscriptionType.Live, provider.Subscription.Type);
            Assert.True(this.Core.CurrentSession.HasLiveTV);

            // Signing out clears both the subscription and the live TV flag.
            this.SignOut();
            Assert.Null(provider.Subscription);
            Assert.False(this.Core.CurrentSession.HasLiveTV);
        }

        [Fact]
        public void UnpaidSubscribeAndPurchaseFail()
        {
            this.SignIn(c => c.LoginAsync("anna", "alpine", false));
            WaitFor(() => this.Core.CurrentSession.HasLiveTV == false);

            // Without MakePaying, both subscribing and purchasing report an error.
            Assert.NotNull(this.Subscribe().Error);
            var e = this.Purchase(Event);
            Assert.NotNull(e.Error);
            // A failed purchase still hands back the same media object that was requested.
            Assert.Same(Event, e.Media);
            Assert.False(this.Core.CurrentSession.HasLiveTV);
            // With no successful purchase, the ordered live events list stays empty.
            Assert.Empty(this.Core.LogicCore.GetLiveEventsOrdered());
        }

        [Fact]
        public void PurchasesAppearAmongTheOrdered()
        {
            this.Core.CurrentCulture = new CultureInfo("de");
            var session = (CaldevanSession)this.Core.CurrentSession;
            // A separate guide and helper are built on the same session and provider, so movie
            // purchases can be read back through MoviesOrdered.
            var guide = new EPGProvider(CaldevanServiceEnvironment.Production, session);
            var helper = new PurchasingHelper((PurchasingProvider)this.Core.PurchasingCore, guide, session);
            guide.RefreshAsync();
            this.SignIn(c => c.LoginAsync("ben", "bernina", false));
            this.Server.MakePaying("ben");
            // Waits for live events and for the guide's movies under the session's Language to
            // load before purchasing.
            WaitFor(() => this.Core.LogicCore.GetLiveEvents().Count > 0 && guide.Movies[session.Language].Count > 0);

            Assert.Null(this.Purchase(Event).Error);
            // After buying e1, it is the only ordered live event.
            Assert.Equal(new[] { "e1" }, OnUI(() => this.Core.LogicCore.GetLiveEventsOrdered().Select(m => m.Identifier).ToArray()));

            // The helper's purchase callback is bridged through Await in the same way as the
            // Purchase helper.
            var movie = Await<MediaCompletedEventArgs>(done => helper.Purchase(new MediaInfo { Identifier = "m1" }, (s, a) => done(a), null));
            Assert.Null(movie.Error);
            Assert.Equal(new[] { "m1" }, OnUI(() => helper.MoviesOrdered.Select(m => m.Identifier).ToArray()));
        }

        [Fact]
        public void StreamsNeedTheirEntitlement()
        {
            var logic = this.Core.LogicCore;
            this.SignIn(c => c.LoginAsync("ben", "bernina", false));
            WaitFor(() => logic.GetLiveChannels().Count > 0 && this.Core.CurrentSession.HasLiveTV == false);
            var channel = OnUI(() => logic.GetLiveChannels()[0]);
            var clip = new MediaInfo { Identifier = "c1" };

            // Clips and trailers stream without any purchase. A movie, an unknown clip, or a clip
            // requested from a StreamingProvider for the Stage environment all yield null.
            Assert.NotNull(Stream(h => logic.GetClipStream(clip, null, h)));
            Assert.NotNull(Stream(h => logic.GetMovieTrailerStream(new MediaInfo { Identifier = "m1" }, h)));
            Assert.Null(Stream(h => logic.GetMovieStream(new MediaInfo { Identifier = "m1" }, h)));
            Assert.Null(Stream(h => logic.GetClipStream(new MediaInfo { Identifier = "unknown" }, null, h)));
            Assert.Null(Stream(h => new StreamingProvider(CaldevanServiceEnvironment.Stage, this.Core.CurrentSession).GetClipStream(clip, null, h)));

            // Live TV and live events give no address until the user is paying, has subscribed and
            // has bought the event.
            Assert.Null(Stream(h => logic.GetLiveTVStream(channel, channel.Streams[0], h)));
            Assert.Null(Stream(h => logic.GetLiveEventStream(Event, null, h)));
            this.Server.MakePaying("ben");
            this.Subscribe();
            this.Purchase(Event);
            // Once subscribed, the channel's first stream resolves to an address that contains
            // ch1-hd.
            Assert.Contains("ch1-hd", Stream(h => logic.GetLiveTVStream(channel, channel.Streams[0], h)).ToString());
            Assert.NotNull(Stream(h => logic.GetLiveEventStream(Event, null, h)));
        }

        [Fact]
        public void MovieLicenceIsAskedForTheSessionAndMovie()
        {
            this.SignIn(c => c.LoginAsync("ben", "bernina", false));

            var acquirer = this.Core.LogicCore.GetMovieLicenseAcquirer(new MediaInfo { Identifier = "m1" });

            // The acquirer points at the server's drm/license address and sends the session token
            // and media identifier in its challenge data.
            Assert.Equal(new Uri(this.Server.Address, "drm/license"), acquirer.LicenseServerUriOverride);
            Assert.Contains("token=" + this.Core.CurrentSession.Token, acquirer.ChallengeCustomData);
            Assert.Contains("media=m1", acquirer.ChallengeCustomData);
        }

        /// <summary>
        /// Blocks until the subscription callback fires and returns its arguments, with "state"
        /// passed as user state.
        /// </summary>
        private AsyncCompletedEventArgs Subscribe()
        {
            return Await<AsyncCompletedEventArgs>(done => this.Core.LogicCore.Subscribe((s, a) => done(a), "state"));
        }

        /// <summary>
        /// Blocks until the purchase callback fires and returns its arguments; the user state is
        /// null.
        /// </summary>
        private MediaCompletedEventArgs Purchase(MediaInfo media)
        {
            return Await<MediaCompletedEventArgs>(done => this.Core.LogicCore.Purchase(media, (s, a) => done(a), null));
        }

        /// <summary>
        /// Stream callbacks report a media and a uri. The uri is wrapped in a one-item Tuple for
        /// Await and unwrapped by Item1, so a null uri comes back as null.
        /// </summary>
        private static Uri Stream(Action<Action<MediaInfo, Uri>> request)
        {
            return Await<Tuple<Uri>>(done => request((media, uri) => done(Tuple.Create(uri)))).Item1;
        }
    }
}
