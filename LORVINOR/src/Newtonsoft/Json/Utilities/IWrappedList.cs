/*
 * An IList that also exposes an underlying list object through a read-only property.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedList : IList
    {
        Object UnderlyingList { get; }
    }
}
