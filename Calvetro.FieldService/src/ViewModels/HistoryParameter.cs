/*
 * Carries a main card and an IsRelated flag together as one parameter value.
 */
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.ViewModels
{
    public struct HistoryParameter
    {
        public MainCard MainCard { get; set; }
        public bool IsRelated { get; set; }
    }
}
