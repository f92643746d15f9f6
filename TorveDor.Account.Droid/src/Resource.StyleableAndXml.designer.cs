#pragma warning disable 1591

namespace TorveDor.Account.Droid {
	
	
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f100000
			public static int chart_palettes_dark_selected = 2131755008;
			
			// aapt resource value: 0x7f100001
			public static int chart_palettes_default_dark = 2131755009;
			
			// aapt resource value: 0x7f100002
			public static int chart_palettes_default_light = 2131755010;
			
			// aapt resource value: 0x7f100003
			public static int chart_palettes_light_selected = 2131755011;
			
			// aapt resource value: 0x7f100004
			public static int image_share_filepaths = 2131755012;
			
			// aapt resource value: 0x7f100005
			public static int standalone_badge = 2131755013;
			
			// aapt resource value: 0x7f100006
			public static int standalone_badge_gravity_bottom_end = 2131755014;
			
			// aapt resource value: 0x7f100007
			public static int standalone_badge_gravity_bottom_start = 2131755015;
			
			// aapt resource value: 0x7f100008
			public static int standalone_badge_gravity_top_start = 2131755016;
			
			// aapt resource value: 0x7f100009
			public static int standalone_badge_offset = 2131755017;
			
			// aapt resource value: 0x7f10000a
			public static int xamarin_essentials_fileprovider_file_paths = 2131755018;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
