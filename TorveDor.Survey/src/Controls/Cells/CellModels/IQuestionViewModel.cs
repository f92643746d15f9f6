/*
 * Contract for view models that take in a set of items to cache.
 */
using TorveDor.Survey.Models;
using System.Collections.Generic;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public interface IQuestionViewModel
    {
        void CacheItems(IEnumerable<Item> data);
    }
}
