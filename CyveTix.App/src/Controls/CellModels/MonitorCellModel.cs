/*
 * Wraps one MonitorItem for a MonitorCell in a collection, copying the translated caption and the
 * icon into its own properties when constructed. The caption comes from Translator, using the
 * item's TermId and Caption; the icon is the item's own Stream object, so both share one read
 * position. Selection is tracked only through SetSelected, which drives HighlightVisible and
 * starts false.
 */
using System.IO;
using System.Runtime.CompilerServices;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using Xamarin.Forms;

namespace CyveTix.App.Controls.CellModels
{
    public class MonitorCellModel : BaseCollectionCellModel<CellViews.MonitorCell, CellViews.MonitorCell>
    {
        MonitorItem item;
        public MonitorItem Item
        {
            get => item;
            private set => item = value;
        }

        string caption;
        Stream icon;
        bool highlightVisible;

        public MonitorCellModel(MonitorItem monitorItem)
        {
            Item = monitorItem;
            Caption = Translator.Translate(monitorItem.TermId, monitorItem.Caption);
            Icon = monitorItem.Icon;
            Item = monitorItem;
            SetSelected(false);
        }

        public void SetSelected(bool selected)
        {
            HighlightVisible = selected;
        }

        public string Caption
        {
            get => caption;
            private set => caption = value;
        }

        public Stream Icon
        {
            get => icon;
            private set => icon = value;
        }

        public bool HighlightVisible
        {
            get => highlightVisible;
            private set => highlightVisible = value;
        }
    }
}
