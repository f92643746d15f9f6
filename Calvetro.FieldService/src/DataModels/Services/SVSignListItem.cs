/*
 * Flat row for one sign list entry, combining activity, job detail, request and configuration data
 * as plain values.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{

    public class SVSignListItem
    {
        public string Division { set; get; }
        public Guid ActivityID { set; get; }
        public Guid JobDetailID { set; get; }
        public Guid? RequestID { set; get; }
        public Guid? LineReference { set; get; }
        public string ActivityDescription { set; get; }
        public string RequestDescription { set; get; }
        public string Engineer { set; get; }
        public bool IsMe { set; get; }
        public DateTime StartDate { set; get; }
        public DateTime EndDate { set; get; }
        public string RequestColor { set; get; }
        public string ConfigurationHeader { set; get; }
        public string SerialNumber { set; get; }
        public string Configuration { set; get; }
        public string ConfigurationLocation { set; get; }
        /// <summary>
        /// The configuration address is flattened into strings, including its ID, instead of
        /// nesting an SVAddressData, so a Guid address ID has to be turned into text when filling
        /// it.
        /// </summary>
        public string ConfigurationAddress { set; get; }
        public string ConfigurationAddressID { set; get; }
        public string ConfigurationCity { set; get; }
        public string ConfigurationPostalCode { set; get; }
    }
}
