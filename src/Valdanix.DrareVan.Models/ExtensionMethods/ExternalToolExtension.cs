using Valdanix.DrareVan.Models.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valdanix.DrareVan.Models.ExtensionMethods
{
    public static class ExternalToolExtension
    {
        public static bool IsValrizoVELRIVIAExternalInstalled()
        {
            return IsExternalToolInstalled(ExternalTool.ValrizoToolsForRevit, DockConstant.CurrentRevitVersion);
        }

        // Holixa is the later name of the Valrizo tool
        public static bool IsHolixaVELRIVIAExternalInstalled() => IsValrizoVELRIVIAExternalInstalled();

        public static bool IsExternalToolInstalled(ExternalTool name, string currentRevitVersion)
        {
            bool installed = false;

            switch (name)
            {
                case ExternalTool.ValrizoToolsForRevit:
                    try
                    {
                        // Get all top directories
                        string topDirPath = @"C:\ProgramData\Autodesk\ApplicationPlugins";
                        string keyword = "Valrizo";
                        string[] valrizoDirs = Directory.GetDirectories(topDirPath)
                          .Where(dir => dir.ToLower().Contains(keyword.ToLower())
                            && dir.ToLower().EndsWith(".bundle")).ToArray();

                        if (valrizoDirs.Count() == 1)
                        {
                            // We got only one ApplicationPlugins directory that looks like a Valrizo Bundle
                            // Search for addin files and then look at their path to check if they are placed in a correct folders

                            // Find all .addin files in the directory and its subdirectories
                            List<string> filePaths = Directory.GetFiles(valrizoDirs.FirstOrDefault(), "*.addin", SearchOption.AllDirectories).ToList();

                            // Take names of all folders of each file and place them in one list
                            List<string> folderNames = new List<string>();
                            filePaths.ForEach(dir =>
                            {
                                folderNames.AddRange(dir.Split('\\').ToList());
                            });

                            // Check whether current Revit version is included into the list of folder names
                            if (folderNames.Any(folder => folder == currentRevitVersion))
                            {
                                installed = true;
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // This exception occurs when the program does not have sufficient permissions to access a directory or file.
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // This exception occurs when the specified directory does not exist.
                    }
                    catch (Exception)
                    {
                        // Any other exception is ignored as well.
                    }
                    break;
                default:
                    break;
            }

            return installed;
        }

    }

}
