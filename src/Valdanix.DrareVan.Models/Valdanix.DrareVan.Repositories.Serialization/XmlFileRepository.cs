using System.IO;
using System.Xml.Serialization;

namespace Valdanix.DrareVan.Repositories.Serialization
{
    /// <summary>
    /// Reads an object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IXmlReader<T>
    {
        T Read();
    }

    /// <summary>
    /// Reads the whole XML file with <see cref="XmlSerializer"/>.
    /// </summary>
    public class XmlFullReader<T> : IXmlReader<T>
    {
        private readonly string _path;

        public XmlFullReader(string path)
        {
            _path = path;
        }

        public T Read()
        {
            using (var stream = File.OpenRead(_path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// Keeps an object of type <typeparamref name="T"/> in an XML file.
    /// Load gives the factory's default (null without a factory) when the file is missing or unreadable.
    /// </summary>
    public class XmlFileRepository<T> : IRepository<T>
    {
        private readonly string _path;
        private readonly IXmlReader<T> _reader;
        private readonly IFactory<T> _factory;

        public XmlFileRepository(string path, IXmlReader<T> reader, IFactory<T> factory = null)
        {
            _path = path;
            _reader = reader;
            _factory = factory;
        }

        public T Load()
        {
            try
            {
                if (File.Exists(_path))
                {
                    T value = _reader.Read();
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            catch
            {
                // unreadable file: the default below
            }

            return _factory != null ? _factory.Construct() : default(T);
        }

        /// <summary>
        /// Writes the file, creating its folder; an error is left to the caller.
        /// </summary>
        public void Save(T value)
        {
            string folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var stream = File.Create(_path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
