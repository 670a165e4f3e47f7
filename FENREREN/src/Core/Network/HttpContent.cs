/*
 * Base holding the request path, method and content-type string that responses inherit.
 */
namespace FENREREN.Core.Network
{
    public class HttpContent
    {
        internal HttpContent()
        {
        }
        public string Path {get; set;}
        public string Method {get; set;}
        public string Content_type {get; set;}
    }
}
