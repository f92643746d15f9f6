/*
 * Callbacks a process flow view uses to open one employee by id or to show grouped lists of other
 * actor cells.
 */
using System.Collections.Generic;
using CyveTix.Helpers.Collections;
using TorveDor.Request.Controls.Cells.CellModels;

namespace TorveDor.Request.Controls.ViewModels
{
    public interface IProcessFlowActions
    {
        void NavigateToEmployee(int employeeId);

        void ShowOtherPeopleList(List<GroupingCollection<ActorCellModel>> otherPeople);
    }
}
