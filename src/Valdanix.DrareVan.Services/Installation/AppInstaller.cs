using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ac.Products;
using Prism.Events;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.MsiAppInstaller;
using Valdanix.MsiAppInstaller.Models;

namespace Valdanix.DrareVan.Services.Installation
{
    /// <summary>
    /// Installs the downloaded apps of products into the Dock's tools folder and registers them.
    /// </summary>
    public class AppInstaller : IAppInstaller
    {
        #region Fields

        private IEventAggregator _eventAggregator;
        private RegistryController _registryController;

        #endregion

        public AppInstaller(IEventAggregator eventAggregator, RegistryController registryController)
        {
            _eventAggregator = eventAggregator;
            _registryController = registryController;
        }

        #region IAppInstaller

        public List<AppModel> InstallProduct(ProductModel product)
        {
            return InstallMultipleProducts(new List<ProductModel> { product });
        }

        public List<AppModel> InstallMultipleProducts(List<ProductModel> products)
        {
            return Install(products, false);
        }

        public List<AppModel> InstallProductUpdate(ProductModel product)
        {
            return InstallMultipleProductUpdates(new List<ProductModel> { product });
        }

        public List<AppModel> InstallMultipleProductUpdates(List<ProductModel> products)
        {
            return Install(products, true);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Registers an installed app with the product and the product groups it belongs to.
        /// </summary>
        public void RegisterInstalledApp(AppModel app, ProductModel product)
        {
            _registryController.CreateUpdateAppRegistryValues(app, product?.Name, product?.ProductGroups?.Select(g => g.Name).ToList());
        }

        /// <summary>
        /// For a tool installed with its own Revit add-in manifest (.addin) and no Package.dtx: finds the manifest under
        /// the app's install folder and writes beside the tool's assembly the AppId.txt and Package.dtx the Dock reads.
        /// </summary>
        public void GenerateMissingFilesForUnsupportedTool(AppModel app, out string toolFile)
        {
            toolFile = null;
            try
            {
                var folder = string.IsNullOrWhiteSpace(app.InstallPathFinal) ? Path.GetDirectoryName(app.AssemblyLocation ?? string.Empty) : app.InstallPathFinal;
                if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                {
                    LoggerInternal.WriteLine($"ErrId:4f8a2d61-b93e-4c07-a5d2-1e7c6f0b9a38\nInstall folder of {app} not found: {folder}");
                    return;
                }

                toolFile = Directory.GetFiles(folder, "*.addin", SearchOption.AllDirectories).FirstOrDefault();
                if (toolFile == null)
                {
                    LoggerInternal.WriteLine($"ErrId:a1c6e03b-72d4-4f9e-8b15-3d9f2a7c6e40\nNo add-in manifest of {app} in {folder}");
                    return;
                }

                var assembly = GetValueFromXml(toolFile, "Assembly").Replace(".\\", "");
                var assemblyFolder = Path.GetDirectoryName(Path.Combine(Path.GetDirectoryName(toolFile), assembly));
                var revitVersion = string.IsNullOrWhiteSpace(app.RevitVersion) ? AppInstallConstants.CurrentRevitVersion : app.RevitVersion;
                Version.TryParse(app.Version, out var version);

                var component = new Component
                {
                    Definition = new Definition { Id = app.Guid, Name = app.Name, VersionMajor = int.Parse(revitVersion.Substring(revitVersion.Length - 2)) },
                    VersionMinor = version?.Minor ?? 0,
                    VersionBuild = Math.Max(version?.Build ?? 0, 0),
                    Parameters = new List<Parameter>
                    {
                        new Parameter { Name = "AppGuid", Value = app.Guid },
                        new Parameter { Name = "AppShortName", Value = app.AppShortName },
                        new Parameter { Name = "Status", Value = app.Status },
                        new Parameter { Name = "RibbonTabName", Value = app.RevitToolbarTabName },
                        new Parameter { Name = "AppCommercialType", Value = app.AppCommerceType.ToString() }
                    }
                };
                var package = new Package();
                package.Components.Add(component);

                File.WriteAllText(Path.Combine(assemblyFolder, "AppId.txt"), app.Guid);
                using (var stream = File.Create(Path.Combine(assemblyFolder, Package.FileName)))
                {
                    new XmlSerializer(typeof(Package)).Serialize(stream, package);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:d8e14b2a-6f3c-4a71-9c05-b2e7f1a4d963" + "\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Text of the first element of that name in an XML file (such as Assembly or FullClassName in a Revit .addin); empty when absent.
        /// </summary>
        public string GetValueFromXml(string file, string key)
        {
            try
            {
                return XDocument.Load(file).Descendants(key).FirstOrDefault()?.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:36b0f5c8-d2a9-4e17-8f63-a4c1e9b7d052" + "\nUnexpected error occurred", ex);
            }
            return string.Empty;
        }

        #endregion

        #region Private methods

        private List<AppModel> Install(List<ProductModel> products, bool isUpdate)
        {
            var installedApps = new List<AppModel>();
            try
            {
                foreach (var product in products.Where(p => p != null))
                {
                    foreach (var app in product.GetSingleApps())
                    {
                        if (app == null || string.IsNullOrWhiteSpace(app.AppInstallerLocation) || !File.Exists(app.AppInstallerLocation)
                            || installedApps.Any(x => x.Guid == app.Guid))
                        {
                            continue;
                        }

                        if (!InstallApp(app))
                        {
                            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                            {
                                Message = string.Format(MuiHelper.TranslateText("messageAppInstallFailed", "Could not install {0}."), app.Name)
                            });
                            return null;
                        }

                        if (!isUpdate)
                            app.CreateRevitToolbar = true;
                        app.Uninstall = false;
                        RegisterInstalledApp(app, product);
                        installedApps.Add(app);
                    }
                }
                return installedApps;
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:7e2c9a54-1d8f-4b36-a0e7-5f3b6c1d8e29" + "\nUnexpected error occurred", ex);
            }
            return null;
        }

        /// <summary>
        /// Runs the app's installer into root\FolderDockTools\RevitVersion\AppName, then reads the installed tool from there.
        /// </summary>
        private bool InstallApp(AppModel app)
        {
            var installFolder = Path.Combine(AppInstallConstants.GetRootFolderForInstall(SettingsModel.InstallAppsInProgramData, Environment.SpecialFolderOption.Create),
                AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, app.Name);
            Directory.CreateDirectory(installFolder);

            LoggerInternal.WriteLine($"InfoId:b5d93e27-48a1-4c6f-9e02-7a1f8c3d5b64\nInstalling {app} from {app.AppInstallerLocation} to {installFolder}");
            using var process = new Process();
            process.StartInfo.FileName = "msiexec";
            process.StartInfo.Arguments = $"/i \"{app.AppInstallerLocation}\" TARGETDIR=\"{installFolder}\" /norestart /qn";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
            // 3010 and 1641: installed, a restart is required or was started
            if (process.ExitCode != 0 && process.ExitCode != 3010 && process.ExitCode != 1641)
            {
                LoggerInternal.WriteLine($"ErrId:c49e0b73-5a2d-4f18-b6e9-0d3a7f2c1e85\nInstaller of {app} exited with {process.ExitCode}");
                return false;
            }

            app.InstallPathFinal = installFolder;
            var mainDll = FindMainAssembly(app, installFolder);
            if (mainDll == null)
            {
                LoggerInternal.WriteLine($"ErrId:81f6d2c9-e3b4-4a57-9d20-6c8e1b5f7a43\nNo assembly of {app} found in {installFolder}");
                return false;
            }

            new ReadAppFromDtx(_eventAggregator).ReadApp(app, mainDll);
            app.AssemblyLocation = mainDll;
            app.AssemblyName = Path.GetFileName(mainDll);
            return true;
        }

        /// <summary>
        /// The tool's main assembly: the one its add-in manifest names, else the one beside its AppId.txt (named as the app's short name when there are several).
        /// </summary>
        private string FindMainAssembly(AppModel app, string installFolder)
        {
            var addin = Directory.GetFiles(installFolder, "*.addin", SearchOption.AllDirectories).FirstOrDefault();
            var assembly = addin != null ? GetValueFromXml(addin, "Assembly") : string.Empty;
            if (assembly != string.Empty)
                return Path.Combine(Path.GetDirectoryName(addin), assembly.Replace(".\\", ""));

            var appId = Directory.GetFiles(installFolder, "AppId.txt", SearchOption.AllDirectories).FirstOrDefault();
            if (appId == null)
                return null;

            var dlls = Directory.GetFiles(Path.GetDirectoryName(appId), "*.dll");
            return dlls.FirstOrDefault(d => string.Equals(Path.GetFileNameWithoutExtension(d), app.AppShortName, StringComparison.OrdinalIgnoreCase))
                ?? dlls.FirstOrDefault();
        }

        #endregion
    }
}
