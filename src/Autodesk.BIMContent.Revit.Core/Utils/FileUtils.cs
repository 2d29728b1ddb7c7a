/*
 * Helpers for a per-use temp folder: one creates a randomly named folder under the system temp
 * path, one deletes a folder tree depth first, and one opens an embedded resource by its short
 * name.
 */
using System;
using System.IO;
using System.Reflection;

namespace Autodesk.BIMContent.Revit.Core.Utils
{
    internal static class FileUtils
    {
        #region Private Fields

        /// <summary>
        /// {0} takes the short resource name; for example, "a.json" becomes
        /// Autodesk.BIMContent.Revit.Core.Resources.a.json.
        /// </summary>
        private static readonly string resPath = "Autodesk.BIMContent.Revit.Core.Resources.{0}";

        #endregion Private Fields

        #region Public Methods

        public static string CreateTempDirectory()
        {
            var tempDirectory = Path.GetTempPath();
            // GetRandomFileName only produces a name and creates nothing, so the folder is created
            // below.
            var folderName = Path.GetRandomFileName();
            var fullPath = Path.Combine(tempDirectory, folderName);

            if (!Directory.Exists(fullPath))
                Directory.CreateDirectory(fullPath);

            return fullPath;
        }

        /// <summary>
        /// Throws on a null, empty or missing path. It recurses into subfolders first, then removes
        /// the now empty folder non-recursively.
        /// </summary>
        public static void DeleteDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentException("Directory must not be null or empty", nameof(directory));
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException("Directory could not be found: " + directory);

            string[] files = Directory.GetFiles(directory);
            string[] dirs = Directory.GetDirectories(directory);

            foreach (string file in files)
            {
                if (File.Exists(file))
                {
                    // Clearing the attributes lets File.Delete remove read-only files, which it
                    // otherwise refuses.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(directory, false);
        }

        /// <summary>
        /// Returns null when no embedded resource has that name.
        /// </summary>
        public static Stream GetResStream(string resName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format(resPath, resName));
        }


        #endregion Public Methods
    }
}
