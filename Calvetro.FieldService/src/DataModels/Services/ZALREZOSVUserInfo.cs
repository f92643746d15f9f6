/*
 * User info that pairs an integer resource ID with a division string.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class ZALREZOSVUserInfo
    {
        public int ResID { get; set; }

        public string Division { get; set; }

    }
}
