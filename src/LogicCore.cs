/*
 * Gives the UI one entry point to guide data, highlights, streams and purchases, and nearly every
 * member forwards to the EPG provider, the teasering helper, the streaming provider or a
 * PurchasingHelper. The five-argument constructor, which CaldevanCore.Initialize uses, reuses
 * providers built there. The two-argument constructor creates its own EPG, teasering and streaming
 * providers for the current service environment. In both cases the PurchasingHelper is created
 * here from the given purchasing provider, the EPG provider and the session. Initialize must be
 * called to start the EPG provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Caldevan.Logic;
using Caldevan.Services;

namespace Caldevan {
    public class LogicCore : DependencyObject, ILogicCore
    {
        private readonly CaldevanSession session;
        private readonly EPGProvider epgProvider;
        private readonly EPGTeaseringHelper teaseringHelper;
        private readonly StreamingProvider streamProvider;

        private readonly PurchasingHelper purchasingHelper;
        private readonly PurchasingProvider purchasingProvider;

        /// <summary>
        /// Builds its own providers for the service environment and does not set
        /// ClipHighlightsCount, unlike CaldevanCore.Initialize.
        /// </summary>
        internal LogicCore(CaldevanSession session, PurchasingProvider purchasingProvider)
        {
            this.session = session;
            CaldevanServiceEnvironment environment = GetServiceEnvironment();
            this.epgProvider = new EPGProvider(environment, this.session);
            this.teaseringHelper = new EPGTeaseringHelper(this.epgProvider, this.session);

            this.streamProvider = new StreamingProvider(environment, this.session);

            this.purchasingProvider = purchasingProvider;
            this.purchasingHelper = new PurchasingHelper(this.purchasingProvider, this.epgProvider, this.session);
        }

        internal LogicCore(CaldevanSession session, PurchasingProvider purchasingProvider, StreamingProvider streamingProvider, EPGProvider epgProvider, EPGTeaseringHelper teaseringHelper)
        {
            this.session = session;
            this.epgProvider = epgProvider;
            this.teaseringHelper = teaseringHelper;
            this.streamProvider = streamingProvider;
            this.purchasingProvider = purchasingProvider;
            this.purchasingHelper = new PurchasingHelper(this.purchasingProvider, this.epgProvider, this.session);

        }

        public void Initialize()
        {
            // Requires RootVisual to be assigned. When called on the UI thread, BeginInvoke queues
            // RefreshAsync to run later, so Start runs before the refresh does.
            var dispatcher = Application.Current.RootVisual.Dispatcher;

            dispatcher.BeginInvoke(new Action(this.epgProvider.RefreshAsync));
            this.epgProvider.Start();
        }

        public void Subscribe(AsyncCompletedEventHandler completedHandler, object state)
        {
            this.purchasingHelper.Subscribe(completedHandler, state);
        }
        public void Purchase(MediaInfo media, MediaCompletedEventHandler completedHandler, object state)
        {
            this.purchasingHelper.Purchase(media, completedHandler, state);
        }
        public ReadOnlyObservableCollection<ChannelInfo> GetLiveChannels()
        {
            return this.epgProvider.LiveChannels;
        }

        public ReadOnlyObservableCollection<ProgramInfo> GetLivePrograms()
        {
            return this.epgProvider.LivePrograms;
        }

        public ReadOnlyObservableCollection<MediaCategoryInfo> GetLiveEventCategories()
        {
            return this.epgProvider.EventCategories;
        }

        public ReadOnlyObservableCollection<ProgramInfo> GetLiveEvents()
        {
            return this.epgProvider.EventPrograms;
        }

        public ReadOnlyObservableCollection<ProgramInfo> GetLiveEventsToday()
        {
            return this.epgProvider.EventProgramsToday;
        }

        public LicenseAcquirer GetMovieLicenseAcquirer(MediaInfo media)
        {
            // Creates a new license acquirer on each call, bound to the current environment, the
            // session and the given media.
            return new DRMLicenseAcquirer(GetServiceEnvironment(), this.session, media);
        }

        public void UpdateMediaAsync(MediaInfo media)
        {
            this.epgProvider.UpdateAsync(media);
        }

        public void SearchMediaAsync(CaldevanViews view, string value, Action<IEnumerable<MediaInfo>> handler)
        {
            this.epgProvider.SearchAsync(view, value, handler);
        }

        public void GetLiveTVStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.streamProvider.GetLiveTVStream(media, mediaStream, handler);
        }

        public void GetLiveEventStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.streamProvider.GetLiveEventStream(media, mediaStream, handler);
        }

        public void GetClipStream(MediaInfo media, MediaStreamInfo mediaStream, Action<MediaInfo, Uri> handler)
        {
            this.streamProvider.GetClipStream(media, mediaStream, handler);
        }

        public void GetMovieStream(MediaInfo media, Action<MediaInfo, Uri> handler)
        {
            // Movies and trailers use the same streaming call and differ only in the "Movie" or
            // "Trailer" string.
            this.streamProvider.GetMovieStream(media, "Movie", handler);
        }

        public void GetMovieTrailerStream(MediaInfo media, Action<MediaInfo, Uri> handler)
        {
            this.streamProvider.GetMovieStream(media, "Trailer", handler);
        }

        public ReadOnlyObservableCollection<ProgramInfo> GetLiveEventsOrdered()
        {
            // Ordered events come from the purchasing helper, not from the EPG provider.
            return this.purchasingHelper.EventsOrdered;
        }
        public ReadOnlyObservableCollection<MediaInfo> GetRadioChannels()
        {
            return epgProvider.RadioChannels;
        }

        public ReadOnlyObservableCollection<MediaInfo> GetInternetRadioChannels()
        {
            return epgProvider.InternetRadioChannels;
        }

        public ReadOnlyObservableCollection<MediaCategoryInfo> GetClipCategories()
        {
            return epgProvider.Clips;
        }

        public ReadOnlyObservableCollection<MediaCategoryInfo> GetSportCategories()
        {
            return epgProvider.SportClips;
        }

        /// <summary>
        /// Movie categories are kept per culture. A language with no entry returns a new empty
        /// collection that is not shared, so it never receives later updates.
        /// </summary>
        public ReadOnlyObservableCollection<MediaCategoryInfo> GetMovieCategories(CultureInfo language)
        {
            ReadOnlyObservableCollection<MediaCategoryInfo> media;
            if (epgProvider.Movies.TryGetValue(language, out media))
            {
                return media;
            }

            return new ReadOnlyObservableCollection<MediaCategoryInfo>(new ObservableCollection<MediaCategoryInfo>());
        }

        public ReadOnlyObservableCollection<MediaInfo> GetLiveHighlights()
        {
            return teaseringHelper.LiveHighlights;
        }

        public ReadOnlyObservableCollection<MediaInfo> GetLiveEventsHighlights()
        {
            return this.teaseringHelper.EventHighlights;
        }

        public ReadOnlyObservableCollection<MediaInfo> GetMovieHighlights()
        {
            return this.teaseringHelper.MovieHighlights;
        }

        public ReadOnlyObservableCollection<MediaInfo> GetClipHighlights()
        {
            return this.teaseringHelper.ClipHighlights;
        }

        public ReadOnlyObservableCollection<MediaInfo> GetMoviesOrdered()
        {
            return this.purchasingHelper.MoviesOrdered;
        }

        /// <summary>
        /// Both constructors and the license acquirer resolve the environment through CaldevanCore,
        /// which depends on CaldevanCore.Current.
        /// </summary>
        private static CaldevanServiceEnvironment GetServiceEnvironment()
        {
            return CaldevanCore.GetServiceEnvironment();
        }
    }
}
