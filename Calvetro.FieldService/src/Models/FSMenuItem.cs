/*
 * Menu entry that implements IMenuItem, with caption, icon stream, term id, ordering and selection
 * state.
 */
using System.IO;
using CyveTix.App.Controls.CellModels;
using CyveTix.App.Models;
using Calvetro.FieldService.Controls.CellModels;

namespace Calvetro.FieldService.Models
{
    public sealed class FSMenuItem : IMenuItem
    {
        public FSMenuItem()
        {
            // Each item gets its own MenuFSOptionsCellModel here. Menu has no setter, so this
            // instance can never be replaced.
            Menu = new MenuFSOptionsCellModel();
        }

        public string Identifier { get; set; }

        public Stream IconSource { get; set; }

        public IMenuCellModel Menu { get; }

        /// <summary>
        /// Starts as true, so an item shows in the edit menu unless a caller sets this to false.
        /// </summary>
        public bool ShowInEditMenu { get; set; } = true;

        public int Order { get; set; }

        public int DefaultOrder { get; set; }

        public bool Selected { get; set; }

        public string Caption { get; set; }

        public int MenuItemIdentifier { get; set; }

        public string TermId { get; set; }
    }
}
