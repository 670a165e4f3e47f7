namespace FENREREN.Core.Storage
{
    /// <summary>
    /// Where the file caches are kept.
    /// </summary>
    internal interface IStorageSettings
    {
        string storagePath { get; }
    }
}
