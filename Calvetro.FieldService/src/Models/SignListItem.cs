/*
 * Row in the list of jobs to sign. It is built either from a database to-do item joined with its
 * main card, or from a service list item with CopyFrom. The database constructor takes dates,
 * engineer, color and configuration header from the to-do item, takes the rest from the main card,
 * and turns the card's string ids into Guids.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class SignListItem
    {
        public SignListItem()
        {
        }

        /// <summary>
        /// main.ServiceActivityID and main.JobHeaderID must hold Guid text, because new Guid throws
        /// ArgumentNullException on null and FormatException on bad text. RequestID is optional:
        /// for null or "" it stays null and is not parsed.
        /// </summary>
        public SignListItem(DBTodoItem item, DBMainCard main)
        {
            Division = main.Division;
            ActivityID = new Guid(main.ServiceActivityID);
            JobDetailID = item.JobDetailID;
            if(!string.IsNullOrEmpty(main.RequestID))
                RequestID = new Guid(main.RequestID);

            LineReference = main.LineReference;
            ActivityDescription = main.ActivityTypeDescription;
            RequestDescription = main.RequestDescription;
            Engineer = item.Engineer;
            // On this path IsMe is always true.
            IsMe = true;
            StartDate = item.StartDate;
            EndDate = item.EndDate;
            RequestColor = item.RequestColor;
            // SerialNumber, Configuration, ConfigurationAddressID, ConfigurationCity and
            // ConfigurationPostalCode are not set by this constructor.
            ConfigurationHeader = item.ConfigurationHeader;
            ConfigurationAddress = main.ConfigurationAddress;
            ConfigurationLocation = main.ConfigurationLocation;
            JobHeaderID = new Guid(main.JobHeaderID);
        }

        public SignListItem(SVSignListItem item)
        {
            this.CopyFrom(item);
        
        }

        /// <summary>
        /// No constructor in this class sets MainCard, so a caller must assign it.
        /// </summary>
        public MainCard MainCard { get; set; }

        public string Division { get; set; }

        public Guid ActivityID { get; set; }

        public Guid JobDetailID { get; set; }

        public Guid JobHeaderID { get; set; }

        public Guid? RequestID { get; set; }

        public Guid? LineReference { get; set; }

        public string ActivityDescription { get; set; }

        public string RequestDescription { get; set; }

        public string Engineer { get; set; }

        public bool IsMe { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string RequestColor { get; set; }

        public string ConfigurationHeader { get; set; }

        public string SerialNumber { get; set; }

        public string Configuration { get; set; }

        public string ConfigurationLocation { get; set; }

        public string ConfigurationAddress { get; set; }

        public string ConfigurationAddressID { get; set; }

        public string ConfigurationCity { get; set; }

        public string ConfigurationPostalCode { get; set; }
    }
}
