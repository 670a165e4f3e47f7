/*
 * A named item with a count, used for a SKU's asset and currency entries.
 */
namespace FENREREN.InAppPurchase
{
	public class Product
	{
		public Product (string name, int count)
		{
			Name = name;
			Count = count;
		}

		public string Name { get; internal set; }

		public int Count { get; internal set; }

		public override string ToString()
		{
			return string.Format ("[Product: \n\t\t\tName={0}, \n\t\t\tCount={1}]", Name, Count);
		}
	}
}
