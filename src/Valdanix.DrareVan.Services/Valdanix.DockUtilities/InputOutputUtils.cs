using System.IO;

namespace Valdanix.DockUtilities
{
    public static class InputOutputUtils
    {
        /// <summary>
        /// The Dock's folder for downloads and its log, ending in a path separator.
        /// </summary>
        public static string GetTemporaryPath()
        {
            return Path.Combine(Path.GetTempPath(), "IXSATO Dock") + Path.DirectorySeparatorChar;
        }

        public static bool FileExists(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            if (FileExists(path))
                File.Delete(path);
        }
    }
}
