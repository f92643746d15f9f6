/*
 * Newtonsoft.Json contract resolver that writes null string properties as empty strings.
 * CreateProperties builds one JsonProperty for each public property the type reports. It gives
 * each one a NullToEmptyStringValueProvider, which reads by reflection and swaps null for "" only
 * when the property is declared as string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Calvetro.FieldService.Repositories
{
    public class NullToEmptyStringResolver : DefaultContractResolver
    {
        /// <summary>
        /// Type.GetProperties() returns only public properties, so fields and non-public members
        /// are not part of the contract. Each property still goes through the base CreateProperty,
        /// and only its value provider is replaced.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization) =>
            type.GetProperties().Select(p =>
            {
                var jp = base.CreateProperty(p, memberSerialization);
                jp.ValueProvider = new NullToEmptyStringValueProvider(p);
                return jp;
            }).ToList();
    }

    public class NullToEmptyStringValueProvider : IValueProvider
    {
        PropertyInfo _MemberInfo;
        public NullToEmptyStringValueProvider(PropertyInfo memberInfo)
        {
            _MemberInfo = memberInfo;
        }

        public object GetValue(object target)
        {
            object result = _MemberInfo.GetValue(target);
            // The check uses the declared type. A string property holding null gives "", while an
            // object-typed property holding a null or a string value is returned unchanged.
            if (_MemberInfo.PropertyType == typeof(string) && result == null)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Writes pass the value through unchanged, so reading JSON does not turn "" back into
        /// null.
        /// </summary>
        public void SetValue(object target, object value)
        {
            _MemberInfo.SetValue(target, value);
        }
    }
}
