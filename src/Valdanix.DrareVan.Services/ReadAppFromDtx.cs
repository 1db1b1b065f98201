using Prism.Events;
using Ac.Products;
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Services.Installation;
using Valdanix.DrareVan.Services.Installation.GenericTools;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Valdanix.DrareVan.Services
{
    public class ReadAppFromDtx
    {
        private IEventAggregator _eventAggregator;

        public ReadAppFromDtx(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public AppModel ReadApp(AppModel app, string fullPathToMainDll )
        {
            try
            {
                if (File.Exists(fullPathToMainDll))
                {
                    Package package;
                    string dataFile = string.Empty;
                    // Read package from file.
                    bool createNewDtx = false;

                    while (true)
                    {
                        package = Load(fullPathToMainDll, out dataFile);
                        bool isGenericTool = GenericToolsProfilesProvider.GetGenericToolsData().Any(x => x.AppGuid == app.Guid);

                        if ((!File.Exists(dataFile) | isGenericTool) && !createNewDtx)
                        {
                            LoggerInternal.WriteLine($"LogId:51fea82b-5843-4362-9240-5f744d113abb\nApplication  {app.AppShortName}  dtx file was not found.\ntrying to build missed instalation files.");
                            AppInstaller installer = new AppInstaller(_eventAggregator, null);
                            installer.GenerateMissingFilesForUnsupportedTool(app, out string  addinFile);
                            package = Load(fullPathToMainDll, out dataFile);
                            createNewDtx = true;
                            continue;
                        }

                        break;
                    }
                    if (package != null)
                    {
                        if (createNewDtx)
                        {
                            LoggerInternal.WriteLine($"LogId:c0bf4a35-5cca-4c84-bb10-576533c3b99a\nApplication  {app.AppShortName}  dtx file was created successfuly.");
                        }
                        ReadAppInternal(ref app, package, fullPathToMainDll);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(dataFile) && !File.Exists(dataFile))
                        {
                            string appName = app.Name;
                            if (string.IsNullOrWhiteSpace(appName))
                                appName = app.AssemblyName;
                            LoggerInternal.WriteLine($"ErrId:7c37e038769342ec99d057e7a7a47654\nApplication's  {appName}  install error.\nData file {dataFile}  was not found.");
                            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                            {
                                Message = string.Format(MuiHelper.TranslateText("messageDataFileNotFound", "Application's \"{0}\" install error.\nData file \"{1}\" was not found."), appName, dataFile)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:622b2e481e044efcbff32fd9c0fa3751\nUnexpected error occurred", ex);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message)
                });
            }
            return app;
        }

        private void ReadAppInternal(ref AppModel app, Package package, string fullPathToAddinDll)
        {
            try
            {
                if (package!= null)
                {
                    string lib = Path.GetDirectoryName(fullPathToAddinDll);
                    string ident= File.ReadAllText(Path.Combine(lib, "AppId.txt"));
                    ident = ident.Replace(System.Environment.NewLine, "");
                    ident = ident.Replace("//PS_RL", "");
                    ident = ident.Replace("//ps_rl", "");
                    var comp = package.Components.GetComponent(ident);

                    if (comp!=null)
                    {
                        if (Utils.DtxPackageUtils.GetParameterFromComponent(comp, "AppGuid") != string.Empty) app.Guid = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "AppGuid");
                        app.AppConfigLocation = lib;
                        if (Utils.DtxPackageUtils.GetParameterFromComponent(comp, "AppShortName") != string.Empty) app.AppShortName = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "AppShortName");
                        if (Utils.DtxPackageUtils.GetParameterFromComponent(comp, "Status") != string.Empty) app.Status = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "Status");
                        if(string.IsNullOrWhiteSpace(app.RevitToolbarTabName)) app.RevitToolbarTabName = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "RibbonTabName");
                        if (string.IsNullOrWhiteSpace(app.RevitToolbarPanelName)) app.RevitToolbarPanelName = app.Name;

                        app.Version = comp.Definition.VersionMajor.ToString() + '.' + comp.VersionMinor.ToString() + '.' +  comp.VersionBuild.ToString()  + '.' + 0.ToString();
                        app.RevitVersion = "20" + comp.Definition.VersionMajor.ToString();


                        app.AssemblyLocation = fullPathToAddinDll;
                        app.ClassName = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "DocableMenuClass");
                        app.IconLocation = Path.Combine(lib, Utils.DtxPackageUtils.GetParameterFromComponent(comp, "DocableIcon"));

                        app.AssemblyName = Path.GetFileName(fullPathToAddinDll);
                        var commtype = Utils.DtxPackageUtils.GetParameterFromComponent(comp, "AppCommercialType");
                        if (!string.IsNullOrWhiteSpace(commtype))
                        {
                            var type = default(AppCommercialType);
                            if (Enum.TryParse<AppCommercialType>(commtype, out type))
                                app.AppCommerceType = type;
                        }


                    }
                    else
                    {
                        Logger.LoggerInternal.WriteLine("ErrId:e024ae30-3547-496f-80f4-21aefd13e3e7\nGuid's not match AppId.txt<=>Package.dtx\n" +
                            $"App Name: {app.Name}\n" +
                            $"App Short Name: {app.AppShortName}\n" +
                            $"AppId.txt content: {File.ReadAllText(Path.Combine(lib, "AppId.txt")).Replace(System.Environment.NewLine, "")}\n" +


                         $"Package.dtx\nLine <Definition Id=\"[guid]\" Name=\"[Tool Name]\" VersionMajor=\"xx\" />\r\nIncorrect Id Guid\nit must be identical as in lib=>AppId.txt file"
                            );
                    }
                }
  
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:04c43151317f4acfb0a3c1312059c4b9\nUnexpected error occurred", ex);
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message)
                });
            }
        }        

        /// <summary>
        /// Load package from file.
        /// </summary>
        /// <param name="assemblyLocation">Full path to assembly.</param>
        /// <returns>Loaded package or null.</returns>
        private static Package Load(string assemblyLocation, out string fileName)
        {
            string workingDirectory = Path.GetDirectoryName(assemblyLocation);
            fileName = Path.Combine(workingDirectory, Package.FileName);

            Package package = LoadFromFile(fileName);
            if (package == null)
            {
                string workingSubDirectory = Path.GetDirectoryName(workingDirectory);
                fileName = Path.Combine(workingSubDirectory, Package.FileName);
                package = LoadFromFile(fileName);
            }
            return package;
        }

        /// <summary>
        /// Loads the Dock Package from a file.
        /// </summary>
        /// <param name="filename">The file name and path.</param>
        private static Package LoadFromFile(string filename)
        {
            Ac.Logging.CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load('" + filename + "').");

            Package package = null;
            try
            {
                System.Xml.Serialization.XmlSerializer ser;
                ser = new System.Xml.Serialization.XmlSerializer(typeof(Package));
                if (File.Exists(filename))
                {
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    try
                    {
                        package = ser.Deserialize(fs) as Package;
                        package.LoadedFromFile = filename;

                        Ac.Logging.CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() loaded '" + package + "'");
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("ErrId:78cfe32c18414becab558417c96c7192\nUnexpected error occurred\nLoad() error deserializing file.", ex);
                        Ac.Logging.CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() error deserializing file.");
                        Ac.Logging.CommonMemLog.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:1e4e88e77adf4a89ae5973566f4cee8e\nUnexpected error occurred\nLoad() error opening file.", ex);
                Ac.Logging.CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() error opening file.");
                Ac.Logging.CommonMemLog.WriteLine(ex.ToString());
            }

            return package;
        }

        public List<string> ReadAppsMenuSettings(string fullPathToMainDll)
        {
            List<string> menuSettingsList = new List<string>();
            try
            {
                if (File.Exists(fullPathToMainDll))
                {
                    var dataFile = "";
                    Package package = Load(fullPathToMainDll, out dataFile);

                    if (package != null)
                    {
                        string lib = Path.GetDirectoryName(fullPathToMainDll);
                        string ident = File.ReadAllText(Path.Combine(lib, "AppId.txt"));
                        ident = ident.Replace(System.Environment.NewLine, "");
                        ident = ident.Replace("//PS_RL", "");
                        ident = ident.Replace("//ps_rl", "");
                        var comp = package.Components.GetComponent(ident);

                        if (comp != null)
                        {
                            menuSettingsList.Add(comp.Definition.Id);
                            menuSettingsList.Add(Utils.DtxPackageUtils.GetParameterFromPackage(package, "RibbonTabName"));
                            menuSettingsList.Add(Utils.DtxPackageUtils.GetParameterFromComponent(comp, "RibbonTabName"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:d576cde6-1899-40f5-a1ab-f341dbef595b\nUnexpected error occurred", ex);
            }
            return menuSettingsList;
        }

        public string ReadRibbonTabName(string fullPathToMainDll)
        {
            try
            {
                if (File.Exists(fullPathToMainDll))
                {                    
                    var dataFile = "";
                    Package package = Load(fullPathToMainDll, out dataFile);

                    if (package != null)
                    {
                        string lib = Path.GetDirectoryName(fullPathToMainDll);
                        string ident = File.ReadAllText(Path.Combine(lib, "AppId.txt"));
                        ident = ident.Replace(System.Environment.NewLine, "");
                        ident = ident.Replace("//PS_RL", "");
                        ident = ident.Replace("//ps_rl", "");
                        var comp = package.Components.GetComponent(ident);

                        if (comp != null)
                        {
                            return Utils.DtxPackageUtils.GetParameterFromComponent(comp, "RibbonTabName");
                        }
                    }
                }               

            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:df0269bc-e3b7-4ac0-a326-a69d9b48b6c5\nUnexpected error occurred\nLoad() error opening file.", ex);
            }
            return string.Empty;
        }
    }
}
