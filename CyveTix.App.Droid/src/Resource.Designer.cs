#pragma warning disable 1591

namespace CyveTix.App.Droid
{
	/// <summary>
	///  The ids of this library's Android resources (Resources/).
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int DarkMap = 2131230720;

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
