#pragma warning disable 1591

namespace TorveDor.Document.Droid {
	
	
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f120000
			public static int chart_palettes_dark_selected = 2131755008;
			
			// aapt resource value: 0x7f120001
			public static int chart_palettes_default_dark = 2131755009;
			
			// aapt resource value: 0x7f120002
			public static int chart_palettes_default_light = 2131755010;
			
			// aapt resource value: 0x7f120003
			public static int chart_palettes_light_selected = 2131755011;
			
			// aapt resource value: 0x7f120004
			public static int image_share_filepaths = 2131755012;
			
			// aapt resource value: 0x7f120005
			public static int standalone_badge = 2131755013;
			
			// aapt resource value: 0x7f120006
			public static int standalone_badge_gravity_bottom_end = 2131755014;
			
			// aapt resource value: 0x7f120007
			public static int standalone_badge_gravity_bottom_start = 2131755015;
			
			// aapt resource value: 0x7f120008
			public static int standalone_badge_gravity_top_start = 2131755016;
			
			// aapt resource value: 0x7f120009
			public static int standalone_badge_offset = 2131755017;
			
			// aapt resource value: 0x7f12000a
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
