/*
 * Supplies the translated label for a cell shown when nothing is planned.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Survey.Controls.CellViews;

namespace TorveDor.Survey.Controls.CellModels
{
    public class NothingPlannedCellModel : BaseCellModel<NothingPlannedCell>
    {       
        public string NothingPlannedLabel {
            get
            {
                // Translated on each read from a key and default text rather than cached.
                return Translator.Translate("41855", "Nothing planned");
            }
        }

        public NothingPlannedCellModel()
        {
        }
    }
}
