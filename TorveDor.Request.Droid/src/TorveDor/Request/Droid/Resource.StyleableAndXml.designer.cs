#pragma warning disable 1591

namespace TorveDor.Request.Droid {
    public partial class Resource {
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }
        
        public partial class Xml {
            
            public static int chart_palettes_dark_selected = 2131755008;
            
            public static int chart_palettes_default_dark = 2131755009;
            
            public static int chart_palettes_default_light = 2131755010;
            
            public static int chart_palettes_light_selected = 2131755011;
            
            public static int image_share_filepaths = 2131755012;
            
            public static int standalone_badge = 2131755013;
            
            public static int standalone_badge_gravity_bottom_end = 2131755014;
            
            public static int standalone_badge_gravity_bottom_start = 2131755015;
            
            public static int standalone_badge_gravity_top_start = 2131755016;
            
            public static int standalone_badge_offset = 2131755017;
            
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
