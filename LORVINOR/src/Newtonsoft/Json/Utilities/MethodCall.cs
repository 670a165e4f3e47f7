/*
 * Delegate type that calls on a target of type T with any number of object arguments and returns
 * TResult.
 */
namespace Newtonsoft.Json.Utilities
{
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
