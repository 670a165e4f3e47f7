using System;

namespace FENREREN.Core.Storage
{
    /// <summary>
    /// The outcome of loading one cache file.
    /// </summary>
    internal class FileLoadFinishArgs : EventArgs
    {
        public bool Success { get; set; }

        public string FileName { get; set; }
    }
}
