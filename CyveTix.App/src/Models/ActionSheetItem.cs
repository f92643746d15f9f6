/*
 * Immutable data for one action sheet button: an identifier, a caption, an optional icon stream
 * and an optional parameter. Only visibility can change after construction.
 */
using System.IO;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A button of an action sheet.
    /// </summary>
    public class ActionSheetItem
    {
        public ActionSheetItem(string identifier, string caption, Stream icon = null, object parameter = null)
        {
            Identifier = identifier;
            Caption = caption;
            Icon = icon;
            Parameter = parameter;
        }

        public string Identifier { get; }

        public string Caption { get; }

        public Stream Icon { get; }

        public object Parameter { get; }

        /// <summary>
        /// Defaults to true and is the only settable member.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }
}
