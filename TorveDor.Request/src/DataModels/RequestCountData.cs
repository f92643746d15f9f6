/*
 * Holds a single integer Count value.
 */
namespace TorveDor.Request.DataModels
{
    public class RequestCountData
    {
        public int Count { get; set; }
    }
}
