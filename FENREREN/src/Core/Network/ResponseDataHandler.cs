namespace FENREREN.Core.Network
{
    /// <summary>
    /// Receives the parsed reply of a FENRERENRestClient request; it may be null.
    /// </summary>
    public delegate void ResponseDataHandler(ResponseData responseData);
}
