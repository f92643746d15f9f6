/*
 * Looks up a resource's company number, a string of the same type that GetBreakItem takes together
 * with the resource id.
 */
using CyveTix.Repositories;
using System.Threading.Tasks;

namespace Calvetro.FieldService.Repositories
{
    public interface IZALREZOBreakRepository : IBaseRepository
    {
        Task<string> GetBreakItem(int resourceID, string companyNr);
        Task<string> GetCompanyNr(int resourceID);
        
    }
}
