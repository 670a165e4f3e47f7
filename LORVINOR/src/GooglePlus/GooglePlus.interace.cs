/*
 * Names the GameObject and the method that native code should message with its JSON reply.
 */
namespace GooglePlus
{
    public struct GoogleRequest
    {
        public string objectName;
        public string methodName;

	    public GoogleRequest(string _object, string _method)
        {
            objectName = _object;
            methodName = _method;
        }
    }
}
