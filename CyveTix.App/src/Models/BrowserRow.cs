namespace CyveTix.App.Models
{
    /// <summary>
    /// One row of a browser (a server-side lookup list): the value that is stored and the texts
    /// that are shown.
    /// </summary>
    public class BrowserRow
    {
        public string Value { get; set; }

        public string DisplayValue { get; set; }

        public string DisplayDescription { get; set; }
    }
}
