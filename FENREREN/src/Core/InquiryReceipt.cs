/*
 * Turns a server record, or explicit values, into a read-only snapshot of one profile's balance in
 * one currency. The dictionary constructor reads only the keys present, and the other constructor
 * parses a timestamp string. ToString is the only behaviour beyond construction.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core.Utils;

namespace FENREREN.Core {
	public class InquiryReceipt {
		private static readonly string KEY_UPDATEDAT = "updatedAt";
		private static readonly string KEY_CURRENCYID = "currencyTypeId";
		private static readonly string KEY_PROFILEID = "profileId";
		private static readonly string KEY_TOTALUNITS = "totalUnits";

		/// <summary>
		/// The "_id" entry must exist and hold a dictionary with an "$oid" string, or construction
		/// throws. Each other key is optional: if it is absent, Balance stays 0 and UpdatedAt stays
		/// null.
		/// </summary>
		internal InquiryReceipt (Dictionary<string, object> package) {
			Dictionary<string, object> bankId = package ["_id"] as Dictionary<string,object>;
			BankId = (string)bankId ["$oid"];
			if (package.ContainsKey(KEY_CURRENCYID)) {
				CurrencyId = (string)package[KEY_CURRENCYID];
			}
			if (package.ContainsKey(KEY_PROFILEID)) {
				ProfileId = (string)package[KEY_PROFILEID];
			}
			if (package.ContainsKey(KEY_TOTALUNITS)) {
				// Convert.ToInt32 accepts any numeric type the parser produced, such as long or
				// double; a double is rounded rather than truncated.
				Balance = Convert.ToInt32(package[KEY_TOTALUNITS]);
			}
			if (package.ContainsKey(KEY_UPDATEDAT)) {
				// The timestamp is expected as a nested dictionary whose "dateTime" value is
				// parsed as text.
				UpdatedAt = Convert.ToDateTime ((package [KEY_UPDATEDAT] as Dictionary<string,object>)["dateTime"].ToString());
			}
		}

		/// <summary>
		/// BankId is never set on this path, so it stays null.
		/// </summary>
		internal InquiryReceipt (string currencyId, string profileId, int balance, string updatedAt){
			this.CurrencyId = currencyId;
			this.ProfileId = profileId;
			this.Balance = balance;
			UpdatedAt = Convert.ToDateTime (updatedAt);
		}

		internal string BankId {get;private set;}
		public string CurrencyId {get;private set;}
		internal string ProfileId {get;private set;}
		public int Balance {get;private set;}
		public DateTime? UpdatedAt {get;private set;}

		public override string ToString () {
			// A missing timestamp prints as an empty string rather than a null marker.
			return string.Format ("[InquiryReceipt: CurrencyId={0}, Balance={1}, UpdatedAt={2}]", this.CurrencyId, this.Balance, !this.UpdatedAt.HasValue ? string.Empty : this.UpdatedAt.ToString());
		}
	}
}
