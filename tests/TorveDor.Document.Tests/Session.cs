using System;
using System.Collections.Generic;
using System.Reflection;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;

namespace TorveDor.Document.Tests;

/// <summary>
/// The logged-in session as the repositories read it: the user and the server's version; any
/// other member of IApplicationInfo reads as its default.
/// </summary>
public class Session : DispatchProxy
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public static IApplicationInfo For(int resourceId, double serverVersion)
    {
        var info = Create<IApplicationInfo, Session>();
        var session = (Session)(object)info;
        session._values["get_UserInfo"] = new UserInfo { ResourceId = resourceId };
        session._values["get_ServerInfo"] = new ServerInfo { ServerVersion = serverVersion };
        session._values["get_ServerVersion"] = serverVersion;
        return info;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (_values.TryGetValue(targetMethod.Name, out var value))
            return value;
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }
}
