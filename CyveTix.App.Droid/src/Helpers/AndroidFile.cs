using System.IO;

namespace CyveTix.App.Droid
{
    public static class AndroidFile
    {
        /// <summary>
        /// The extension without its dot, as written: "pdf" for "report.pdf"; empty when there is
        /// none.
        /// </summary>
        public static string GetFileExtension(string filePath) => Path.GetExtension(filePath)?.TrimStart('.') ?? string.Empty;
    }
}
