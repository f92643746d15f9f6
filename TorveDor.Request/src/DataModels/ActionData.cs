/*
 * One entry of RequestData.Actions, pairing an action name with its caption.
 */
namespace TorveDor.Request.DataModels
{
    public class ActionData
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }
}
