/*
 * Keeps four highlight lists derived from the guide provider and exposes each one read-only.
 * Update rebuilds all four in full, using the flagged live programmes, events, session-language
 * movies and clips. Update runs on every change notification of the provider's live programmes,
 * events, clips or any language's movies, and each reset and single add of a provider refresh
 * triggers it. A language change queues Update on the dispatcher. The constructor computes
 * nothing, so the lists stay empty until the first notification arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Caldevan.Services;

namespace Caldevan.Logic
{
    /// <summary>
    /// The highlights of the guide: the flagged live programmes, events and movies of the session
    /// language, and the flagged clips up to ClipHighlightsCount. They follow the guide and the
    /// language.
    /// </summary>
    public class EPGTeaseringHelper
    {
        private readonly EPGProvider provider;
        private readonly CaldevanSession session;
        private readonly ObservableCollection<MediaInfo> liveHighlights = new ObservableCollection<MediaInfo>();
        private readonly ObservableCollection<MediaInfo> eventHighlights = new ObservableCollection<MediaInfo>();
        private readonly ObservableCollection<MediaInfo> movieHighlights = new ObservableCollection<MediaInfo>();
        private readonly ObservableCollection<MediaInfo> clipHighlights = new ObservableCollection<MediaInfo>();

        public EPGTeaseringHelper(EPGProvider provider, CaldevanSession session)
        {
            this.provider = provider;
            this.session = session;

            this.LiveHighlights = new ReadOnlyObservableCollection<MediaInfo>(this.liveHighlights);
            this.EventHighlights = new ReadOnlyObservableCollection<MediaInfo>(this.eventHighlights);
            this.MovieHighlights = new ReadOnlyObservableCollection<MediaInfo>(this.movieHighlights);
            this.ClipHighlights = new ReadOnlyObservableCollection<MediaInfo>(this.clipHighlights);

            // One shared handler, so any source change rebuilds every list.
            NotifyCollectionChangedEventHandler update = (s, e) => this.Update();
            ((INotifyCollectionChanged)provider.LivePrograms).CollectionChanged += update;
            ((INotifyCollectionChanged)provider.EventPrograms).CollectionChanged += update;
            ((INotifyCollectionChanged)provider.Clips).CollectionChanged += update;
            foreach (INotifyCollectionChanged movies in provider.Movies.Values)
            {
                movies.CollectionChanged += update;
            }

            // Queued on the dispatcher, the thread on which the provider changes its collections.
            this.session.LanguageChanged += (s, e) => CaldevanCore.Dispatcher.BeginInvoke(new Action(this.Update));
        }

        /// <summary>
        /// Starts at 0, so Take(0) yields no clip highlights until it is set; a new value takes
        /// effect at the next Update.
        /// </summary>
        public int ClipHighlightsCount { get; set; }

        public ReadOnlyObservableCollection<MediaInfo> LiveHighlights { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> EventHighlights { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> MovieHighlights { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> ClipHighlights { get; private set; }

        private void Update()
        {
            this.liveHighlights.ReplaceWith(this.provider.LivePrograms.Where(p => p.IsHighlight));
            this.eventHighlights.ReplaceWith(this.provider.EventPrograms.Where(p => p.IsHighlight));
            // The session language must be one of the provider's movie keys, or the lookup throws
            // KeyNotFoundException.
            this.movieHighlights.ReplaceWith(this.provider.Movies[this.session.Language].SelectMany(c => c.Items).Where(m => m.IsHighlight));
            // The limit applies after the categories are flattened in order. For example, with a
            // limit of 3 and two flagged clips in the first category and five in the second, the
            // result is both clips of the first and the first of the second.
            this.clipHighlights.ReplaceWith(this.provider.Clips.SelectMany(c => c.Items).Where(m => m.IsHighlight).Take(this.ClipHighlightsCount));
        }
    }
}
