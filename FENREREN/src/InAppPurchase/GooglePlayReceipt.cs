using System;

namespace FENREREN.InAppPurchase
{
    /// <summary>
    /// A Google Play receipt; encodedReceipt is the purchase data as the game encodes it.
    /// </summary>
    [Serializable]
    public class GooglePlayReceipt : AppStoreReceipt
    {
        public GooglePlayReceipt(string transactionId, string sku, string encodedReceipt)
            : base("googlePlay", transactionId, sku, encodedReceipt)
        {
        }
    }
}
