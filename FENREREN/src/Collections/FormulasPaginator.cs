/*
 * Fetches one page of conversion formulas for a PageIterable consumer through CollectionManager,
 * which stores each returned formula by Id before this callback runs.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.Collections {
	internal class FormulasPaginator : PageIterable<ConversionFormula>
	{
		public FormulasPaginator ()
		{
			
		}

		/// <summary>
		/// GetPaginatedData
		/// </summary>
		/// <param name="itemsPerPage">Items per page.</param>
		/// <param name="last">Last visible entry.</param>
		public void GetPaginatedData(int itemsPerPage, string last, Action<List<ConversionFormula>, string, FENRERENError> callback)
		{	
			// last is passed through unchanged, and the manager's next-page token and error come
			// back as received.
			CollectionManager.Instance.GetAllConversionFormulas(itemsPerPage, last, (List<ConversionFormula> formulaData, string nextPage, FENRERENError error) => {			
				if(callback != null)
					callback(formulaData, nextPage, error);
			});
			
		}
	}
}
