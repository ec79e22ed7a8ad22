/*
 * Programme guide: fetches XML documents from guide service paths, turns their elements into media
 * items and replaces the contents of private observable collections, each exposed read-only.
 * RefreshAsync starts independent fetches for live TV and events, and for clips, radio and movies
 * when their flags are set. Each answer is applied on the dispatcher when it arrives, and a failed
 * fetch leaves its collection as it was. The constructor fetches nothing: a caller runs
 * RefreshAsync, or Start, whose first refresh comes only after the timer's first interval. A
 * language change refetches only the movies. UpdateAsync refreshes one item in place, and
 * SearchAsync filters the in-memory collections on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Caldevan.Logic;

namespace Caldevan.Services
{
    /// <summary>
    /// The programme guide: live TV, events, clips, movies and radio, fetched from the guide
    /// service. The collections change on the dispatcher only.
    /// </summary>
    public class EPGProvider
    {
        /// <summary>
        /// Movie keys are the neutral cultures de, fr, it and en. A lookup with a specific culture
        /// such as de-CH finds no key, so the session language must be one of these four.
        /// </summary>
        private static readonly string[] MovieLanguages = { "de", "fr", "it", "en" };

        private readonly CaldevanServiceEnvironment environment;
        private readonly ICaldevanSession session;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread, every five minutes.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(5) };

        private readonly ObservableCollection<ChannelInfo> liveChannels = new ObservableCollection<ChannelInfo>();
        private readonly ObservableCollection<ProgramInfo> livePrograms = new ObservableCollection<ProgramInfo>();
        private readonly ObservableCollection<MediaCategoryInfo> eventCategories = new ObservableCollection<MediaCategoryInfo>();
        private readonly ObservableCollection<ProgramInfo> eventPrograms = new ObservableCollection<ProgramInfo>();
        private readonly ObservableCollection<ProgramInfo> eventProgramsToday = new ObservableCollection<ProgramInfo>();
        private readonly ObservableCollection<MediaInfo> radioChannels = new ObservableCollection<MediaInfo>();
        private readonly ObservableCollection<MediaInfo> internetRadioChannels = new ObservableCollection<MediaInfo>();
        private readonly ObservableCollection<MediaCategoryInfo> clips = new ObservableCollection<MediaCategoryInfo>();
        private readonly ObservableCollection<MediaCategoryInfo> sportClips = new ObservableCollection<MediaCategoryInfo>();
        /// <summary>
        /// Writable counterparts of the Movies wrappers, keyed by equal CultureInfo values.
        /// </summary>
        private readonly Dictionary<CultureInfo, ObservableCollection<MediaCategoryInfo>> movies = new Dictionary<CultureInfo, ObservableCollection<MediaCategoryInfo>>();

        public EPGProvider(CaldevanServiceEnvironment environment, ICaldevanSession session)
        {
            this.environment = environment;
            this.session = session;
            // All optional groups start switched on. Changing a flag affects only the next
            // RefreshAsync or language change.
            this.FetchMovies = true;
            this.FetchClips = true;
            this.FetchRadio = true;

            this.LiveChannels = new ReadOnlyObservableCollection<ChannelInfo>(this.liveChannels);
            this.LivePrograms = new ReadOnlyObservableCollection<ProgramInfo>(this.livePrograms);
            this.EventCategories = new ReadOnlyObservableCollection<MediaCategoryInfo>(this.eventCategories);
            this.EventPrograms = new ReadOnlyObservableCollection<ProgramInfo>(this.eventPrograms);
            this.EventProgramsToday = new ReadOnlyObservableCollection<ProgramInfo>(this.eventProgramsToday);
            this.RadioChannels = new ReadOnlyObservableCollection<MediaInfo>(this.radioChannels);
            this.InternetRadioChannels = new ReadOnlyObservableCollection<MediaInfo>(this.internetRadioChannels);
            this.Clips = new ReadOnlyObservableCollection<MediaCategoryInfo>(this.clips);
            this.SportClips = new ReadOnlyObservableCollection<MediaCategoryInfo>(this.sportClips);
            this.Movies = new Dictionary<CultureInfo, ReadOnlyObservableCollection<MediaCategoryInfo>>();
            foreach (var language in MovieLanguages)
            {
                var collection = new ObservableCollection<MediaCategoryInfo>();
                this.movies.Add(new CultureInfo(language), collection);
                // A separate CultureInfo instance is used as the public key, but it is equal to
                // the private one, so the same language finds both.
                this.Movies.Add(new CultureInfo(language), new ReadOnlyObservableCollection<MediaCategoryInfo>(collection));
            }

            // Each tick starts a full refresh; the first tick comes one interval after Start.
            this.timer.Tick += (s, e) => this.RefreshAsync();
            this.session.LanguageChanged += (s, e) =>
            {
                // The flag is read when the language changes, not when the handler is attached.
                if (this.FetchMovies)
                {
                    this.RefreshMoviesAsync();
                }
            };
        }

        #region Public properties
        public bool FetchMovies { get; set; }
        public bool FetchClips { get; set; }
        public bool FetchRadio { get; set; }

        public ReadOnlyObservableCollection<ChannelInfo> LiveChannels { get; private set; }

        /// <summary>
        /// The programmes on air at the last refresh.
        /// </summary>
        public ReadOnlyObservableCollection<ProgramInfo> LivePrograms { get; private set; }
        public ReadOnlyObservableCollection<MediaCategoryInfo> EventCategories { get; private set; }

        /// <summary>
        /// The events of all categories, by start.
        /// </summary>
        public ReadOnlyObservableCollection<ProgramInfo> EventPrograms { get; private set; }
        /// <summary>
        /// The events whose start falls on the local current date at the last refresh.
        /// </summary>
        public ReadOnlyObservableCollection<ProgramInfo> EventProgramsToday { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> RadioChannels { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> InternetRadioChannels { get; private set; }
        public ReadOnlyObservableCollection<MediaCategoryInfo> Clips { get; private set; }
        public ReadOnlyObservableCollection<MediaCategoryInfo> SportClips { get; private set; }

        /// <summary>
        /// One entry for each of de, fr, it and en; only the session language's is fetched.
        /// </summary>
        public IDictionary<CultureInfo, ReadOnlyObservableCollection<MediaCategoryInfo>> Movies { get; private set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Refreshes the guide every few minutes.
        /// </summary>
        public void Start()
        {
            // Starts the timer without an immediate refresh.
            this.timer.Start();
        }

        public void RefreshAsync()
        {
            this.Fetch("epg/live", live =>
            {
                // The time is taken when the answer is applied on the dispatcher, not when it was
                // requested.
                var now = DateTime.Now;
                // The cast holds because Read creates a ChannelInfo for elements named channel.
                this.liveChannels.ReplaceWith(live.Elements("channel").Select(e => (ChannelInfo)Read(e)));
                // On air means start inclusive and end exclusive: a programme from 20:00 to 21:00
                // is kept at 20:59 and dropped at 21:00.
                this.livePrograms.ReplaceWith(live.Elements("program").Select(e => (ProgramInfo)Read(e)).Where(p => p.Start <= now && now < p.End));
            });

            this.Fetch("epg/events", events =>
            {
                var categories = ReadCategories(events);
                // Only items read from program elements remain. OrderBy is stable, so events with
                // equal starts keep their document order.
                var programs = categories.SelectMany(c => c.Items).OfType<ProgramInfo>().OrderBy(p => p.Start).ToList();
                // The categories and the flat lists share the same ProgramInfo instances.
                this.eventCategories.ReplaceWith(categories);
                this.eventPrograms.ReplaceWith(programs);
                // For example, a start today at 23:30 is kept, while one tomorrow at 00:10 is not.
                this.eventProgramsToday.ReplaceWith(programs.Where(p => p.Start.Date == DateTime.Today));
            });

            if (this.FetchClips)
            {
                this.Fetch("epg/clips", e => this.clips.ReplaceWith(ReadCategories(e)));
                this.Fetch("epg/sport", e => this.sportClips.ReplaceWith(ReadCategories(e)));
            }

            if (this.FetchRadio)
            {
                // Every child element becomes an item, whatever its name; Read creates a plain
                // MediaInfo unless the element is named program or channel.
                this.Fetch("epg/radio", e => this.radioChannels.ReplaceWith(e.Elements().Select(Read)));
                this.Fetch("epg/internetradio", e => this.internetRadioChannels.ReplaceWith(e.Elements().Select(Read)));
            }

            if (this.FetchMovies)
            {
                this.RefreshMoviesAsync();
            }
        }

        /// <summary>
        /// Copies the item's fresh fields from the guide into it.
        /// </summary>
        public void UpdateAsync(MediaInfo media)
        {
            // Writes into the given instance, so anyone bound to it sees only the properties whose
            // values changed.
            this.Fetch("epg/media?" + ServiceClient.Query("id", media.Identifier), e => Copy(e, media));
        }

        /// <summary>
        /// Titles containing the value, ignoring case, among what the view shows; None searches
        /// everything.
        /// </summary>
        public void SearchAsync(CaldevanViews view, string value, Action<IEnumerable<MediaInfo>> handler)
        {
            // Runs on the dispatcher, so it reads the collections on the thread that replaces
            // them; the handler is called there too.
            CaldevanCore.Dispatcher.BeginInvoke(new Action(() =>
            {
                var items = new List<MediaInfo>();
                if (view == CaldevanViews.LiveTV || view == CaldevanViews.None)
                {
                    items.AddRange(this.liveChannels);
                    items.AddRange(this.livePrograms);
                }

                if (view == CaldevanViews.LiveEvents || view == CaldevanViews.None)
                {
                    items.AddRange(this.eventPrograms);
                }

                if (view == CaldevanViews.Movies || view == CaldevanViews.None)
                {
                    // The session language must be a movie key, or this lookup throws.
                    items.AddRange(this.movies[this.session.Language].SelectMany(c => c.Items));
                }

                if (view == CaldevanViews.Clips || view == CaldevanViews.None)
                {
                    items.AddRange(this.clips.Concat(this.sportClips).SelectMany(c => c.Items));
                }

                if (view == CaldevanViews.Radio || view == CaldevanViews.None)
                {
                    items.AddRange(this.radioChannels.Concat(this.internetRadioChannels));
                }

                // Items without a title are skipped. The match is ordinal and ignores case, and an
                // empty value matches every titled item, since IndexOf returns 0 for it.
                handler(items.Where(m => m.Title != null && m.Title.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0).ToList());
            }));
        }
        #endregion

        #region Private methods
        private void RefreshMoviesAsync()
        {
            // The language is captured at request time, so the answer fills that language's
            // collection even if the language changes before it arrives.
            var language = this.session.Language;
            this.Fetch("epg/movies?" + ServiceClient.Query("language", language.TwoLetterISOLanguageName), e => this.movies[language].ReplaceWith(ReadCategories(e)));
        }

        /// <summary>
        /// The answer is applied on the dispatcher; on an error the guide stays as it is.
        /// </summary>
        private void Fetch(string path, Action<XElement> apply)
        {
            // An error is dropped silently; on success, apply is queued on the dispatcher with the
            // element as its argument.
            ServiceClient.GetAsync(this.environment, path, (element, error) =>
            {
                if (error == null)
                {
                    CaldevanCore.Dispatcher.BeginInvoke(apply, element);
                }
            });
        }

        private static List<MediaCategoryInfo> ReadCategories(XElement root)
        {
            return root.Elements("category").Select(e =>
            {
                // A missing attribute converts to null.
                var category = new MediaCategoryInfo { Identifier = (string)e.Attribute("id"), Title = (string)e.Attribute("title") };
                // Each child element becomes an item, whatever its name.
                foreach (var item in e.Elements())
                {
                    category.Items.Add(Read(item));
                }

                return category;
            }).ToList();
        }

        private static MediaInfo Read(XElement element)
        {
            // The element name picks the type: program gives ProgramInfo, channel gives
            // ChannelInfo, and anything else gives MediaInfo.
            var media = element.Name == "program" ? new ProgramInfo() : element.Name == "channel" ? new ChannelInfo() : new MediaInfo();
            Copy(element, media);
            return media;
        }

        private static void Copy(XElement element, MediaInfo media)
        {
            var image = (string)element.Attribute("image");
            media.Identifier = (string)element.Attribute("id");
            media.Title = (string)element.Attribute("title");
            // An absent or empty image gives null; the address may be relative or absolute.
            media.ImageUri = string.IsNullOrEmpty(image) ? null : new Uri(image, UriKind.RelativeOrAbsolute);
            // A missing highlight attribute counts as false.
            media.IsHighlight = (bool?)element.Attribute("highlight") ?? false;

            var program = media as ProgramInfo;
            if (program != null)
            {
                program.ChannelIdentifier = (string)element.Attribute("channel");
                // Start and end are required: the explicit DateTime conversion throws when the
                // attribute is absent.
                program.Start = (DateTime)element.Attribute("start");
                program.End = (DateTime)element.Attribute("end");
                // A new list is built each time, so Set compares by reference and always notifies.
                // Each participant needs an image attribute, because Uri rejects null.
                program.Participants = element.Elements("participant")
                    .Select(p => new MediaParticipantInfo { Name = (string)p.Attribute("name"), ImageUri = new Uri((string)p.Attribute("image"), UriKind.RelativeOrAbsolute) })
                    .ToList();
            }

            var channel = media as ChannelInfo;
            if (channel != null)
            {
                // A new list each time, so Streams always notifies when the element is copied.
                channel.Streams = element.Elements("stream")
                    .Select(s => new MediaStreamInfo { Identifier = (string)s.Attribute("id"), Title = (string)s.Attribute("title") })
                    .ToList();
            }
        }
        #endregion
    }
}
