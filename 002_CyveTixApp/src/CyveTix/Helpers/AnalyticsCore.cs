using System;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;
using DryIoc;

namespace CyveTix.Helpers
{
    /// <summary>
    /// Static entry to the registered IAnalytics service. Calls made before the container exists,
    /// or without a registered service, are dropped.
    /// </summary>
    public class AnalyticsCore
    {
        private static IAnalytics Service => IoC.Container?.Resolve<IAnalytics>(IfUnresolved.ReturnDefault);

        public static void SendScreen(string screenName)
        {
            Service?.SendScreen(screenName);
        }

        public static void SendEvent(string category, string action, string label = null, long value = 0)
        {
            Service?.SendEvent(category, action, label, value);
        }

        public static void SendException(Exception exception, string className, string methodName, string label = null)
        {
            Service?.SendException(exception, className, methodName, label);
        }

        public static void SendException(Exception exception, string methodName, string fileName, int lineNumber, string label = null)
        {
            Service?.SendException(exception, methodName, fileName, lineNumber, label);
        }
    }
}
