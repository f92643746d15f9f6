/*
 * Maps a MenuType to a translated label and to an SVG icon stream. It compares the enum's names as
 * strings, so several names can share one label.
 */
using System.IO;
using CyveTix.App.Constants;
using CyveTix.Helpers;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// The name and icon under which a menu style is offered in the settings.
    /// </summary>
    public static class MenuTypeHelper
    {
        public static string GetMenuTypeName(MenuType menuType)
        {
            // Pairs of names get the same label; a name not listed here is shown as the bare enum
            // name, without translation.
            switch (menuType.ToString())
            {
                case "FlyOut":
                case "SideTab":
                    return Translator.TranslateToDo("Side menu");
                case "Tabbed":
                case "Bottom":
                    return Translator.TranslateToDo("Tabs at the bottom");
                case "SingleTab":
                    return Translator.TranslateToDo("Single tab");
                case "Top":
                case "Horizontal":
                    return Translator.TranslateToDo("Tabs at the top");
                case "Vertical":
                    return Translator.TranslateToDo("Vertical menu");
                case "Springboard":
                case "Extended":
                    return Translator.TranslateToDo("Tiles");
                case "Grouped":
                    return Translator.TranslateToDo("Grouped tiles");
                default:
                    return menuType.ToString();
            }
        }

        public static Stream GetMenuTypeIcon(MenuType menuType)
        {
            // Only the side-menu styles, FlyOut and SideTab, get the hamburger icon; every other
            // style gets the more-menu icon.
            return SvgIconLoader.GetStream(menuType.ToString() == "FlyOut" || menuType.ToString() == "SideTab" ? CoreIcons.Hamburger : CoreIcons.MenuMore);
        }
    }
}
