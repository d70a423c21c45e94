/*
 * Carries what a Changed event from InAppPurchaser reports. The event type is always set. For
 * completed purchases it also holds the Unity purchase data and the request index passed to
 * BuyProduct, which is 0 when the product id did not match. The one-argument constructor leaves
 * these as null and 0.
 */
using System;
using UnityEngine.Purchasing;

namespace Assets.Scripts.System.Purchases.IAP
{
    public class InAppPurchaserEventArgs : EventArgs
    {
        public readonly InAppPurchaserEventTypeEnum EventType;
        public readonly PurchaseEventArgs PurchaseEventArgs;
        public uint RequestIndex;

        public InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum eventType)
        {
            EventType = eventType;
        }

        public InAppPurchaserEventArgs(InAppPurchaserEventTypeEnum eventType, PurchaseEventArgs e, uint requestIndex)
        {
            EventType = eventType;
            PurchaseEventArgs = e;
            RequestIndex = requestIndex;
        }
    }
}
