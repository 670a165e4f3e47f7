/*
 * Represents one in-app purchase record returned by the server. The dictionary goes to the
 * FENRERENModel base constructor, and the Initialize override copies the id, transaction, receipt,
 * SKU and provisioning data into properties. GetStore and GetStatus turn the store and status
 * strings into enums. ToString prints every property except Provisioned.
 */
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.InAppPurchase
{
	public class InAppPurchase : FENRERENModel
	{
		internal InAppPurchase(Dictionary<string, object> dictionary) : base(dictionary)
		{
		}

		#region properties

		public string PurchaseId { get; internal set; }

		public string TransactionId { get; internal set; }

		public StoreType Store { get; internal set; }

		public string ReceiptData { get; internal set; }

		public InAppPurchaseStatus Status { get; internal set; }

 		public string Sku { get; internal set; }

    	internal Provisioned Provisioned { get; private set; }
		
		#endregion

    	internal override void Initialize (Dictionary<string, object> resource)
    	{
			base.Initialize (resource);

      		// The id arrives as a nested object whose "$oid" entry holds the string id; if "_id"
      		// is not a dictionary, the cast yields null and the next line throws.
      		Dictionary<string, object> id = resource["_id"] as Dictionary<string, object>;
			PurchaseId = (string)id["$oid"];

			TransactionId = (string)resource["transactionId"];
			ReceiptData = (string)resource["receipt"];

			// Unknown store or status strings fall back to StoreType.Default and
			// InAppPurchaseStatus.Unknown instead of throwing.
			Store = GetStore ((string)resource ["store"]);
			Status = GetStatus ((string)resource ["status"]);

			this.Sku = (string)resource["sku"];
      		// A missing "provisioned" key throws KeyNotFoundException; a value that is not a
      		// dictionary reaches Provisioned as null.
      		this.Provisioned = new Provisioned(resource["provisioned"] as Dictionary<string, object>);
    	}

		#region private methods

		/// <summary>
		/// Matching is exact and case-sensitive, so "Apple" or "google_play" map to
		/// StoreType.Default.
		/// </summary>
		private StoreType GetStore(string store)
		{
			if (store == "apple") {
				return StoreType.Apple;
			} else if (store == "amazon") {
				return StoreType.Amazon;
			} else if (store == "googlePlay") {
				return StoreType.GooglePlay;
			} else if (store == "tstore") {
				return StoreType.TStore;
			}

			return StoreType.Default;
		}

		/// <summary>
		/// Only the capitalized forms match: "Confirmed" gives Confirmed, while "confirmed" gives
		/// Unknown.
		/// </summary>
		private InAppPurchaseStatus GetStatus(string status) {
			if (status == "Created") {
				return InAppPurchaseStatus.Created;
			} else if (status == "Rejected") {
				return InAppPurchaseStatus.Rejected;
			} else if (status == "Confirmed") {
				return InAppPurchaseStatus.Confirmed;
			} else if (status == "Fulfilled") {
				return InAppPurchaseStatus.Fulfilled;
			} else if (status == "Failed") {
				return InAppPurchaseStatus.Failed;
			}

			return InAppPurchaseStatus.Unknown;
		}

		#endregion

    	public override string ToString ()
		{
			return string.Format ("[InAppPurchase: \n\t\t\tPurchaseId= {0},\n\t\t\tTransactionId={1}, \n\t\t\tStore={2}, \n\t\t\tReceipt={3}, \n\t\t\tStatus={4}, \n\t\t\tSku={5}]", this.PurchaseId, this.TransactionId, this.Store.ToString(), this.ReceiptData, this.Status.ToString(), this.Sku);
    	}
	}
}
