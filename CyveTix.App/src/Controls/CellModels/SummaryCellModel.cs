/*
 * An immutable cell model holding an id, a description and a count, built either from a
 * SummaryModel or from separate values; its get-only properties never change after construction.
 */
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.CellModels
{
    public class SummaryCellModel : BaseCellModel<SummaryCell>
    {
        public SummaryCellModel(SummaryModel model)
        {
            Id = model.Id;
            Description = model.Description;
            Count = model.Count;
        }

        /// <summary>
        /// Id is typed as object, so any key type can be stored, and nothing here checks it.
        /// </summary>
        public SummaryCellModel(object id, string description, int count)
        {
            Id = id;
            Description = description;
            Count = count;
        }

        public object Id { get; }
        public string Description { get; }
        public int Count { get; }
    }
}
