using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caldevan.Logic;
using Caldevan.Services;
using Xunit;

namespace Caldevan.Tests
{
    public class GuideTests : HostTest
    {
        /// <summary>
        /// Movies are keyed by these neutral cultures; the de-CH culture set later counts as
        /// German.
        /// </summary>
        private static readonly CultureInfo German = new CultureInfo("de");
        private static readonly CultureInfo French = new CultureInfo("fr");

        [Fact]
        public void StartingTheCoreFillsTheLiveChannels()
        {
            WaitFor(() => this.Core.LogicCore.GetLiveChannels().Count == 3);

            Assert.Equal(new[] { "ch1-hd", "ch1-sd" }, OnUI(() => this.Core.LogicCore.GetLiveChannels()[0].Streams.Select(s => s.Identifier).ToArray()));
        }

        [Fact]
        public void GuideHoldsWhatIsOnAirAndToday()
        {
            var logic = this.Core.LogicCore;
            WaitFor(() => logic.GetLivePrograms().Count > 0 && logic.GetLiveEvents().Count > 0);

            Assert.Equal(new[] { "p1", "p3", "p5" }, Ids(logic.GetLivePrograms()));
            Assert.Equal(new[] { "e1", "e2", "e3" }, Ids(logic.GetLiveEvents()));
            // Of the three live events only e1 counts as today, and the first category holds e1
            // and e2.
            Assert.Equal(new[] { "e1" }, Ids(logic.GetLiveEventsToday()));
            Assert.Equal(new[] { "e1", "e2" }, Ids(logic.GetLiveEventCategories()[0].Items));
            Assert.Equal(2, OnUI(() => logic.GetLiveEvents()[0].Participants.Count));

            // The core's own logic leaves clips, sport, radio and movies empty; the next test gets
            // them from a provider that it builds itself.
            Assert.Empty(logic.GetClipCategories());
            Assert.Empty(logic.GetSportCategories());
            Assert.Empty(logic.GetRadioChannels());
            Assert.Empty(logic.GetInternetRadioChannels());
            Assert.Empty(logic.GetMovieCategories(this.Core.CurrentSession.Language));
        }

        [Fact]
        public void ProviderWithItsFlagsOnFetchesMoviesInTheSessionLanguage()
        {
            this.Core.CurrentCulture = new CultureInfo("de-CH");
            var provider = new EPGProvider(CaldevanServiceEnvironment.Production, this.Core.CurrentSession);
            provider.RefreshAsync();

            WaitFor(() => provider.Clips.Count == 1 && provider.SportClips.Count == 1 && provider.RadioChannels.Count == 2
                && provider.InternetRadioChannels.Count == 1 && provider.Movies[German].Count == 1);
            // Movies are fetched only for the session language. German movies arrive, French stays
            // empty, and switching the culture to French then fetches m3.
            Assert.Equal(new[] { "m1", "m2" }, Ids(provider.Movies[German][0].Items));
            Assert.Empty(provider.Movies[French]);

            this.Core.CurrentCulture = French;
            WaitFor(() => provider.Movies[French].Count == 1);
            Assert.Equal(new[] { "m3" }, Ids(provider.Movies[French][0].Items));
        }

        [Fact]
        public void HighlightsHoldOnlyFlaggedItems()
        {
            this.Core.CurrentCulture = German;
            var session = (CaldevanSession)this.Core.CurrentSession;
            var provider = new EPGProvider(CaldevanServiceEnvironment.Production, session);
            // A ClipHighlightsCount of 1 caps clip highlights at one, while the other lists take
            // every flagged item.
            var helper = new EPGTeaseringHelper(provider, session) { ClipHighlightsCount = 1 };
            provider.RefreshAsync();

            WaitFor(() => helper.LiveHighlights.Count == 2 && helper.EventHighlights.Count == 2 && helper.MovieHighlights.Count == 1 && helper.ClipHighlights.Count == 1);
            Assert.Equal(new[] { "p1", "p5" }, Ids(helper.LiveHighlights));
            Assert.Equal(new[] { "e1", "e3" }, Ids(helper.EventHighlights));
            Assert.Equal(new[] { "m1" }, Ids(helper.MovieHighlights));
            Assert.Equal(new[] { "c1" }, Ids(helper.ClipHighlights));

            this.Core.CurrentCulture = French;
            WaitFor(() => helper.MovieHighlights.Count == 1 && helper.MovieHighlights[0].Identifier == "m3");
        }

        [Fact]
        public void SearchFindsTitlesInTheViewIgnoringCase()
        {
            var logic = this.Core.LogicCore;
            WaitFor(() => logic.GetLiveChannels().Count > 0 && logic.GetLiveEvents().Count > 0);
            // Search looks only in the given view and ignores case, while CaldevanViews.None looks
            // across views. So "basel" finds event e1 but no live channel.
            Func<CaldevanViews, string, string[]> search = (view, text) => Ids(Await<IEnumerable<MediaInfo>>(done => logic.SearchMediaAsync(view, text, done)));

            Assert.Equal(new[] { "e1" }, search(CaldevanViews.LiveEvents, "basel"));
            Assert.Empty(search(CaldevanViews.LiveTV, "basel"));
            Assert.Equal(new[] { "ch1" }, search(CaldevanViews.LiveTV, "ALPEN"));
            Assert.Equal(new[] { "e1" }, search(CaldevanViews.None, "Basel"));
            Assert.Empty(search(CaldevanViews.None, "nothing like this"));
        }

        [Fact]
        public void UpdateGivesBackTheServersFields()
        {
            var logic = this.Core.LogicCore;
            WaitFor(() => logic.GetLivePrograms().Count > 0);
            var program = OnUI(() => logic.GetLivePrograms()[0]);
            var changed = new List<string>();
            // These are local edits that the server's copy overrides; PropertyChanged must fire
            // for each field that the update puts back.
            program.Title = "Changed";
            program.IsHighlight = false;
            program.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            logic.UpdateMediaAsync(program);

            WaitFor(() => program.Title == "Evening News");
            Assert.True(program.IsHighlight);
            Assert.Contains("Title", changed);
            Assert.Contains("IsHighlight", changed);
        }

        private static string[] Ids(IEnumerable<MediaInfo> items)
        {
            // Read on the UI thread, since the lists are changed there.
            return OnUI(() => items.Select(m => m.Identifier).ToArray());
        }
    }
}
