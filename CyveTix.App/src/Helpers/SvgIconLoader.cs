using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Opens embedded SVG icons by their manifest resource name. The one-argument form looks in
    /// this assembly first and then in every loaded assembly; the typed form looks in the assembly
    /// of the given type. A name that nothing embeds gives null.
    /// </summary>
    public static class SvgIconLoader
    {
        public static Stream GetStream(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }

            var stream = typeof(SvgIconLoader).Assembly.GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                return stream;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                stream = Open(assembly, resourceName);
                if (stream != null)
                {
                    return stream;
                }
            }

            return null;
        }

        public static Stream GetStream(Type type, string resourceName)
        {
            if (type == null || string.IsNullOrEmpty(resourceName))
            {
                return GetStream(resourceName);
            }

            return Open(type.Assembly, resourceName) ?? GetStream(resourceName);
        }

        private static Stream Open(Assembly assembly, string resourceName)
        {
            try
            {
                return assembly.GetManifestResourceStream(resourceName);
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }
}
