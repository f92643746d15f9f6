/*
 * Where a request stage stands in its flow, including the rejected and completed ends.
 */
namespace TorveDor.Request.Helpers
{
    public enum RequestStageStatus
    {
        Past,
        Current,
        Future,
        Rejected,
        Completed
    }
}
