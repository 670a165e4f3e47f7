using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.SocialGraph
{
	/// <summary>
	/// Invitation.
	/// </summary>
	public class Invitation : FENRERENModel{

		internal Invitation (Dictionary<string,object> dictionary) : base(dictionary){}

		internal override void Initialize(Dictionary<string, object> resource){
			base.Initialize (resource);

			// Direct casts throw if a key is missing or holds a non-string value.
			AppId = (string)resource ["appId"];
			SenderUserID = (string)resource ["userId"];
			ReceiverUserID = (string)resource ["friendId"];
		}



		/// <summary>
		/// Gets the app Id.
		/// </summary>
		/// <value>The app identifier.</value>
		public string AppId{ get; private set;}

		/// <summary>
		/// current user Id
		/// </summary>
		/// <value>The sender user I.</value>
		public string SenderUserID {get; private set;}

		/// <summary>
		/// Gets the friend identifier.
		/// </summary>
		/// <value>The friend identifier.</value>
		public string ReceiverUserID {get; private set;}


		public override string ToString () {
			// The labels differ from the property names: AppId is printed as Name and Id as the
			// invitation code.
			return string.Format ("[Invitation: " + base.ToString() + "\n\tName: {0}\n\tCurrent User Id: {1}\n\tfriend Id: {2}\n\tinvitation Code: {3}\n\tcreateDate: {4}\n\tlastUpdatedAt: {5}]", 
				AppId, SenderUserID, ReceiverUserID, Id, CreatedAt, LastUpdatedAt);
		}
	}
}
