namespace FENREREN.Core.Network
{
    /// <summary>
    /// How request params are encoded: JSON (query string for GET) or form fields.
    /// </summary>
    public enum ContentType
    {
        APPLICATION_JSON,
        APPLICATION_X_WWW_FORM_URLENCODED
    }
}
