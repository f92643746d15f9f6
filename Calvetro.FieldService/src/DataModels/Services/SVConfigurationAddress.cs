/*
 * Plain address record for a configuration: a Guid identifier plus city, post code and first
 * address line, all settable.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVConfigurationAddress
    {
        public SVConfigurationAddress()
        { }

        public Guid ID { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string AddressLine1 { get; set; }
    }
}
