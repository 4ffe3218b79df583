using System;
using System.Collections;
using System.Data;
using System.Reflection;

namespace IBM.Data.Tools.Utilities.Common
{
	public class ListConverter
	{
		/// <summary>
		/// The list as a DataSet: one table, a row an item, a column for each public property of the items
		/// that takes no index.
		/// </summary>
		public static DataSet ToDataSet(IList list)
		{
			if (list == null)
				return null;
			DataSet dataSet = new DataSet();
			DataTable table = dataSet.Tables.Add("LIST");
			PropertyInfo[] properties = null;
			foreach (object item in list)
			{
				// The columns come from the first item's type. A later item of an unrelated type
				// makes GetValue throw. An empty list gives a table with no columns and no rows.
				if (properties == null)
				{
					properties = Array.FindAll(item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance),
						property => property.GetIndexParameters().Length == 0);
					foreach (PropertyInfo property in properties)
						table.Columns.Add(property.Name, typeof(string));
				}
				DataRow row = table.NewRow();
				foreach (PropertyInfo property in properties)
				{
					object value = property.GetValue(item, null);
					// Every column is a string; a null property value becomes DBNull.
					row[property.Name] = (value != null) ? value.ToString() : (object)DBNull.Value;
				}
				table.Rows.Add(row);
			}
			return dataSet;
		}
	}
}
