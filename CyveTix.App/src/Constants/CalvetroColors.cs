/*
 * Holds the app's fixed palette as static read-only Xamarin.Forms colors, built once when the
 * class is first touched and shared by every reader, such as the styles in CommonStyles. Most
 * values come from hex strings, where eight digits put alpha first and six digits give an opaque
 * color; a few neutrals use RGB bytes instead. Some entries reuse earlier ones, so the order of
 * declarations matters.
 */
using Xamarin.Forms;

namespace CyveTix.App.Constants
{
    public static class CalvetroColors
    {
        /// <summary>
        /// Alpha 0x33 makes this a translucent tint of the same hue that CrimsonLight uses at full
        /// alpha.
        /// </summary>
        public static readonly Color CrimsonSuperLight = Color.FromHex("#33E39494");
        public static readonly Color CrimsonLight = Color.FromHex("#FFE39494");
        public static readonly Color CrimsonMedium = Color.FromHex("#C40140");
        public static readonly Color CrimsonDark = Color.FromHex("#5C1212");

        /// <summary>
        /// Alpha 0x32 is 50 of 255, about 19.6 percent opacity over pure black, which the name
        /// rounds to twenty percent.
        /// </summary>
        public static readonly Color TwentyPercentBlack = Color.FromHex("#32000000");

        public static readonly Color BlueSuperLight = Color.FromHex("#FFCFE3F0");
        public static readonly Color BlueMedium = Color.FromHex("#FF1174B5");
        public static readonly Color BlueDark = Color.FromHex("#FF0A4369");

        public static readonly Color GreenMedium = Color.FromHex("#FF008A3C");

        public static readonly Color EvdetraGreenLight = Color.FromHex("#1EE494");
        public static readonly Color EvdetraGreenMedium = Color.FromHex("#009999");
        public static readonly Color EvdetraGreenDark = Color.FromHex("#006666");

        /// <summary>
        /// FromRgb takes channel values from 0 to 255 and yields full opacity; this near-white sits
        /// two steps per channel below NeutralSuperLight.
        /// </summary>
        public static readonly Color NeutralNotQuiteWhite = Color.FromRgb(240, 240, 240);
        public static readonly Color NeutralSuperLight = Color.FromRgb(242, 242, 242);
        public static readonly Color NeutralLight = Color.FromRgb(211, 211, 211);
        public static readonly Color NeutralMedium = Color.FromHex("#BDB5C2");
        public static readonly Color NeutralDark = Color.FromHex("#666666");
        public static readonly Color NeutralSuperDark = Color.FromHex("#655472");

        /// <summary>
        /// Static fields are initialized top to bottom, so BlueMedium must stay declared above this
        /// line; moved below it, TextLink would copy the unset default value instead of the blue.
        /// </summary>
        public static readonly Color TextLink = BlueMedium;
        public static readonly Color PageTitle = Color.FromHex("#7b6c86");
        public static readonly Color MenuTitle = Color.FromHex("#240B36");
        public static readonly Color PageSubtitle = Color.FromHex("#7b6c86");
        /// <summary>
        /// FromHex also accepts the digits without a leading #; this holds the same value as Orange
        /// below, but as a separate literal, so editing one leaves the other unchanged.
        /// </summary>
        public static readonly Color Yellow = Color.FromHex("F79F24");

        /// <summary>
        /// The transparent entries differ mainly by alpha: the dark ones tint black or the
        /// MenuTitle color, and the light ones tint white.
        /// </summary>
        public static readonly Color TransparentSuperDark = Color.FromHex("#D2000000");
        public static readonly Color TransparentDark = Color.FromHex("#80240B36");
        public static readonly Color TransparentMedium = Color.FromHex("#41240B36");
        public static readonly Color TransparentLight = Color.FromHex("#E5FFFFFF");
        public static readonly Color TransparentSuperLight = Color.FromHex("#48FFFFFF");

        // UWP on Windows has a white background for the xaml page (can't be changed at the moment)
        public static readonly Color PageBackground = Device.RuntimePlatform == "UWP" ? Color.White : NeutralNotQuiteWhite;

        public static readonly Color Orange = Color.FromHex("#F79F24");
        public static readonly Color LightOrange = Color.FromHex("FFFEF9F4");

        /// <summary>
        /// Attachment colors are opaque six-digit values, one per file kind, with AttachmentDefault
        /// as a separate entry.
        /// </summary>
        public static readonly Color AttachmentExcel = Color.FromHex("#46A937");
        public static readonly Color AttachmentWord = Color.FromHex("#446CB3");
        public static readonly Color AttachmentPowerPoint = Color.FromHex("#EF4836");
        public static readonly Color AttachmentText = Color.FromHex("#3498DB");
        public static readonly Color AttachmentZip = Color.FromHex("#F89406");
        public static readonly Color AttachmentAcrobat = Color.FromHex("#E1141D");
        public static readonly Color AttachmentPicture = Color.FromHex("#D2527F");
        public static readonly Color AttachmentDefault = Color.FromHex("#663399");
        public static readonly Color AttachmentCode = Color.FromHex("#1ABC9C");

        /// <summary>
        /// RequestTypeAppointment and RequestTypeExpense repeat the AttachmentPicture and
        /// AttachmentExcel values as separate literals, so changing one group does not change the
        /// other.
        /// </summary>
        public static readonly Color RequestTypeTimeOff = Color.FromHex("#16A085");
        public static readonly Color RequestTypeSickLeave = Color.FromHex("#AE0F16");
        public static readonly Color RequestTypeAppointment = Color.FromHex("#D2527F");
        public static readonly Color RequestTypeExpense = Color.FromHex("#46A937");
        public static readonly Color RequestTypeOpportunity = Color.FromHex("#F89406");

        public static readonly Color DocumentSalary = Color.FromHex("9C27B0");
    }
}
