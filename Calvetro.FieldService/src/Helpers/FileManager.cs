/*
 * Extension helpers that resolve file and folder names against the local application data folder,
 * optionally under one subfolder, and then check, create, open or write files there. SaveFile goes
 * through CreateFile, which builds the same path that FileExists checks, so a file saved with a
 * name and subfolder is found again with that same pair.
 */
using System;
using System.IO;

namespace Calvetro.FieldService.Helpers
{
    public static class FileManager
    {
        public static bool FileExists(this string fileName, string subFolder)
        {
            var pathToHolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // A null or empty subfolder means the file sits directly in the application data
            // folder.
            if (!string.IsNullOrEmpty(subFolder))
            {
                pathToHolder = Path.Combine(pathToHolder, subFolder);
            }
            
            var filePath = Path.Combine(pathToHolder, fileName);
            if (File.Exists(filePath))
            {
                return true;
            }

            return false;
        }

        public static bool FolderExists(this string subFolder)
        {
            var pathToHolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!string.IsNullOrEmpty(subFolder))
            {
                pathToHolder = Path.Combine(pathToHolder, subFolder);
            }
            
            if (Directory.Exists(pathToHolder))
            {
                return true;
            }

            return false;
        }

        public static void CreateFolder(this string folderName)
        {
            var pathToHolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Returns early if the folder already exists; an empty name falls through and creates
            // nothing.
            if (FolderExists(folderName))
            {
                return;
            }

            if (!string.IsNullOrEmpty(folderName))
            {
                pathToHolder = Path.Combine(pathToHolder, folderName);
                // CreateDirectory also creates any missing parent folders in a nested name such as
                // "a/b".
                Directory.CreateDirectory(pathToHolder); 
            }
        }

        public static FileStream CreateFile(this string filename, string subFolder)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!string.IsNullOrEmpty(subFolder))
            {
                path = Path.Combine(path, subFolder);
            }

            // If filename is an absolute path, Path.Combine returns it unchanged and the folder
            // part is ignored.
            filename = Path.Combine(path, filename);

            // File.Create overwrites an existing file and throws if the subfolder does not exist,
            // so call CreateFolder first; the caller must dispose the returned stream.
            return File.Create(filename);
        }

        public static FileStream OpenFile(this string filename)
        {
            // Unlike the other helpers, the name is used as given and is not resolved against the
            // application data folder.
            return File.OpenRead(filename);
        }

        public static void SaveFile(this byte[] image, string fileName, string subFolder)
        {
            // The using block disposes the stream, so the file is closed even if Write throws.
            using (var stream = fileName.CreateFile(subFolder))
            {
                stream.Write(image, 0, image.Length);
            }
        }
    }
}
