/*
 * Keeps the signed-in account's subscription and ordered media current by asking the purchasing
 * service through Request, which adds the session token and hands each answer back on the
 * dispatcher. Sign-in changes start both fetches or clear both; SubscribeAsync and PurchaseAsync
 * send their request and, through Refetch, fetch the changed part again before telling the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Caldevan.Logic;
using Caldevan.Services.Purchasing;

namespace Caldevan.Services
{
    /// <summary>
    /// Follows the account's subscription and orders: both are fetched whenever the session signs
    /// in, and dropped when it signs out. Everything changes on the dispatcher.
    /// </summary>
    public class PurchasingProvider : IPurchasingCore
    {
        private readonly CaldevanServiceEnvironment environment;
        private readonly ICaldevanSession session;
        /// <summary>
        /// The only writable list; Orders wraps it read-only, so outside code sees each change but
        /// cannot make one.
        /// </summary>
        private readonly ObservableCollection<string> orders = new ObservableCollection<string>();

        /// <summary>
        /// Raised by SetSubscription with the old and new value, even when both are null, as on a
        /// sign-out while unsubscribed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<PurchasingSubscription> SubscriptionChanged;

        public PurchasingProvider(CaldevanServiceEnvironment environment, ICaldevanSession session)
        {
            this.environment = environment;
            this.session = session;
            this.Orders = new ReadOnlyObservableCollection<string>(this.orders);

            this.session.IsAuthenticatedChanged += this.OnIsAuthenticatedChanged;
        }

        /// <summary>
        /// Null while signed out or unsubscribed.
        /// </summary>
        public PurchasingSubscription Subscription { get; private set; }

        /// <summary>
        /// The identifiers of the media the account has ordered.
        /// </summary>
        public ReadOnlyObservableCollection<string> Orders { get; private set; }

        public void SubscribeAsync(Action<Exception> handler)
        {
            // The answer's element is ignored; the new state comes from the refetch.
            this.Request("purchasing/subscribe", null, (element, error) => Refetch(error, handler, this.FetchSubscription));
        }

        public void PurchaseAsync(MediaInfo media, Action<Exception> handler)
        {
            this.Request("purchasing/purchase", media.Identifier, (element, error) => Refetch(error, handler, this.FetchOrders));
        }

        /// <summary>
        /// On success what changed is fetched again before the handler runs.
        /// </summary>
        private static void Refetch(Exception error, Action<Exception> handler, Action<Action> fetch)
        {
            if (error != null)
            {
                handler(error);
            }
            else
            {
                // Example: a purchase succeeds, FetchOrders replaces Orders, then the handler gets
                // null; a failed refetch still calls completed, so the handler gets null then too.
                fetch(() => handler(null));
            }
        }

        private void OnIsAuthenticatedChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            if (e.NewValue == true)
            {
                this.FetchSubscription(null);
                this.FetchOrders(null);
            }
            else
            {
                // Orders are emptied before SubscriptionChanged is raised, so its handlers already
                // see the empty list.
                this.orders.Clear();
                this.SetSubscription(null);
            }
        }

        private void FetchSubscription(Action completed)
        {
            this.Request("purchasing/subscription", null, (element, error) =>
            {
                // A failed request gives a null element, read as unsubscribed; <subscription
                // type="Live"/> gives Live, <subscription/> gives null, the comparison being exact
                // and case-sensitive.
                var live = element != null && (string)element.Attribute("type") == PurchasingSubscriptionType.Live.ToString();
                this.SetSubscription(live ? new PurchasingSubscription { Type = PurchasingSubscriptionType.Live } : null);

                if (completed != null)
                {
                    completed();
                }
            });
        }

        private void FetchOrders(Action completed)
        {
            this.Request("purchasing/orders", null, (element, error) =>
            {
                // A failed request empties the list; <orders><order media="a"/><order
                // media="b"/></orders> gives a and b, and an order without media gives a null
                // entry.
                this.orders.ReplaceWith(element == null ? new string[0] : element.Elements("order").Select(o => (string)o.Attribute("media")));

                if (completed != null)
                {
                    completed();
                }
            });
        }

        private void SetSubscription(PurchasingSubscription subscription)
        {
            var old = this.Subscription;
            this.Subscription = subscription;

            if (this.SubscriptionChanged != null)
            {
                this.SubscriptionChanged(this, new RoutedPropertyChangedEventArgs<PurchasingSubscription>(old, subscription));
            }
        }

        /// <summary>
        /// Asks for the session's account; the handler runs on the dispatcher.
        /// </summary>
        private void Request(string path, string media, Action<XElement, Exception> handler)
        {
            var query = ServiceClient.Query("token", this.session.Token.ToString(), "media", media);
            // ServiceClient calls back on a background thread or, with no base address, at once;
            // BeginInvoke moves both onto the dispatcher.
            ServiceClient.GetAsync(this.environment, path + "?" + query, (element, error) => CaldevanCore.Dispatcher.BeginInvoke(handler, element, error));
        }
    }
}
