#pragma warning disable 1591

namespace Calvetro.Synergy.Droid {
    
    
    public partial class Resource {
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f080000
            public const int exactlogo = 2131230720;

            // aapt resource value: 0x7f080001
            public const int ic_lightning_white = 2131230721;

            // aapt resource value: 0x7f080002
            public const int ic_lightning_white_chat = 2131230722;

            // aapt resource value: 0x7f080003
            public const int mobilebit = 2131230723;

            // aapt resource value: 0x7f080004
            public const int mobileicon = 2131230724;

            // aapt resource value: 0x7f080005
            public const int notificationicon = 2131230725;

            // aapt resource value: 0x7f080006
            public const int synergy_gray = 2131230726;

            // aapt resource value: 0x7f080007
            public const int synergy_gray_chat = 2131230727;
            
            private Drawable() {
            }
        }
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
