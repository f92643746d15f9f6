/*
 * Break item that pairs an optional resource number with an hour type string.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class ZALREZOSVBreakItem
    {
        public int? Resource
        {
            get; set;
        }
        public string HourType
        {
            get; set;
        }
    }
}
