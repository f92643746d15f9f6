using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveTix.Synergy.Interfaces;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// The tests share one device: the Android stand-in keeps the notifications, the hub's templates
    /// and the started activities in statics, so the tests run one at a time on a data folder of
    /// their own.
    /// </summary>
    [CollectionDefinition("Device")]
    public class DeviceCollection
    {
        [ModuleInitializer]
        internal static void UseOwnDataFolder() =>
            Android.App.Instrumentation.DataDirectory = Path.Combine(Path.GetTempPath(), "cyvetix-droid-tests-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// An application info that answers the properties it is given; nothing else is asked of it.
    /// </summary>
    public class ApplicationInfoProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public static IApplicationInfo Create(params (string Name, object Value)[] properties)
        {
            var info = DispatchProxy.Create<IApplicationInfo, ApplicationInfoProxy>();
            foreach (var (name, value) in properties)
            {
                ((ApplicationInfoProxy)(object)info)._properties[name] = value;
            }
            return info;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name.StartsWith("get_") && _properties.TryGetValue(targetMethod.Name.Substring(4), out var value)
                ? value
                : throw new NotSupportedException(targetMethod.Name);
    }
}
