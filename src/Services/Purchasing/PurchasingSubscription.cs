/*
 * Holds the kind of subscription an account has; Live is the only kind.
 */
namespace Caldevan.Services.Purchasing
{
    public enum PurchasingSubscriptionType
    {
        Live
    }

    public class PurchasingSubscription
    {
        public PurchasingSubscriptionType Type { get; set; }
    }
}
