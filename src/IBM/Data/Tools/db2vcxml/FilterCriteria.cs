using System.Collections;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// A list of filter items joined by one conjunction ("AND" or "OR"), and whether
	/// the system schemas are left out.
	/// </summary>
	public class FilterCriteria
	{
		private ArrayList items = new ArrayList();
		private string conjunction;
		private bool excludeSystemSchemas;

		public FilterCriteria(string conjunction, bool excludeSystemSchemas)
		{
			this.conjunction = conjunction;
			this.excludeSystemSchemas = excludeSystemSchemas;
		}

		public FilterCriteria() : this("AND", false)
		{
		}

		public void Add(FilterItem item)
		{
			items.Add(item);
		}

		public ArrayList GetItems()
		{
			return items;
		}

		public string GetConjunction()
		{
			return conjunction;
		}

		public bool ExcludeSystemSchemas()
		{
			return excludeSystemSchemas;
		}
	}
}
