/*
 * Base type carrying one string EntityValue, which the account and document info models inherit.
 */
namespace TorveDor.Social.DataModels
{
    public class EntityInfoBase
    {
        public string EntityValue { get; set; }
    }
}
