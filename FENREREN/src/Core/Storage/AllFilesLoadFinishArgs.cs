using System;

namespace FENREREN.Core.Storage
{
    /// <summary>
    /// How many cache files loaded and how many failed.
    /// </summary>
    internal class AllFilesLoadFinishArgs : EventArgs
    {
        public int FileLoadSuccess { get; set; }

        public int FileLoadFail { get; set; }
    }
}
