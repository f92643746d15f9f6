/*
 * Describes one free field: the column name it maps to, its description text, and whether it is
 * read-only.
 */
using Calvetro.FieldService.Models;


namespace Calvetro.FieldService.DataModels.Services
{
    public class SVFreeFieldDescription
    {
        public string ColumnName { get; set; }

        public bool ReadOnly { get; set; }

        public string Description { get; set; }
    }
}
