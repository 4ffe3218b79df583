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
			// A null value list becomes an empty one, so HasCondition returns false for it.
			this.values = (values != null) ? values : new ArrayList();
			this.conjunction = conjunction;
		}

		/// <summary>
		/// Values join with "OR" unless a conjunction is given.
		/// </summary>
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

		/// <summary>
		/// True for a value that is empty, or only a blank where blankIsEmpty, once its surrounding double
		/// quotes are removed: such a value adds nothing to a query's condition.
		/// </summary>
		public static bool IsEmptyValue(string value, bool blankIsEmpty)
		{
			// A null value throws a NullReferenceException. A lone '"' both starts and ends the
			// value, so it counts as empty.
			if (value.Length != 0 && value[0] == '"' && value[value.Length - 1] == '"')
			{
				value = (value.Length > 1) ? value.Substring(1, value.Length - 2) : "";
			}
			// Only a single blank counts as empty when blankIsEmpty is set; two blanks do not.
			return value.Length == 0 || (blankIsEmpty && value == " ");
		}

		/// <summary>
		/// True when the item adds a condition to a query: it has an operator and a value that is not empty.
		/// </summary>
		public bool HasCondition(bool blankIsEmpty)
		{
			if (op == null)
			{
				return false;
			}
			// Each value is cast to string, so a non-string element throws an
			// InvalidCastException. The first value that is not empty decides, and the rest are
			// not checked.
			foreach (string value in values)
			{
				if (!IsEmptyValue(value, blankIsEmpty))
				{
					return true;
				}
			}
			return false;
		}
	}
}
