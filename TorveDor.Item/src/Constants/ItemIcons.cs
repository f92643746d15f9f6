/*
 * Holds the dotted resource name string for the item icon asset.
 */
namespace TorveDor.Item.Constants
{
    public static class ItemIcons
    {
        public static string Item = "TorveDor.Item.Assets.Icons.Item.svg";
    }
}
