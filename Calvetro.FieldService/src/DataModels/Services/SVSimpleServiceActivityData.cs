/*
 * Minimal service activity payload holding only its ID and status text.
 */
using System;
namespace Calvetro.FieldService.DataModels.Services
{

    public class SVSimpleServiceActivityData
    {
        public Guid ID { set; get; }
        public string Status { set; get; }
    }
}
