using System.Collections.Generic;

namespace FENREREN.Core.Users
{
	/// <summary>
	/// Email and phone number of a user
	/// </summary>
	public class Contact
	{
		#region public APIs

		/// <summary>
		/// The list of emails.
		/// </summary>
		public List<string> Emails;

		/// <summary> 
		/// The list of phone numbers.
		/// </summary>
		public List<Phone> Phones;

		/// <summary>
		/// Initializes a new instance of the <see cref="FENREREN.Core.Users.Contact"/> class.
		/// </summary>
		/// <param name="emails">Emails.</param>
		/// <param name="phoneNumbers">Phone numbers.</param>
		public Contact (List<string> emails, List<Phone> phoneNumbers)
		{
			this.Emails = emails;
			this.Phones = phoneNumbers;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FENREREN.Core.Users.Contact"/> class.
		/// </summary>
		/// <param name="email">Email.</param>
		/// <param name="phoneNumber">Phone number.</param>
		public Contact (string email, Phone phoneNumber)
		{
			this.Emails = new List<string> ();
			this.Phones = new List<Phone> ();

			this.Emails.Add (email);
			this.Phones.Add (phoneNumber);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FENREREN.Core.Users.Contact"/> class.
		/// </summary>
		public Contact ()
		{
			this.Emails = new List<string> ();
			this.Phones = new List<Phone> ();
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Keys absent from the package leave Emails or Phones null, unlike the public
		/// constructors, which always create empty lists.
		/// </summary>
		internal Contact (Dictionary<string, object> package)
		{
			if (package.ContainsKey ("emails")) {
				// Each email entry is turned into text with ToString, so a null entry throws.
				this.Emails = (package ["emails"] as List<object>).ConvertAll<string> (delegate(object x) {
					return x.ToString ();
				});
			}
			if (package.ContainsKey ("phones")) {
				List<Dictionary<string, object>> phones = (package ["phones"] as List<object>).ConvertAll<Dictionary<string, object>> (delegate(object x) {
					return x as Dictionary<string, object>; 
				});
				this.Phones = phones.ConvertAll<Phone> (delegate(Dictionary<string, object> x) {
					// Missing or non-string countryCode or number becomes null through the as cast
					// rather than throwing.
					return new Phone (x ["countryCode"] as string, x ["number"] as string);
				});
			}
		}

		/// <summary>
		/// keys is positional: 0 names the email list, 1 the phone list, 2 the country code field
		/// and 3 the number field; it needs at least four entries once any phone exists.
		/// </summary>
		internal Dictionary<string, object> ToPackage (List<string> keys)
		{
			Dictionary<string, object> package = new Dictionary<string, object> ();
			// Empty lists are left out of the package entirely, so an empty Contact yields an
			// empty dictionary.
			if (this.Emails != null && this.Emails.Count > 0) {
				package.Add (keys[0], this.Emails);
			}
			if (this.Phones != null && this.Phones.Count > 0) {
				List<Dictionary<string, string>> phones = new List<Dictionary<string, string>> ();
				for (int i = 0; i < this.Phones.Count; i++) {
					phones.Add (new Dictionary<string, string> () {
						{ keys[2], this.Phones [i].CountryCode },
						{ keys[3], this.Phones [i].Number }
					});
				}
				package.Add (keys[1], phones);
			}
			return package;
		}

		#endregion

		#region overrides

		public override string ToString ()
		{
			return "[\n\tEmail= " + this.PrintEmail (this.Emails) + "\n\tPhone= " + this.PrintPhone (this.Phones) + "\n]";
		}

		/// <summary>
		/// Null lists print as empty text, which is needed because the dictionary constructor can
		/// leave them null.
		/// </summary>
		private string PrintEmail (List<string> email) 
		{
			string info = string.Empty;
			if (email != null) {
				for (int i = 0; i < email.Count; i++) {
					info += "\n\t\t" + email [i];
				}
			}
			return info;
		}

		private string PrintPhone (List<Phone> phones) 
		{
			string info = string.Empty;
			if (phones != null) {
				for (int i = 0; i < phones.Count; i++) {
					info += "\n\t\t" + phones [i].CountryCode + "-" + phones [i].Number;
				}
			}
			return info;
		}

		#endregion
	}
}
