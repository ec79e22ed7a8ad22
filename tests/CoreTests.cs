/*
 * Checks the core as the phone app sees it: how the current culture collapses to an app language,
 * what the core hands to the UI part, the value converters, the list animations, a delayed action
 * and stored credentials. Each test runs against a fresh core from HostTest. State that the
 * library changes on the UI thread is read back through OnUI, WaitFor or Await. The animation
 * tests build rows with Rows and judge the end state with AssertFlat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Caldevan.Controls;
using Caldevan.Controls.Converters;
using Caldevan.Logic;
using Xunit;

namespace Caldevan.Tests
{
    public class CoreTests : HostTest
    {
        [Fact]
        public void CultureIsReducedToTheAppLanguages()
        {
            var changes = new List<CultureInfo>();
            // One set of the culture must raise exactly one change event, which the list records.
            this.Core.CurrentCultureChanged += (s, e) => changes.Add(e.NewValue);

            this.Core.CurrentCulture = new CultureInfo("fr-CH");
            Assert.Equal("fr", this.Core.CurrentCultureCode);
            Assert.Equal("fr", this.Core.CurrentSession.Language.Name);
            Assert.Single(changes);

            // A culture outside the app languages falls back to English: es-ES gives the code
            // "en", and the session language follows it.
            this.Core.CurrentCulture = new CultureInfo("es-ES");
            Assert.Equal("en", this.Core.CurrentCultureCode);
            Assert.Equal("en", this.Core.CurrentSession.Language.Name);
        }

        [Fact]
        public void HandOffsReachThePhoneUI()
        {
            Action<ICaldevanSession> sessionCallback = s => { };
            Action subscribed = () => { };
            Action<MediaInfo> purchased = m => { };
            var media = new MediaInfo { Identifier = "e1" };

            this.Core.Login(sessionCallback);
            this.Core.Logout(sessionCallback);
            this.Core.Subscribe(subscribed);
            this.Core.Purchase(media, purchased);
            this.Core.ShowMessageBox("Title", "Text");

            // The recorder must get each hand-off in call order, with the very callback passed in;
            // Login and Logout also pass the current session.
            var expected = new[]
            {
                new object[] { "Login", this.Core.CurrentSession, sessionCallback },
                new object[] { "Logout", this.Core.CurrentSession, sessionCallback },
                new object[] { "Subscribe", subscribed },
                new object[] { "Purchase", media, purchased },
                new object[] { "MessageBox", "Title", "Text" }
            };
            Assert.Equal(expected, this.UI.Calls);
        }

        [Fact]
        public void DateTextNamesTodayAndTomorrowInTheAppLanguage()
        {
            var converter = new DateTextConverter();
            Func<DateTime, object> convert = date => converter.Convert(date, typeof(string), null, null);

            this.Core.CurrentCulture = new CultureInfo("de-CH");
            // 1439 minutes after midnight is 23:59, the last whole minute still named today.
            Assert.Equal("Heute", convert(DateTime.Today.AddMinutes(1439)));
            Assert.Equal("Morgen", convert(DateTime.Today.AddDays(1)));

            this.Core.CurrentCulture = new CultureInfo("fr");
            Assert.Equal("Aujourd'hui", convert(DateTime.Today));
            // One tick before the day after tomorrow is still tomorrow; from then on the date is
            // written as dd.MM.yy.
            Assert.Equal("Demain", convert(DateTime.Today.AddDays(2).AddTicks(-1)));
            Assert.Equal(DateTime.Today.AddDays(2).ToString("dd.MM.yy"), convert(DateTime.Today.AddDays(2)));
            Assert.Equal("05.03.26", convert(new DateTime(2026, 3, 5)));
            // A value that is not a DateTime, even text naming a day, gives null.
            Assert.Null(converter.Convert("today", typeof(string), null, null));
        }

        [Fact]
        public void TimeTextFollowsTheAppLanguage()
        {
            var converter = new TimeTextConverter();
            var time = new DateTime(2026, 3, 5, 14, 5, 0);
            // Each app language has its own pattern: a suffix in German and French, "ore" before
            // the time in Italian, and the bare time in English.
            var expected = new Dictionary<string, string> { { "de", "14:05 Uhr" }, { "fr", "14:05 heures" }, { "it", "ore 14:05" }, { "en", "14:05" } };

            foreach (var language in expected)
            {
                this.Core.CurrentCulture = new CultureInfo(language.Key);
                Assert.Equal(language.Value, converter.Convert(time, typeof(string), null, null));
            }

            // Null gives null rather than a string.
            Assert.Null(converter.Convert(null, typeof(string), null, null));
        }

        [Fact]
        public void VisibilityConverterTurnsABoolIntoVisibilityOrOpacity()
        {
            var converter = new VisibilityConverter();

            Assert.Equal(Visibility.Visible, converter.Convert(true, typeof(Visibility), null, null));
            // The parameter "inverse" flips the result whatever its case; null counts as false and
            // so collapses.
            Assert.Equal(Visibility.Collapsed, converter.Convert(true, typeof(Visibility), "Inverse", null));
            Assert.Equal(Visibility.Collapsed, converter.Convert(null, typeof(Visibility), null, null));
            Assert.Equal(Visibility.Visible, converter.Convert(false, typeof(Visibility), "inverse", null));
            // For a double target the same bool becomes opacity 1.0 or 0.0, and any other target
            // type gives null.
            Assert.Equal(1.0, converter.Convert(true, typeof(double), null, null));
            Assert.Equal(0.0, converter.Convert(true, typeof(double), "inverse", null));
            Assert.Equal(0.0, converter.Convert(false, typeof(double), null, null));
            Assert.Equal(1.0, converter.Convert(false, typeof(double), "inverse", null));
            Assert.Null(converter.Convert(true, typeof(string), null, null));
        }

        [Fact]
        public void ParticipantImageIsPickedByIndex()
        {
            var converter = new MediaParticipantImageConverter();
            var participants = new List<MediaParticipantInfo>
            {
                new MediaParticipantInfo { Name = "FC Basel", ImageUri = new Uri("images/fcb.png", UriKind.Relative) },
                new MediaParticipantInfo { Name = "Young Boys", ImageUri = new Uri("images/yb.png", UriKind.Relative) }
            };

            // The parameter is the index as text, so "1" picks the second participant; an index
            // past the end, a negative one, one that is not a number, or a value that is not a
            // participant list gives null.
            Assert.Equal(participants[1].ImageUri, converter.Convert(participants, typeof(Uri), "1", null));
            Assert.Null(converter.Convert(participants, typeof(Uri), "2", null));
            Assert.Null(converter.Convert(participants, typeof(Uri), "-1", null));
            Assert.Null(converter.Convert(participants, typeof(Uri), "first", null));
            Assert.Null(converter.Convert("FC Basel", typeof(Uri), "0", null));
        }

        [Fact]
        public void RotateAndWhooshInLeaveTheRowsFlat()
        {
            var rotated = Rows(5);
            // Each animation reports its end through the callback; after that the five rows must
            // hold no projection, and the control must be opaque and hit-testable.
            Await<object>(done => rotated.RotateIn(() => done(null)));
            AssertFlat(rotated);

            var whooshed = Rows(5);
            Await<object>(done => whooshed.WhooshIn(() => done(null)));
            AssertFlat(whooshed);

            var empty = Rows(0);
            // With no rows, the calls run on the UI thread without a callback, and the control
            // must be flat as soon as they return.
            OnUI(() => { empty.RotateIn(); return empty; });
            AssertFlat(empty);
            OnUI(() => { empty.WhooshIn(); return empty; });
            AssertFlat(empty);
        }

        [Fact]
        public void RotateOutHidesTheControl()
        {
            var control = Rows(3);
            Await<object>(done => control.RotateOut(() => done(null)));

            // Rotating out leaves the control transparent and not hit-testable, but the rows'
            // projections are still cleared.
            Assert.Equal(0, control.Opacity);
            Assert.False(control.IsHitTestVisible);
            Assert.All(control.Items.Cast<ListBoxItem>(), item => Assert.Null(item.Projection));
        }

        [Fact]
        public void FadesShowAndCollapse()
        {
            var element = new ListBoxItem();
            element.FadeOutAndCollapse();
            // Fading out ends later, so the test waits for the collapse before it checks opacity
            // and hit-testing.
            WaitFor(() => element.Visibility == Visibility.Collapsed);
            Assert.Equal(0, element.Opacity);
            Assert.False(element.IsHitTestVisible);

            element.FadeIn();
            // Checked with no wait, so FadeIn must show the element fully before it returns.
            Assert.Equal(Visibility.Visible, element.Visibility);
            Assert.Equal(1, element.Opacity);
            Assert.True(element.IsHitTestVisible);
        }

        [Fact]
        public void DelayedActionRunsOnceOnTheDispatcher()
        {
            var runs = new List<Thread>();
            var started = DateTime.UtcNow;
            var ranAt = DateTime.MinValue;
            Action action = () =>
            {
                runs.Add(Thread.CurrentThread);
                ranAt = DateTime.UtcNow;
            };

            // Runs the action once after 200 ms. The 150 ms lower bound leaves room for timer
            // slack, and the further 400 ms sleep gives a second run time to show up.
            action.BeginInvoke(TimeSpan.FromMilliseconds(200));
            WaitFor(() => runs.Count > 0);
            Thread.Sleep(400);

            // The list is read on the UI thread that filled it, and it must hold that thread
            // exactly once.
            Assert.Equal(new[] { OnUI(() => Thread.CurrentThread) }, OnUI(() => runs.ToArray()));
            Assert.True(ranAt - started >= TimeSpan.FromMilliseconds(150));
        }

        [Fact]
        public void StoredCredentialsComeBack()
        {
            string username, password, msisdn;

            Assert.True(SessionStorage.Store("anna", "alpine", "41791110001"));
            Assert.True(SessionStorage.Load(out username, out password, out msisdn));
            Assert.Equal(new[] { "anna", "alpine", "41791110001" }, new[] { username, password, msisdn });

            // Values that contain a vertical bar must survive the round trip unchanged.
            Assert.True(SessionStorage.Store("anna|meier", "al|pine", "41791110001"));
            Assert.True(SessionStorage.Load(out username, out password, out msisdn));
            Assert.Equal(new[] { "anna|meier", "al|pine", "41791110001" }, new[] { username, password, msisdn });

            // Null values come back as empty strings.
            Assert.True(SessionStorage.Store(null, string.Empty, null));
            Assert.True(SessionStorage.Load(out username, out password, out msisdn));
            Assert.Equal(new[] { string.Empty, string.Empty, string.Empty }, new[] { username, password, msisdn });
        }

        /// <summary>
        /// Rows 100 high in a control 300 high: the first four show, the fifth does not.
        /// </summary>
        private static ItemsControl Rows(int count)
        {
            var control = new ItemsControl { Height = 300 };
            for (int i = 0; i < count; i++)
            {
                control.Items.Add(new ListBoxItem { Height = 100 });
            }

            return control;
        }

        private static void AssertFlat(ItemsControl control)
        {
            // Flat means the control is hit-testable and fully opaque, and no row keeps a
            // projection from a rotation.
            Assert.True(control.IsHitTestVisible);
            Assert.Equal(1, control.Opacity);
            Assert.All(control.Items.Cast<ListBoxItem>(), item => Assert.Null(item.Projection));
        }
    }
}
