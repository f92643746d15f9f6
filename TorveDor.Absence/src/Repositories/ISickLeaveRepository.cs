/*
 * Declares async access to sick-leave absence items, as one initial list and one next list of
 * AbsenceItem.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Absence.Models;

namespace TorveDor.Absence.Repositories
{
  public interface ISickLeaveRepository : IBaseRepository
  {
    Task<List<AbsenceItem>> GetSickLeaveList();

    Task<List<AbsenceItem>> GetNextSickLeaveList();
  }
}
