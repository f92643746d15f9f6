/*
 * Builds the request for a browser lookup on one property: a batch size fixed at 20, the session
 * id, the property name, the data strings of the property's dependency parents, and the search
 * text as a search column.
 */
using System.Collections.Generic;

namespace CyveTix.Synergy.DataModels
{
    public class BrowserPost
    {
		public BrowserPost(IEntityProperty property, int sessionId, string search)
		{
			BatchSize = 20;
			SessionID = sessionId;
			PropertyName = property.Name;
			LeadingFieldsValues = GetLeadingFieldsValues(property);
			SearchColumns = GetSearchColumns(search, property);
		}

		/// <summary>
		/// Collects each dependency parent's ToDataString value in list order, giving an empty list
		/// when there are no parents.
		/// </summary>
		List<string> GetLeadingFieldsValues(IEntityProperty property)
		{
			var values = new List<string>();

			if (property != null && property.DependencyParents.Count > 0)
			{
				foreach (var parent in property.DependencyParents)
				{
					values.Add(parent.ToDataString());
				}
			}

			return values;
		}

		public int BatchSize { get; }
		public List<string> LeadingFieldsValues { get; set; }
		public List<string> SearchColumns { get; set; }
		public string PropertyName { get; set; }
		public int SessionID { get; set; }

		/// <summary>
		/// Gives zero or one entry: the search text, untrimmed, when it has any non-whitespace
		/// character. The prop argument is not read.
		/// </summary>
		List<string> GetSearchColumns(string search, IEntityProperty prop)
		{
			var searchColumns = new List<string>();

			if (!string.IsNullOrWhiteSpace(search))
			{
				searchColumns.Add(search);
			}

			return searchColumns;
		}
	}
}
