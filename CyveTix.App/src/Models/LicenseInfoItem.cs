/*
 * Plain record of one third-party component: name, version, license type and license link. The
 * constructor sets them in that order, and all four stay settable afterwards.
 */
namespace CyveTix.App.Models
{
    public class LicenseInfoItem
    {
        public LicenseInfoItem(string name, string version, string type, string link)
        {
            this.Name = name;
            this.Version = version;
            this.Type = type;
            this.Link = link;
        }

        public string Name
        {
            get; set;
        }
        public string Version
        {
            get; set;
        }
        public string Type
        {
            get; set;
        }
        public string Link
        {
            get; set;
        }
    }
}
