using System;
using System.IO;
using System.Xml.Serialization;
using Valdanix.DrareVan.Services.Logger;

namespace Valdanix.DockUtilities
{
    public static class XmlSerializerUtils
    {
        /// <summary>
        /// Reads an object of the given type from an XML file; null if the file is missing or unreadable.
        /// </summary>
        public static object DeserializeXmlFromPath(Type type, string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;

                using (var stream = File.OpenRead(path))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:8f0a3c51-2d6e-4b7a-9e41-6c2f1d0b7a93" + "\nUnexpected error occurred\nCan not read " + path, ex);
            }
            return null;
        }
    }
}
