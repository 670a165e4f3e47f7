using System;
using System.Collections.Generic;

namespace FENREREN.Core
{
    /// <summary>
    /// A server listing read one page at a time; the callback gets the page, the next-page link
    /// and the error.
    /// </summary>
    internal interface PageIterable<T>
    {
        void GetPaginatedData(int itemsPerPage, string last, Action<List<T>, string, FENRERENError> callback);
    }
}
