/*
 * Represents one node of a configuration hierarchy. The nullable ParentID links it upward, and
 * nullable Guids optionally link it to a job header, serial number and service activity.
 * NumberChildren and HasConfiguration are stored values, not computed from other nodes.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVConfigurationNode
    {
        public SVConfigurationNode()
        { }

        public Guid ID { get; set; }
        public Guid? ParentID { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public Guid? JobHeaderID { get; set; }
        public Guid? SerialNumberID { get; set; }
        public Guid? ServiceActivityID { get; set; }
        public string ConfigurationCode { get; set; }
        public int NumberChildren { get; set; }
        public bool HasConfiguration { get; set; }
        public int Tree { get; set; }
        public int Branch { get; set; }
    }
}
