using System.Collections.Generic;
using TorveDor.Request.Models;

namespace TorveDor.Request.Helpers
{
    /// <summary>
    /// Checks on the fields of a request that must be filled before an action runs.
    /// </summary>
    public static class RequestTools
    {
        /// <summary>
        /// True for a field the user must fill and can fill, that holds no value.
        /// </summary>
        public static bool RequestPropertyIsEmptyMandatory(IRequestProperty property)
        {
            return property != null && property.IsMandatory && !property.IsReadOnly && !property.HasNoRights && IsEmpty(property);
        }

        /// <summary>
        /// The empty fields that block the next step; forRejection checks the fields that a
        /// rejection needs instead of the ones a normal step needs.
        /// </summary>
        public static List<IRequestProperty> GetEmptyMandatoryFields(Models.Request request, bool forRejection = true)
        {
            var result = new List<IRequestProperty>();
            if (request == null)
            {
                return result;
            }

            var properties = new List<IRequestProperty> { request.Description, request.RequestRemarks, request.WorkflowRemarks };
            properties.AddRange(request.RequestProperties);

            foreach (var property in properties)
            {
                if (property == null || result.Contains(property) || property.IsReadOnly || property.HasNoRights)
                {
                    continue;
                }

                var mandatory = forRejection ? property.IsMandatoryForRejection : property.IsMandatory;
                if (mandatory && IsEmpty(property))
                {
                    result.Add(property);
                }
            }

            return result;
        }

        public static int CountEmptyMandatoryFields(Models.Request request, bool forRejection)
        {
            return GetEmptyMandatoryFields(request, forRejection).Count;
        }

        private static bool IsEmpty(IRequestProperty property)
        {
            return property.RawValue == null || string.IsNullOrWhiteSpace(property.RawValue.ToString()) || property.IsEmpty();
        }
    }
}
