/*
 * Abstract Unity component; subclasses supply a user agent string and handle named method calls.
 */
using UnityEngine;

namespace FENREREN
{
	public abstract class UnityBridgePlugin : MonoBehaviour, IUnityBridge {

		#region IUnityBridge implementation
		public abstract string GetUserAgent();
		public abstract void ReceiveMessage (string method, object[] args);
		#endregion
	}

}
