namespace Services.CDS
{
    /// <summary>
    /// Describes the AND or OR between filters that can be applied to objects in Cloud Data Store.
    /// </summary>
    public interface ICloudDataStoreCombinationFilter : ICloudDataStoreFilter
    {
        /// <summary>
        /// Chains a series of filters in a logical AND relationship.
        /// </summary>
        /// <param name="filters">A series of filters.</param>
        /// <returns ><see cref="ICloudDataStoreCombinationFilter"/> describing the AND relationship between a series of filters.</returns>
        ICloudDataStoreCombinationFilter And(params ICloudDataStoreFilter[] filters);

        /// <summary>
        /// Chains a series of filters in a logical OR relationship.
        /// </summary>
        /// <param name="filters">A series of filters.</param>
        /// <returns ><see cref="ICloudDataStoreCombinationFilter"/> describing the OR relationship between a series of filters.</returns>
        ICloudDataStoreCombinationFilter Or(params ICloudDataStoreFilter[] filters);

        /// <summary>
        /// Matches any objects that contain the provided sub object and json.
        /// </summary>
        /// <param name="subObject">The first part of a path of to a subObject to match on.</param>
        /// <param name="elements">The JSON that looks like a subObject that you can match on.</param>
        /// <returns ><see cref="ICloudDataStoreCombinationFilter"/> matching on the sup-object in the query.</returns>
        ICloudDataStoreCombinationFilter ElementMatch(string subObject, JsonObject elements);
    };
}
