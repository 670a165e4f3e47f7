namespace FENREREN
{
    /// <summary>
    /// The native side of the platform, reached from Unity.
    /// </summary>
    public interface IUnityBridge
    {
        string GetUserAgent();

        void ReceiveMessage(string method, object[] args);
    }
}
