using FENREREN.Core.Utils;

namespace FENREREN
{
    /// <summary>
    /// Sends requests to the native side through the IUnityBridge that Platform.Init found; with
    /// none, a request is only logged.
    /// </summary>
    internal class FENRERENBridge
    {
        private static FENRERENBridge sInstance;

        internal static FENRERENBridge Instance
        {
            get { return sInstance ?? (sInstance = new FENRERENBridge()); }
        }

        internal IUnityBridge Bridge { get; set; }

        internal void SendMessage(string method, params object[] args)
        {
            if (Bridge != null)
            {
                Bridge.ReceiveMessage(method, args);
            }
            else
            {
                Logger.W("FENRERENBridge: no native bridge for " + method);
            }
        }
    }
}
