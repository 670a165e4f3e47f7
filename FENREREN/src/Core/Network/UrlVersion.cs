namespace FENREREN.Core.Network
{
    /// <summary>
    /// API version prefix of a REST path.
    /// </summary>
    public enum UrlVersion
    {
        V1,
        V2
    }
}
