/*
 * Minimal job header record that carries only its Guid identifier.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVJobHeader
    {
        public SVJobHeader()
        { }

        public Guid ID { get; set; }
    }
}
