/*
 * Models a request as the client sees it: four fixed editable properties, a list of further
 * properties, the actions and stages to display, the current stage, and status, type and modifier
 * details. The constructor creates the three lists so a new request starts with empty ones. Reset
 * clears the fixed properties, skipping any that are null, and then every entry in
 * RequestProperties, relying on each property's own Reset.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.DataModels;

namespace TorveDor.Request.Models
{
    public class Request
    {
        /// <summary>
        /// Creates the lists so callers can add entries without first checking for null.
        /// </summary>
        public Request()
        {
            RequestProperties = new List<IRequestProperty>();
            Actions = new List<Action>();
            Stages = new List<Stage>();
        }

        /// <summary>
        /// Not touched by Reset, so a prefilled attachment survives a reset.
        /// </summary>
        public AttachmentData PrefilledAttachment { get; set; }
        public bool IsNew { get; set; }

        public RequestProperty<String> Description { get; set; }
        public RequestProperty<String> RequestRemarks { get; set; }
        public RequestProperty<String> WorkflowRemarks { get; set; }
        public RequestProperty<Boolean> Attachments { get; set; }

        public bool IsCompleted { get; set; }
        public bool IsRejected { get; set; }

        /// <summary>
        /// Properties for Client to display, available for request/workflow code.
        /// </summary>
        public List<IRequestProperty> RequestProperties { get; set; }

        /// <summary>
        /// Actions for Client to display.
        /// </summary>
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Stages for Client to display.
        /// </summary>
        public List<Stage> Stages { get; set; }

        /// <summary>
        /// Current stage
        /// </summary>
        public Stage CurrentStage { get; set; }

        public bool RequestCommentsFreezed { get; set; }
        public Guid RequestId { get; set; }
        public bool UseInCalendar { get; set; }
        public int Modifier { get; set; }
        public string RequestNumber { get; set; }
        public int RequestType { get; set; }
        public string ModifierName { get; set; }
        public int AttachmentCount { get; set; }
        public int SignatureCount { get; set; }
        public bool UseTimestamp { get; set; }
        public bool UseMultiLine { get; set; }
        public string StatusDescription { get; set; }
        public string RequestTypeDescription { get; set; }
        public bool WorkflowCommentsFreezed { get; set; }
        public bool UseInSalesBudget { get; set; }
        public string Modified { get; set; }
        public int StatusId { get; set; }
        public bool AllowChat { get; set; }
        public string ProjectNumber { get; set; }

        public void Reset()
        {
            // Null-conditional calls let any fixed property stay unset without stopping the reset.
            Description?.Reset();
            RequestRemarks?.Reset();
            WorkflowRemarks?.Reset();
            Attachments?.Reset();

            // No null checks here: a null RequestProperties list or a null entry throws
            // NullReferenceException.
            foreach (var property in RequestProperties)
            {
                property.Reset();
            }
        }
    }
}
