/*
 * Wraps a Problem for display in a list cell by copying its id, code and description into string
 * properties. Each setter raises a change notification only when the text really changes, and the
 * source object stays reachable through BrowserItem.
 */
using System;
using CyveTix.App.Controls;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ProblemBrowserCellModel : BaseCellModel<ProblemBrowserCell>
    {
        public Problem BrowserItem;
        private string _value;
        private string _browserDescription;
        private string _browserCode;

        public ProblemBrowserCellModel(Problem problem)
        {
            // The whole Problem is kept, so a handler can get more than the three copied strings.
            BrowserItem = problem;

            Value = problem.ProblemId;
            BrowserCode = problem.ProblemCode;
            BrowserDescription = problem.ProblemDescription;
        }

        /// <summary>
        /// The "new" modifier hides a base class member named Value, so code holding this model
        /// typed as the base class reads that member, not this one.
        /// </summary>
        public new string Value
        {
            get => _value;
            set
            {
                // The ordinal comparison skips the notification when the text is unchanged,
                // including when both are null.
                if (string.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public string BrowserDescription
        {
            get => _browserDescription;
            set
            {
                if (string.Equals(_browserDescription, value, StringComparison.Ordinal)) return;
                _browserDescription = value;
                OnPropertyChanged();
            }
        }

        public string BrowserCode
        {
            get => _browserCode;
            set
            {
                if (string.Equals(_browserCode, value, StringComparison.Ordinal)) return;
                _browserCode = value;
                OnPropertyChanged();
            }
        }
    }
}
