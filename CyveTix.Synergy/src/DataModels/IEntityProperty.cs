/*
 * Describes one field of an entity as forms and lookups see it: its name, caption and type, its
 * value, the text shown when it is browsed, its selectable values, and whether it is mandatory,
 * read-only or hidden by rights. Properties link to each other through RelatedProperty and the
 * parent and child dependency lists, and IsDirty and Reset track changes.
 */
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Repositories;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CyveTix.Synergy.DataModels
{
    public interface IEntityProperty
    {
        string Name { get; set; }
        string Caption { get; set; }
        DataType DataType { get; set; }
        string DataTypeString { get; set; }
        string Entity { get; set; }
        bool IsDuration { get; set; }
        string BrowserDisplayValue { get; set; }
        string BrowserDisplayDescription { get; set; }
        List<SelectionValue> SelectionValues { get; set; }
        IEntityProperty RelatedProperty { get; set; }
        bool IsMandatoryForRejection { get; set; }
        bool IsMandatory { get; set; }
        bool IsReadOnly { get; set; }
        bool HasNoRights { get; set; }
        bool IsBrowseable { get; set; }
        List<string> ResultColumns { get; set; }
        List<string> LeadingFields { get; set; }
        List<IEntityProperty> DependencyChildren { get; set; }
        List<IEntityProperty> DependencyParents { get; set; }

        bool IsEmpty();

        object RawValue { get; }
        string ToDataString();

        /// <summary>
        /// The display value and its description are set together, as one pair for
        /// BrowserDisplayValue and BrowserDisplayDescription.
        /// </summary>
        void SetInitialBrowserValue(string browserDisplayValue, string browserDisplayDescription);
        void Reset();
        bool IsDirty();
    }


}
