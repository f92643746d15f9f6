/*
 * Formats a ZALREZOToDoItem into the display strings for a small to-do cell. It builds the request
 * line from the id and description, the activity, start and end times in HH:mm, an address
 * assembled from free fields, and the quantity as hours:minutes. Everything is computed once in
 * the constructor from the item, so assigning Item afterwards does not refresh the other strings.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using System;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ZALREZOToDoCellModel : BaseCellModel<ZALREZOToDoSmallCell, ZALREZOToDoSmallCell>
    {

        private ZALREZOToDoItem _item;

        public ZALREZOToDoItem Item
        {
            get { return _item; }
            set
            {
                if (Equals(_item, value))
                { return; }

                _item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        private string _request;

        public string Request
        {
            get { return _request; }
            set
            {
                if (string.Equals(_request, value, StringComparison.Ordinal))
                { return; }

                _request = value;
                OnPropertyChanged(nameof(Request));
            }
        }

        private string _activity;

        public string Activity
        {
            get { return _activity; }
            set
            {
                if (string.Equals(_activity, value, StringComparison.Ordinal))
                { return; }

                _activity = value;
                OnPropertyChanged(nameof(Activity));
            }
        }

        private string _quantity;

        public string Quantity
        {
            get { return _quantity; }
            set
            {
                if (string.Equals(_quantity,value,StringComparison.Ordinal))
                { return; }

                _quantity = value;
                OnPropertyChanged(nameof(Quantity));
            }
        }

        private string _startTime;

        public string StartTime
        {
            get { return _startTime; }
            set
            {
                if (string.Equals(_startTime,value,StringComparison.Ordinal))
                { return; }

                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        /// <summary>
        /// Backing field for EndTime, used under this name.
        /// </summary>
        private string _endTieme;

        public string EndTime
        {
            get { return _endTieme; }
            set
            {
                if (string.Equals(_endTieme, value, StringComparison.Ordinal))
                { return; }

                _endTieme = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        private string _address;

        public string Address
        {
            get { return _address; }
            set
            {
                if (string.Equals(_address,value,StringComparison.Ordinal))
                { return; }

                _address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        public ZALREZOToDoCellModel(ZALREZOToDoItem item)
        {
            Item = item;
            // The id and description are joined by one space; a null part becomes empty text
            // inside the interpolation.
            Request = $"{item.RequestHID} {item.RequestDescription}";
            Activity = item.ActivityDescription;
            // "HH" is the 24-hour clock, so 2:05 PM shows as "14:05".
            StartTime = item.StartDate.ToString("HH:mm");
            EndTime = item.EndDate.ToString("HH:mm");
            // Free field 5, then a comma, then fields 11 and 6 separated by a space. Empty fields
            // still leave their separators, so three empty fields give ", ".
            Address = $"{item.RequestTextFreeField5}, {item.RequestTextFreeField11} {item.RequestTextFreeField6}";
            // Quantity is read as decimal hours, and both casts truncate. For example, 1.75 gives
            // 1 hour and 0.75 × 60 = 45 minutes, so "01:45". With 2.999, the minutes truncate to
            // 59, giving "02:59". Hours of 100 or more print with three digits.
            int Hours = (int)item.Quantity;
            int Minutes = (int)((item.Quantity - (int)item.Quantity) * 60);
            Quantity = $"{Hours.ToString("00")}:{Minutes.ToString("00")}";
        }
    }
}
