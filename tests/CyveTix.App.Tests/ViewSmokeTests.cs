/*
 * Constructs every XAML-backed view in the framework assembly after a test app has started, so its
 * resources and container are in place. Views are found by reflection: concrete, non-generic
 * Element types with a XamlFilePathAttribute and a public parameterless constructor. Failures are
 * collected instead of stopping at the first one. A single run therefore lists every view that
 * fails, with its exception type and the first line of its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xunit;

namespace CyveTix.App.Tests;

/// <summary>
/// Every XAML view of the framework can be built with the app's resources in place.
/// </summary>
[Collection("IoC")]
public class ViewSmokeTests
{
    [Fact]
    public void EveryXamlViewBuilds()
    {
        Forms.Init(new Android.App.Activity(), null);
        Xamarin.Essentials.Host.DataFolder.Location = Path.Combine(Path.GetTempPath(), "cyvetix-app-tests-" + Guid.NewGuid());
        _ = new TestApp(new TestSetup());

        var views = typeof(CalvetroApplication).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(Element).IsAssignableFrom(t)
                        && t.GetCustomAttributes().Any(a => a.GetType().Name == "XamlFilePathAttribute")
                        && t.GetConstructor(Type.EmptyTypes) != null)
            .ToList();

        var failures = new List<string>();
        foreach (var type in views)
        {
            try
            {
                Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                var inner = ex.InnerException;
                // Only the first line of the message is kept, so each failure fits on one line of
                // the report.
                failures.Add($"{type.FullName}: {inner?.GetType().Name}: {inner?.Message.Split('\n')[0]}");
            }
        }

        // The count check keeps a filter that finds nothing from passing the failure check with an
        // empty list.
        Assert.True(views.Count > 20, "views found: " + views.Count);
        Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
    }
}
