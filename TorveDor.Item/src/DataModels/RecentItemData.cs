/*
 * Holds one recently visited item row: code, description and visit date.
 */
using System;

namespace TorveDor.Item.DataModels
{
    public class RecentItemData
    {
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public DateTime DateVisited { get; set; }
    }
}
