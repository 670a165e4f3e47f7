using System;
using System.Collections.Generic;

namespace Services.CDS
{
    /// <summary>
    /// Describes the sort order of the results returned, from <see cref="IDataStoreService.ReadInstanceByQuery"/>
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Ascending is the default of Sort, so a call with only a column name sorts from lowest to
        /// highest. Ascending is also the default value of a SortOrder field. Changing the member
        /// order would change both of these for callers that don't name the order.
        /// </summary>
        Ascending,
        Descending
    }

    /// <summary>
    /// Describes the conditions of a query against Cloud Data Store.
    /// </summary>
    public interface ICloudDataStoreServiceConditions
    {
        /// <summary>
        /// Returns the columns chosen through Columns. The Columns summary says an empty selection
        /// returns every column, so callers should treat an empty list as all columns and not as
        /// none. The other members return the conditions object so calls can be chained, for
        /// example Columns("name", "score").Sort("score", SortOrder.Descending).Range(0, 10). That
        /// chain would skip nothing and return at most ten rows. Apply then writes the conditions
        /// into the UriBuilder and, where needed, into the JSON post data. Both are passed by
        /// reference, so Apply may replace either object and not just change it.
        /// </summary>
        List<string> GetColumns();

        /// <summary>
        /// Chooses the columns that will be returned in the query.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="columns">Columns to return in the query.
        /// An empty list of columns will return all columns.
        /// Example: Retrieve the "name" and "score" columns for all players: _service.GetInstances("player", "name", "score");</param>
        ICloudDataStoreServiceConditions Columns(params string[] columns);

        /// <summary>
        /// Chooses whether or not the rows will be returned in random order.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="randomize">Whether to randomize the results.</param>
        ICloudDataStoreServiceConditions Randomize(bool randomize);

        /// <summary>
        /// Chooses whether or not the rows will be in order from lowest to highest or vice versa.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="sortOrder">Followed by the choice of Ascending or Descending.</param>
        /// <param name="column">Name of the column to sort by.</param>
        ICloudDataStoreServiceConditions Sort(string column, SortOrder sortOrder = SortOrder.Ascending);

        /// <summary>
        /// Chooses the range of rows that will be returned in the query.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="skip">Number to skip before beginning query.</param>
        /// <param name="limit">Max Number of results to return.</param>
        ICloudDataStoreServiceConditions Range(int skip, int limit);

        /// <summary>
        /// Chooses the start of the range to be retrieved from the database.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="skip">Number to skip before erading objects.</param>
        ICloudDataStoreServiceConditions Skip(int skip);

        /// <summary>
        /// Chooses the number of rows to retrieve from the database.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe filter to apply to objects.</returns>
        /// <param name="limit">Maximum number of results to read.</param>
        ICloudDataStoreServiceConditions Limit(int limit);

        /// <summary>
        /// Chooses the the filter to apply when reading from the database.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe the where filter to apply to objects.</returns>
        /// <param name="column">Column to match values against.</param>
        /// <param name="comparison">Specified comparison type to apply.</param>
        /// <param name="values">Values to compare against the "value" of the specified column.</param>
        ICloudDataStoreServiceConditions Where(string column, FilterComparison comparison, params object[] values);

        /// <summary>
        /// Chooses the the filter to apply when reading from the database.
        /// </summary>
        /// <returns><see cref="ICloudDataStoreServiceConditions"/> used to describe the where filter to apply to objects.</returns>
        /// <param name="where"><see cref="ICloudDataStoreFilter"/> to retrieve data by.</param>
        ICloudDataStoreServiceConditions Where(ICloudDataStoreFilter where);

        /// <summary>
        /// Applies the filter to a UriBuilder as well as JSON post data if necessary.
        /// </summary>
        void Apply(ref UriBuilder uriBuilder, ref JsonObject requestData);
    }
}
