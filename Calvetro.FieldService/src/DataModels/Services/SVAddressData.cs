/*
 * Service-side address shape used as the Address property of the configuration, request and
 * service activity models. Any field may be absent, including the nullable ID.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVAddressData
    {
        public Guid? ID { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
    }
}
