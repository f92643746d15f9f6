#pragma warning disable 1591

namespace ObvoDex.Droid
{
	/// <summary>
	///  The ids of this app's Android resources (Resources/).
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int icon = 2131230720;

			// aapt resource value: 0x7f080001
			public const int iconlarge = 2131230721;

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
