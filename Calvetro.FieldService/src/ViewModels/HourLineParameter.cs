/*
 * Bundles a main card, an hour line and an IsNew flag into one parameter object.
 */
using Calvetro.FieldService.Models;
using System.Net.NetworkInformation;
using CyveTix.DataSources;

namespace Calvetro.FieldService.ViewModels
{
    public class HourLineParameter
    {
        public MainCard mainCard { get; set; }
        public HourLine hourLine { get; set; }
        public bool IsNew { get; set; }
    }
}
