/*
 * Result handed to HttpResponseHandler callbacks: status, body text, error text and server
 * message, on top of the inherited path, method and content type. Create builds the synthetic
 * error responses returned when a request is rejected or fails with a security error.
 */
namespace FENREREN.Core.Network
{
    using System;

    public class HttpResponse : HttpContent
    {
        internal HttpResponse()
        {
        }
        public int Status {get; set;}
        public string Text {get; set;}
        public string Exception {get; set;}
        public string Message {get; set;}
        internal static HttpResponse Create(string path, string method, int status, string exception, ContentType contentType)
        {
            HttpResponse response = new HttpResponse();
            response.Path = path;
            response.Method = method;
            response.Status = status;
            response.Exception = exception;
            response.Content_type = RestConfigurationUtils.GetRestConfigurationTypeString(contentType);
            return response;
        }
    }
}
