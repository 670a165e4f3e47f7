/*
 * Fetches a data source one page at a time. Each MoveNext asks the iterable for up to itemsPerPage
 * items starting after the `last` cursor, stores the page, and reads the next cursor from the
 * returned next-page link. When there is no link, or the link has no `last` value, `end` is set.
 * After that, MoveNext reports NO_MORE_ITEMS_ERROR instead of fetching.
 */
using System;
using System.Collections.Generic;
using FENREREN.Lib.HttpUtility;

namespace FENREREN.Core
{
	public class PageIterator<T>
	{
		public int itemsPerPage { get; private set; }

		private PageIterable<T> iterable;
		private List<List<T>> _items;
		internal string last;
		internal bool end;

		internal PageIterator (int count,PageIterable<T> iterable)
		{
			this.iterable = iterable;
			_items = new List<List<T>> ();
			itemsPerPage = count;
			end = false;
			last = string.Empty;
		}

		public void MoveNext (Action<List<T>,FENRERENError> callback)
		{
			if (!end) {
				iterable.GetPaginatedData (itemsPerPage,last, (eventData, nextPage, error) => {
					if (error == null) {
						_items.Add (eventData);

						if (!string.IsNullOrEmpty (nextPage)) { 						
							// Only the query part after '?' is parsed. For example,
							// "/items?last=abc&count=10" sets last to "abc". With no '?', IndexOf
							// gives -1, so the whole string is parsed.
							var paginatedResultLast = HttpUtility.ParseQueryString (nextPage.Substring (nextPage.IndexOf ("?") + 1)).Get ("last");
							if (string.IsNullOrEmpty (paginatedResultLast)) {
								end = true;
							} else {
								last = paginatedResultLast;
							}
						} else {
							end = true;
						}
					}

      				if(callback != null){
						callback(eventData, error);
					}
				});
			} else {
				if(callback != null){
					callback(null, FENRERENError.NO_MORE_ITEMS_ERROR);
				}
			}
		}

		/// <summary>
		/// Gets the current list.
		/// </summary>
		/// <value>The current set of items on this list</value>
		public List<T> Current {
			get {
				// Once end is true, this throws even though the final page was already stored in
				// _items.
				if (!end && _items.Count > 0) {
					return _items [_items.Count - 1];
				}
				throw new InvalidOperationException();
			}
		}
	}
}
