/*
 * Gives each menu entry a fixed number, grouped by area. Separators take 97 to 106 and Survey
 * comes after them at 107.
 */
namespace CyveTix.Models
{
    // Do NOT remove or change the ids of existing menu items.
    public enum MenuItemIdentifier
    {
        // Overview
        Timeline = 1,
        Groups = 2,
        Chat = 3,
        Workflow = 4,
        Nearby = 5,
        Calendar = 6,

        // Employee
        Timeoff = 7,
        ExpenseClaim = 8,

        // Commercial
        Accounts = 9,
        Contacts = 10,
        Employees = 11,
        Request = 12,

        // Miscelaneous
        Documents = 13,
        Notes = 14,
        Project = 15,
        Opportunities = 16,
        Reports = 17,
        Items = 18,

        // Ess
        SickLeave = 19,
        Payroll = 20,
        Dossier = 21,
        HourEntry = 22,
        OverdueHours = 23,

        // Separators
        Sep1 = 97,
        Sep2 = 98,
        Sep3 = 99,
        Sep4 = 100,
        Sep5 = 101,
        Sep6 = 102,
        Sep7 = 103,
        Sep8 = 104,
        Sep9 = 105,
        Sep10 = 106,
        /// <summary>
        /// Survey takes 107, the next value after Sep10, and not the free value 24.
        /// </summary>
        Survey = 107
    }
}
