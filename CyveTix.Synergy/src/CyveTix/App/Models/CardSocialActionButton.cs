using System.IO;
using System.Windows.Input;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A button in the action row of an entity card (call, e-mail, chat, ...), placed in its grid
    /// cell by Row and Column.
    /// </summary>
    public class CardSocialActionButton
    {
        public string Caption { get; set; }

        public string VisibleCaption => Caption;

        public Stream Icon { get; set; }

        public ICommand Action { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }
    }
}
