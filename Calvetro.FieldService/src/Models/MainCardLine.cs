/*
 * Common base for hour and material lines on a main card. It holds the line and planning ids, an
 * optional LineReference, item code and unit, quantity, amount, an optional unit price and the
 * IsMainLine flag. Status and LastUpdated come from BaseModel.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class MainCardLine : BaseModel
    {
        public Guid Id { get; set; }

        public Guid PlanningId { get; set; }

        public Guid? LineReference { get; set; }

        public string Description { get; set; }

        public bool IsFractionAllowedItem { get; set; }

        public string ItemCode { get; set; }

        public string ItemUnit { get; set; }

        public double Quantity { get; set; }

        public string LongDescription { get; set; }

        public double Amount { get; set; }

        public double? UnitPrice { get; set; }

        /// <summary>
        /// MainCard sets this for hour lines: true when LineReference is missing or equals Id.
        /// </summary>
        public bool IsMainLine { get; set; }

        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign JobHeader.
        /// </summary>
        public string JobHeader { get; internal set; }

        public MainCardLine()
        {
        }
    }
}
