/*
 * Holds a holiday's date and text as public fields, not properties.
 */
using System;

namespace TorveDor.Request.HourEntry.DataModels
{
    public class PublicHolidayData
    {
        public DateTime Date;
        public string Description;
    }
}
