/*
 * Fetches the hour overview for one resource and one date as a list of ZALREZOToDoItem, with an
 * isNext flag passed through.
 */
using System;
using System.Collections.Generic;
using CyveTix.Repositories;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using System.Threading.Tasks;

namespace Calvetro.FieldService.Repositories
{
    public interface IZALREZOOverviewRepository : IBaseRepository
    {
        Task<List<ZALREZOToDoItem>> GetHourOverview(int resourceID, DateTime date, bool isNext);
    }
}
