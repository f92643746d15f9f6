namespace TorveDor.Survey.Models
{
    /// <summary>
    /// An item that an item question can be answered with.
    /// </summary>
    public class Item
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
