/*
 * Holds the result of a browser query: a session id, column descriptions under ColumnInfo.results
 * and rows under Rows.results, where each row carries its values as one string. The types only
 * carry data and do no checking of their own.
 */
using System.Collections.Generic;

namespace CyveTix.App.DataModels
{
	public class BrowserResultData
	{
		public int SessionID { get; set; }
		public BrowserColumnInfoData ColumnInfo { get; set; }
		public BrowserRowData Rows { get; set; }
	}

	public class BrowserColumnInfoData
	{
		public List<BrowserColumnResultData> results { get; set; }
	}

	public class BrowserColumnResultData
	{
		public string SelectionValues { get; set; }
		public string BaseName { get; set; }
		public string Name { get; set; }
		public string DataType { get; set; }
		public bool IsQuickSearch { get; set; }
		public bool IsSearchable { get; set; }
		public bool IsVisible { get; set; }
	}

	public class BrowserRowData
	{
		public List<BrowserRowResultData> results { get; set; }
	}

	public class BrowserRowResultData
	{
		public string Values { get; set; }
	}
}
