/*
 * Declares async time-off queries: an initial and a next list of AbsenceItem, a balance, and a
 * duration computed from start and end dates and times.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Absence.Models;

namespace TorveDor.Absence.Repositories
{
  public interface ITimeOffRepository : IBaseRepository
  {
    Task<List<AbsenceItem>> GetTimeOffList();

    Task<List<AbsenceItem>> GetNextTimeOffList();

    Task<TimeOffBalance> GetTimeOffBalance();

    Task<TimeOffDuration> GetTimeOffDuration(DateTime startDate, DateTime endDate, DateTime startTime, DateTime endTime);
  }
}
