using System.Collections;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// One condition of a filter: a field, an operator ("IN", "NOT IN", "contains",
	/// "startswith", "endswith"), its values, and the conjunction between the values.
	/// </summary>
	public class FilterItem
	{
		private FilterType field;
		private string op;
		private ArrayList values;
		private string conjunction;

		public FilterItem(FilterType field, string op, ArrayList values, string conjunction)
		{
			this.field = field;
			this.op = op;
			this.values = (values != null) ? values : new ArrayList();
			this.conjunction = conjunction;
		}

		public FilterItem(FilterType field, string op, ArrayList values) : this(field, op, values, "OR")
		{
		}

		public FilterType GetFilterType()
		{
			return field;
		}

		public string GetOperator()
		{
			return op;
		}

		public ArrayList GetValues()
		{
			return values;
		}

		public string GetConjunction()
		{
			return conjunction;
		}
	}
}
