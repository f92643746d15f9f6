namespace CyveTix.Synergy.DataModels
{
    public class SelectionValue
    {
		public string Value { get; set; } // this is the selection value
		public string Description { get; set; } // this is the description
		public string TermId { get; set; } // this is a termid to get a description in case the description is empty
		/// <summary>
		/// Text shown in selection lists: "value - description" when they differ, otherwise just
		/// the description.
		/// </summary>
		public string TranslatedDescription
		{
			get
			{
				if (Value.Equals(Description))
				{
					if (string.IsNullOrEmpty(TermId))
					{
						// A single space instead of an empty string when both value and
						// description are blank.
						return string.IsNullOrWhiteSpace(Description) ? " " : Description ?? "";
					}

					// When we filter on values on a realtime browser, TermId was not resolved earlier.
					// This property will then return the Synergy Value, which we satisfied with so far because sufficiently fast.

					return Description ?? "";
				}

				return $"{Value} - {Description}";
			}
		}
	}
}
