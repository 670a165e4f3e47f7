namespace FENREREN.Core.Network
{
    public static class RestConfigurationUtils
    {
        /// <summary>
        /// The Content-Type header value of a content type.
        /// </summary>
        public static string GetRestConfigurationTypeString(ContentType contentType)
        {
            return contentType == ContentType.APPLICATION_X_WWW_FORM_URLENCODED
                ? "application/x-www-form-urlencoded" : "application/json";
        }
    }
}
