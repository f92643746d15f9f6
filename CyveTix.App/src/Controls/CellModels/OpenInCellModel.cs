using System.IO;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Interfaces;

namespace CyveTix.App.Controls.CellModels
{
    /// <summary>
    /// A row of the open-in screen: one handler that can take the shared file.
    /// </summary>
    public class OpenInCellModel : BaseCellModel<OpenInCell>
    {
        public OpenInCellModel(string caption, IOpenInHandler handler)
        {
            Caption = caption;
            Handler = handler;
        }

        public string Caption { get; }

        public IOpenInHandler Handler { get; }

        public Stream Icon => Handler?.Icon;
    }
}
