using System;
using System.Collections.Generic;

namespace FENREREN.Gachas
{
    /// <summary>
    /// What a gacha input costs: the currency name and the amount, read from the "price" object
    /// {"name": .., "count": ..}. A null object gives a null name and a count of 0.
    /// </summary>
    public class GachaInputPrice
    {
        internal GachaInputPrice(Dictionary<string, object> price)
        {
            if (price != null)
            {
                Name = price["name"] as string;
                Count = Convert.ToInt32(price["count"]);
            }
        }

        public string Name { get; private set; }

        public int Count { get; private set; }
    }
}
