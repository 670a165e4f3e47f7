namespace GooglePlus
{
    public delegate void GoogleActionCallback(bool status);

    /// <summary>
    /// Index of a platform in the per-platform settings arrays.
    /// </summary>
    public enum GPPlatform
    {
        Android = 0, iOS = 1
    }

    /// <summary>
    /// One platform's Google+ plug-in. Results of the asynchronous calls come back as a JSON message
    /// to the object and method named in the request.
    /// </summary>
    public interface IGooglePlus
    {
        string AccessToken { get; }
        string RefreshToken { get; }
        string UserId { get; }
        bool IsLoggedIn { get; }
        bool IsPublishPermission { get; }
        void Init(GoogleRequest request, string clientId, string scope);
        void Login(GoogleRequest request);
        bool IsSilentAuthentication(GoogleRequest request);
        void Disconnect(GoogleRequest request);
        void Share(GoogleRequest request, string message, string url);
    }

    /// <summary>
    /// Base of the platform plug-ins: by default nothing is signed in and the calls do nothing.
    /// </summary>
    public abstract class AbstractGooglePlus : IGooglePlus
    {
        public virtual string AccessToken { get { return null; } }
        public virtual string RefreshToken { get { return null; } }
        public virtual string UserId { get { return null; } }
        public virtual bool IsLoggedIn { get { return false; } }
        public virtual bool IsPublishPermission { get { return false; } }
        public virtual void Init(GoogleRequest request, string clientId, string scope) {}
        public virtual void Login(GoogleRequest request) {}
        public virtual bool IsSilentAuthentication(GoogleRequest request) { return false; }
        public virtual void Disconnect(GoogleRequest request) {}
        public virtual void Share(GoogleRequest request, string message, string url) {}
    }
}
