/*
 * Abstract base for entity descriptors. Subclasses must supply EntityName. The URL, its parameter,
 * the parameter type and the minimum server version can be overridden, and default to empty
 * strings, object and null.
 */
using System;

namespace CyveTix.App.Models
{
    public abstract class CalvetroEntity : ICalvetroEntity
    {

        #region Public properties
        public abstract string EntityName
        {
            get;
        }

        public virtual string Url => "";
        public virtual string UrlParameter => "";

        public virtual Type UrlParameterType => typeof(object);
        #endregion 
        public virtual double? MinimumServerVersion => null;

        public CardConfiguration CardConfiguration
        {
            get;
            set;
        }
    }
}
