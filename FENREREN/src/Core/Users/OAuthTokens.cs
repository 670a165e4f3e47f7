using System;

namespace FENREREN.Core.Users
{
	/// <summary>
	/// access tokens - credentials used to rapidly access protected resources from the Server
	/// </summary>
	[Serializable]
	public class OAuthTokens
	{
		/// <summary>
		/// The tokens start as empty strings rather than null, so string checks on them never hit a
		/// null.
		/// </summary>
		public OAuthTokens()
		{
			this.AccessToken = string.Empty;
			this.RefreshToken = string.Empty;
		}

		/// <summary>
		/// Gets/sets the access tokens - credentials used to rapidly access protected resources from the Server
		/// </summary>
		/// <value>The access tokens</value>
		public string AccessToken {	get; set; }

		/// <summary>
		/// Gets/sets the refresh tokens
		/// </summary>
		/// <value>The refresh tokens</value>
		public string RefreshToken { get; set; }
	}
}
