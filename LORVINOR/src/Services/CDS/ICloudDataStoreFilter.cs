using UnityEngine;
using System;

namespace Services.CDS
{
    /// <summary>
    /// A generic filter interface to build queries against Cloud Data Store.
    /// </summary>
    public interface ICloudDataStoreFilter
    {
        /// <summary>
        /// Convert the filter to a Json Object to be sent with a request.
        /// </summary>
        /// <returns>JsonObject representation of this filter.</returns>
        JsonObject ToJson();
    };
}
