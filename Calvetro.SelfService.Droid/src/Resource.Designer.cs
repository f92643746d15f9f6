#pragma warning disable 1591

namespace Calvetro.SelfService.Droid
{
	/// <summary>
	///  The ids of this app's Android resources (Resources/).
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int calvetro_notification_icon_large = 2131230720;

			// aapt resource value: 0x7f080001
			public const int calvetro_notification_icon_status = 2131230721;

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
