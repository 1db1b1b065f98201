/*
 * Builds an XML-file repository of ClientInfoProvider objects kept in ClientInfo.xml under a Dock
 * subfolder of the roaming application data folder. The repository gets an XmlFullReader and a
 * DefaultClientInfoFactory, both tied to that one path; the factory supplies empty providers.
 */
using System;
using System.IO;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Repositories.Serialization;

namespace Valdanix.DrareVan.Data.DataProviders
{
    public class ClientInfoProvider
    {
        public Models.ClientInfoModel ClientInfo
        {
            get;
            set;
        }

        public static IRepository<ClientInfoProvider> ConstructRepository()
        {
            // SpecialFolderOption.Create makes GetFolderPath create the application data folder if
            // it is missing; Path.Combine only joins strings.
            string location = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), DockConstant.FolderDockTools, "Dock"), "ClientInfo.xml");
            IXmlReader<ClientInfoProvider> reader = new XmlFullReader<ClientInfoProvider>(location);
            IFactory<ClientInfoProvider> factory = new DefaultClientInfoFactory();
            return new XmlFileRepository<ClientInfoProvider>(location, reader, factory);
        }
    }

    public class DefaultClientInfoFactory : IFactory<ClientInfoProvider>
    {
        public ClientInfoProvider Construct()
        {
            return new ClientInfoProvider();
        }
    }
}
