/*
 * Builds the JSON query that the store select and upsert calls attach to their request URI.
 * BaaSCloudDataStoreServiceConditions collects the keys "select", "randomize", "sort", "skip",
 * "limit" and "where" in one JsonObject through chainable setters, and Apply writes that object's
 * text into the URI query. The "where" value comes from filters. The comparison filter turns a
 * column, an operator and its values into operator keys such as "$ne", "$gt" and "$in". The
 * combination filter wraps other filters in "$and" or "$or", or a sub-object match in
 * "$elemMatch".
 */
#define INCLUDE_DLOG 
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Services.CDS { 

    public class BaaSCloudDataStoreServiceConditions : ICloudDataStoreServiceConditions {

        /// <summary>
        /// Starts empty; while it stays empty, Apply leaves the URI unchanged.
        /// </summary>
        private JsonObject json = JsonObject.Create("{}");

        /// <summary>
        /// Returns null rather than an empty list when no columns were chosen. Whenever any were
        /// chosen, the list includes objectId.
        /// </summary>
        public List<string> GetColumns() { 
            // GetValueOrDefault is an extension method of IDictionary from Utilities.DictionaryExtensions
            var select = json.GetValueOrDefault("select", null) as JsonObject;
            return select != null ? select.Keys.ToList() : null;
        }

        /// <summary>
        /// Null or empty names are skipped, and repeated calls add to an existing selection. For
        /// example, Columns("name","score") gives "select":{"name":1,"score":1,"objectId":1}. A
        /// call that adds nothing leaves "select" unset.
        /// </summary>
        public ICloudDataStoreServiceConditions Columns(params string[] columns) { 
            var select = json.GetValueOrDefault("select", null) as JsonObject ?? JsonObject.Create("{}");
            foreach (var c in columns) {
                if (!string.IsNullOrEmpty(c)) {
                    // CloudDataStore wants value of 1 
                    select[c] = 1;
                }
            }
            if (select.Count > 0) {
                // always select objectId
                select["objectId"] = 1;
                json["select"] = select;
            }
            return this;
        }

        /// <summary>
        /// Passing false removes the key instead of writing 0.
        /// </summary>
        public ICloudDataStoreServiceConditions Randomize(bool randomize) {
            if (randomize) { 
                json["randomize"] = 1;
            }
            else { 
                json.RemoveKeys("randomize");
            }
            return this;
        }

        /// <summary>
        /// Columns accumulate across calls; for example, Sort("score", Descending) adds "score":-1.
        /// A sortOrder matching neither case adds nothing, and an empty column name changes
        /// nothing.
        /// </summary>
        public ICloudDataStoreServiceConditions Sort(string column, SortOrder sortOrder = 0) {
            if (!string.IsNullOrEmpty(column)) { 
                var sort = json.GetValueOrDefault("sort", null) as JsonObject ?? JsonObject.Create("{}");
                switch (sortOrder) {
                case SortOrder.Ascending: sort[column] = 1; break;
                case SortOrder.Descending: sort[column] = -1; break;
                }
                if (sort.Count > 0) {
                    json["sort"] = sort;
                }
                else {
                    json.RemoveKeys("sort");
                }
            }
            return this;
        }

        /// <summary>
        /// For example, Range(20, 10) sends "skip":20 and "limit":10.
        /// </summary>
        public ICloudDataStoreServiceConditions Range(int skip, int limit) {
            return Skip(skip).Limit(limit);
        }

        /// <summary>
        /// Always written, even when skip is 0.
        /// </summary>
        public ICloudDataStoreServiceConditions Skip(int skip) {
            json["skip"] = skip;
            return this;
        }

        /// <summary>
        /// A limit of 0 removes the key, so no limit is sent; other values, negatives included, are
        /// written as given.
        /// </summary>
        public ICloudDataStoreServiceConditions Limit(int limit) {
            if (limit == 0) {
                json.RemoveKeys("limit");
            }
            else { 
                json["limit"] = limit;
            }
            return this;
        }

        /// <summary>
        /// Any ArgumentException from the filter's argument checks reaches the caller here.
        /// </summary>
        public ICloudDataStoreServiceConditions Where(string column, FilterComparison comparison, params object[] values) {
            var f = new BaaSCloudDataStoreComparisonFilter().Set(column, comparison, values);
            return Where(f);
        }

        /// <summary>
        /// Filters whose JSON is empty are ignored, for example a combination filter built from
        /// zero filters.
        /// </summary>
        public ICloudDataStoreServiceConditions Where(ICloudDataStoreFilter where) {
            if (where != null && where.ToJson().Count > 0) {
                json.Item("where", where.ToJson());
            }
            return this;
        }

        /// <summary>
        /// UriBuilder.Query returns its text with a leading '?', which is stripped before new text
        /// is assigned back to it. For example, "?a=1" becomes "a=1&amp;" followed by the JSON
        /// text.
        /// </summary>
        public void Apply(ref UriBuilder uriBuilder, ref JsonObject requestData) {
            if (json.Count > 0) { 

                if (uriBuilder.Query != null && uriBuilder.Query.Length > 1) {
                    uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + json.ToString();

                }
                else { 
                    uriBuilder.Query = json.ToString();
                }
            }
        }
    }

    /// <summary>
    /// BaaS cloud data store combination filter.
    /// </summary>
    public class BaaSCloudDataStoreCombinationFilter : ICloudDataStoreFilter, ICloudDataStoreCombinationFilter {

        /// <summary>
        /// Stays null until And, Or or ElementMatch runs, and each of those calls replaces what the
        /// previous one set.
        /// </summary>
        private JsonObject json;

        public ICloudDataStoreCombinationFilter And(params ICloudDataStoreFilter[] filters) {
            this.json = CreateFilterArray("$and", filters);
            return this;
        }

        public ICloudDataStoreCombinationFilter Or(params ICloudDataStoreFilter[] filters) {
            this.json = CreateFilterArray("$or", filters);
            return this;
        }

        /// <summary>
        /// For example, ElementMatch("items", {"qty":5}) gives {"items":{"$elemMatch":{"qty":5}}}.
        /// </summary>
        public ICloudDataStoreCombinationFilter ElementMatch(string subObject, JsonObject elements) {
            this.json = JsonObject.Create("{}").Item(subObject, JsonObject.Create("{}").Item("$elemMatch", elements));
            return this;
        }

        /// <summary>
        /// A single filter is returned without wrapping. Two or more give {"$and":[...]} or
        /// {"$or":[...]}, and zero give null, which ToJson then turns into an empty object.
        /// </summary>
        private JsonObject CreateFilterArray(string op, params ICloudDataStoreFilter[] filters) {
            if (filters.Length == 1) { 
                return filters[0].ToJson();
            }
            else if (filters.Length > 1) { 
                return JsonObject.Create("{}").Item(op, filters.Select(f => f.ToJson()));
            }
            return null;
        }

        public JsonObject ToJson() {
            return this.json ?? JsonObject.Create("{}");
        }
    }

    /// <summary>
    /// BaaS cloud data store comparison filter.
    /// </summary>
    public class BaaSCloudDataStoreComparisonFilter : ICloudDataStoreFilter, ICloudDataStoreComparisonFilter  {

        /// <summary>
        /// Each Set call adds its column to this same object, so one filter can carry conditions on
        /// several columns.
        /// </summary>
        private JsonObject json = JsonObject.Create("{}");

        /// <summary>
        /// EqualTo stores the value directly, as in {"level":3}. The other comparisons wrap it in
        /// an operator object, as in {"level":{"$gt":3}}. Single-value operators need exactly one
        /// value, and "$in"/"$nin" need at least one and take the whole array. A comparison not
        /// handled by the switch leaves the filter unchanged.
        /// </summary>
        public ICloudDataStoreComparisonFilter Set(string column, FilterComparison comparison, params object[] values) { 
            switch (comparison) { 
                case FilterComparison.EqualTo: 
                    AssertArgument(values.Length == 1, "Expected only 1 value for comparison " + comparison, "values");
                    json.Item(column, values[0]);
                break;
                case FilterComparison.NotEqualTo: 
                    AssertArgument(values.Length == 1, "Expected only 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$ne", values[0]));
                break;
                case FilterComparison.GreaterThan: 
                    AssertArgument(values.Length == 1, "Expected only 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$gt", values[0]));
                break;
                case FilterComparison.LessThan: 
                    AssertArgument(values.Length == 1, "Expected only 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$lt", values[0]));
                break;
                case FilterComparison.LessThanOrEqualTo: 
                    AssertArgument(values.Length == 1, "Expected only 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$lte", values[0]));
                break;
                case FilterComparison.ContainsAnyOf: 
                    AssertArgument(values.Length > 0, "Expected at least 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$in", values));
                break;
                case FilterComparison.ContainsNoneOf: 
                    AssertArgument(values.Length > 0, "Expected at least 1 value for comparison " + comparison, "values");
                    json.Item(column, JsonObject.Create("{}").Item("$nin", values));
                break;
            }
            return this;
        }

        public JsonObject ToJson() {
            return json;
        }

        /// <summary>
        /// Throws an ArgumentException naming paramName when the condition is false.
        /// </summary>
        private void AssertArgument(bool condition, string message, string paramName) {
            if (condition == false) { 
                throw new ArgumentException(message, paramName);
            }
        }
    }
}
