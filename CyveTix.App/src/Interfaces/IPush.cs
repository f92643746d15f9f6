/*
 * Registers for push notifications with the user id, company id, social identity and social
 * groups.
 */
using System.Collections.Generic;

namespace CyveTix.App.Interfaces
{
    public interface IPush
    {
        void RegisterPush(
            int userId,
            string companyId,
            string socialIdentity,
            IEnumerable<string> socialGroups);
    }
}
