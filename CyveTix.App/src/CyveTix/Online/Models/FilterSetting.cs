/*
 * Holds a sorting choice, its direction and the selected filter values for a list.
 */
using System.Collections.Generic;

namespace CyveTix.Online.Models
{
	public class FilterSetting
	{
		public int SelectedSorting { get; set; }

		public bool SortingDescending { get; set; }

		public List<FilterSettingProperty> SelectedFilterValues { get; set; }
	}
}
