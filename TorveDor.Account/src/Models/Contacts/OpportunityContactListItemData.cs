/*
 * Carries one contact row linked to an opportunity as plain settable properties, with no
 * validation or behavior.
 */
using System;

namespace TorveDor.Account.Models.Contacts
{
    public class OpportunityContactListItemData
    {
        public Guid ContactID { get; set; }
        public string PersonID { get; set; }        
        public string ContactFullName { get; set; }        
        public string RoleDescription { get; set; }       
        public bool MainContact { get; set; }  
    }
}
