/*
 * Holds one filter value by name, base type name and untyped value.
 */
namespace CyveTix.Online.Models
{
	public class FilterSettingProperty
	{
		public string Name { get; set; }

		public string BaseType { get; set; }

		public object Value { get; set; }
	}
}
