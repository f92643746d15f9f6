/*
 * Holds a main card, a material line and an IsNew flag as plain settable properties.
 */
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.ViewModels
{
    public class MaterialLineParameter
    {
        public MainCard MainCard { get; set; }
        public MaterialLine MaterialLine { get; set; }
        public bool IsNew { get; set; }
    }
}
