namespace Services.CDS
{
    /// <summary>
    /// Describes comparison options for <see cref="ICloudDataStoreComparisonFilter"/>
    /// </summary>
    public enum FilterComparison
    {
        /// <summary>
        /// Each comparison takes its operands from the params values of Set or Where. The interface
        /// summary says EqualTo accepts only one value.
        /// </summary>
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        LessThanOrEqualTo,
        /// <summary>
        /// ContainsAnyOf and ContainsNoneOf compare a column against a set of values, so several
        /// values may be passed.
        /// </summary>
        ContainsAnyOf,
        ContainsNoneOf
    }

    /// <summary>
    /// <see cref="ICloudDataStoreFilter"/> built around column value comparisons.
    /// </summary>
    public interface ICloudDataStoreComparisonFilter : ICloudDataStoreFilter
    {
        /// <summary>
        /// Filters on objects with a certain column and a set of comparison options between the column "value".
        /// </summary>
        /// <param name="column">Column name to filter on.</param>
        /// <param name="comparison">How to compare the column "values". EqualTo option accepts only one value for comparison.</param>
        /// <param name="values">Values of column to compare.</param>
        /// <returns ><see cref="ICloudDataStoreComparisonFilter"/> matching on the columns in the query.</returns>
        ICloudDataStoreComparisonFilter Set(string column, FilterComparison comparison, params object[] values);
    };
}
