/*
 * An IList that also exposes an underlying collection object through a read-only property.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedCollection : IList
    {
        Object UnderlyingCollection { get; }
    }
}
