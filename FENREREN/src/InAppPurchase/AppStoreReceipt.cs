using System;
using System.Collections.Generic;

namespace FENREREN.InAppPurchase
{
    /// <summary>
    /// A store receipt to redeem, sent as transactionId, sku, receipt and store, the names the
    /// purchase reply uses.
    /// </summary>
    [Serializable]
    public abstract class AppStoreReceipt
    {
        private readonly string mStore;
        private readonly string mTransactionId;
        private readonly string mSku;
        private readonly string mReceipt;

        protected AppStoreReceipt(string store, string transactionId, string sku, string receipt)
        {
            mStore = store;
            mTransactionId = transactionId;
            mSku = sku;
            mReceipt = receipt;
        }

        internal Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> receipt = new Dictionary<string, object>();
            receipt.Add("transactionId", mTransactionId);
            receipt.Add("sku", mSku);
            receipt.Add("receipt", mReceipt);
            receipt.Add("store", mStore);
            return receipt;
        }
    }
}
