namespace FENREREN.Core.Network
{
    /// <summary>
    /// Receives the raw reply of a RestClient request.
    /// </summary>
    public delegate void HttpResponseHandler(HttpResponse response);
}
