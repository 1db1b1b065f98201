/*
 * Resolves file paths inside a fixed per-user folder under roaming application data, creating that
 * folder when it is missing. When the file already exists, the caller's FileExistsAction decides
 * what happens: delete it, pick an unused numbered name, or trim it to its newest lines. Failures
 * inside one action are logged and the path is still returned; any other failure yields an empty
 * string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace Valdanix.DrareVan.Activation
{
    internal static class ApplicationDataUtils
    {
        /// <summary>
        /// Returns String.Empty instead of throwing when something outside the per-action handlers
        /// fails, such as a null fileName or a folder that cannot be created, so callers must check
        /// for an empty result.
        /// </summary>
        internal static string GetFileFullPath(string fileName, FileExistsAction fileExistsAction)
        {
            try
            {
                fileName = PrepareFileName(fileName);
                string appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXSATO TOOLS");
                appDataFolderPath = Path.Combine(appDataFolderPath, "2026");
                if (!Directory.Exists(appDataFolderPath))
                {
                    Directory.CreateDirectory(appDataFolderPath);
                }
                string fullFileName = Path.Combine(appDataFolderPath, fileName);
                if (File.Exists(fullFileName))
                {
                    switch (fileExistsAction)
                    {
                        case FileExistsAction.Delete:
                            // A failed delete is only logged, so the returned path can still point
                            // at the old file.
                            DeleteFile(fullFileName);
                            break;
                        // Deletes first and falls back to a numbered name only if the delete
                        // throws. The first free name wins, e.g. "app.log" becomes "app1.log", or
                        // "app2.log" if that exists too.
                        case FileExistsAction.DeleteOrAddIndex:
                            try
                            {
                                File.Delete(fullFileName);
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("ErrId:6208021ffe8c446fb3da3bb48058d5c6\nUnexpected error occurred", ex, EventLogEntryType.Error);
                                int index = 1;
                                do
                                {
                                    string fileNameWithIndex = Path.GetFileNameWithoutExtension(fileName) + index.ToString() + Path.GetExtension(fileName);
                                    fullFileName = Path.Combine(appDataFolderPath, fileNameWithIndex);
                                    index++;
                                }
                                while (File.Exists(fullFileName));
                            }
                            break;
                        // Keeps the existing file and always picks a numbered name, using the same
                        // scheme as the fallback above.
                        case FileExistsAction.AddIndex:
                            int indexStart = 1;
                            do
                            {
                                string fileNameWithIndex = Path.GetFileNameWithoutExtension(fileName) + indexStart.ToString() + Path.GetExtension(fileName);
                                fullFileName = Path.Combine(appDataFolderPath, fileNameWithIndex);
                                indexStart++;
                            }
                            while (File.Exists(fullFileName));
                            break;
                        case FileExistsAction.RemoveOlderLines:
                            {
                                try
                                {
                                    if (File.Exists(fullFileName))
                                    {
                                        // Trimming starts only above 40000 lines and then keeps
                                        // the last 20000, so a 45000-line file skips 25000 lines
                                        // while a 40000-line file is left as is.
                                        int lowedLimit = 40000;
                                        int upperLimit = 20000;
                                        int numberOfLinesToSkip = 0;

                                        // Counting by streaming means the whole file is loaded
                                        // into memory only when trimming is needed.
                                        int lineCount = File.ReadLines(fullFileName).Count();
                                        if (lineCount > lowedLimit)
                                        {
                                            numberOfLinesToSkip = lineCount - upperLimit;

                                            var allLines = File.ReadAllLines(fullFileName);
                                            File.WriteAllLines(fullFileName, allLines.Skip(numberOfLinesToSkip));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggerInternal.WriteLine("ErrId:e570ee46b-35f4-439f-9d02-383a7a4d7708\nRemove overflow logFile lines error", ex, EventLogEntryType.Error);
                                }
                                break;
                            }
                    }
                }
                // An action value without a case above leaves the existing file untouched and
                // returns its path.
                return fullFileName;
            }
            catch
            {
                ;
            }
            return String.Empty;
        }

        /// <summary>
        /// Removes only angle brackets, e.g. "&lt;app&gt;.log" becomes "app.log"; other characters
        /// that are invalid in paths are kept.
        /// </summary>
        public static string PrepareFileName(string fileName)
        {
            return fileName
                .Replace("<", "")
                .Replace(">", "");
        }

        /// <summary>
        /// Logs and swallows any exception, so the Delete action never sees a failed delete.
        /// </summary>
        public static void DeleteFile(string fullFileName)
        {
            try
            {
                File.Delete(fullFileName);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:71fc135c80374244b39ed01150268003\nUnexpected error occurred", ex, EventLogEntryType.Error);
            }
        }

    }
}
