using System;

namespace Calvetro.FieldService.Models
{
    /// <summary>
    /// Shared base for models that carry a last update time and a status.
    /// </summary>
    public class BaseModel
    {
        public BaseModel()
        {
        }

        /// <summary>
        /// Gets or sets the time of the last update.
        /// </summary>
        public DateTime? LastUpdated { get; set; }

        public Status Status { get; set; }
    }
}
