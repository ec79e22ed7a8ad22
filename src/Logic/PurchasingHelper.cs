/*
 * Connects purchasing to the UI and keeps the list of what the account has ordered. Subscribe and
 * Purchase turn the provider's error callbacks into event-style handlers. Update rebuilds two
 * lists: the guide's events and the session-language movies whose identifiers are in the
 * provider's Orders. Update runs on changes to the orders, the events or any language's movies,
 * and, queued on the dispatcher, on a language change. Both lists stay empty until the first of
 * these notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Caldevan.Services;

namespace Caldevan.Logic
{
    /// <summary>
    /// Subscribing and purchasing for the UI, and the guide's events and movies the account has
    /// ordered.
    /// </summary>
    public class PurchasingHelper
    {
        private readonly PurchasingProvider purchasingProvider;
        private readonly EPGProvider epgProvider;
        private readonly CaldevanSession session;
        private readonly ObservableCollection<ProgramInfo> eventsOrdered = new ObservableCollection<ProgramInfo>();
        private readonly ObservableCollection<MediaInfo> moviesOrdered = new ObservableCollection<MediaInfo>();

        public PurchasingHelper(PurchasingProvider purchasingProvider, EPGProvider epgProvider, CaldevanSession session)
        {
            this.purchasingProvider = purchasingProvider;
            this.epgProvider = epgProvider;
            this.session = session;

            this.EventsOrdered = new ReadOnlyObservableCollection<ProgramInfo>(this.eventsOrdered);
            this.MoviesOrdered = new ReadOnlyObservableCollection<MediaInfo>(this.moviesOrdered);

            // One shared handler rebuilds both lists on any source change.
            NotifyCollectionChangedEventHandler update = (s, e) => this.Update();
            ((INotifyCollectionChanged)purchasingProvider.Orders).CollectionChanged += update;
            ((INotifyCollectionChanged)epgProvider.EventPrograms).CollectionChanged += update;
            foreach (INotifyCollectionChanged movies in epgProvider.Movies.Values)
            {
                movies.CollectionChanged += update;
            }

            this.session.LanguageChanged += (s, e) => CaldevanCore.Dispatcher.BeginInvoke(new Action(this.Update));
        }

        public ReadOnlyObservableCollection<ProgramInfo> EventsOrdered { get; private set; }
        public ReadOnlyObservableCollection<MediaInfo> MoviesOrdered { get; private set; }

        /// <summary>
        /// The handler gets the error, null on success, and the state.
        /// </summary>
        public void Subscribe(AsyncCompletedEventHandler completedHandler, object state)
        {
            // The sender is this helper, and cancelled is always false.
            this.purchasingProvider.SubscribeAsync(error => completedHandler(this, new AsyncCompletedEventArgs(error, false, state)));
        }

        public void Purchase(MediaInfo media, MediaCompletedEventHandler completedHandler, object state)
        {
            // The same media instance is returned in the arguments, so the handler knows which
            // purchase completed.
            this.purchasingProvider.PurchaseAsync(media, error => completedHandler(this, new MediaCompletedEventArgs(media, error, state)));
        }

        private void Update()
        {
            var orders = this.purchasingProvider.Orders;
            // Keeps the order of EventPrograms, which is by start. With orders {"e1"} and events
            // e1 and e2, only e1 remains.
            this.eventsOrdered.ReplaceWith(this.epgProvider.EventPrograms.Where(p => orders.Contains(p.Identifier)));
            // The session language must be a key of Movies, or the lookup throws
            // KeyNotFoundException.
            this.moviesOrdered.ReplaceWith(this.epgProvider.Movies[this.session.Language].SelectMany(c => c.Items).Where(m => orders.Contains(m.Identifier)));
        }
    }
}
