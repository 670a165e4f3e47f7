namespace Newtonsoft.Json.Utilities
{
    /// <summary>
    /// Convenient factory for container class.
    /// </summary>
    /// <typeparam name="T">Value type </typeparam>
    internal delegate T Creator<T>();
}
