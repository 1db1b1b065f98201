using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ac.Products
{
    /// <summary>
    /// A tool's package description (Package.dtx), read from XML:
    /// &lt;Package&gt;&lt;Parameters&gt;&lt;Parameter Name="" Value=""/&gt;&lt;/Parameters&gt;
    /// &lt;Components&gt;&lt;Component VersionMinor="" VersionBuild=""&gt;&lt;Definition Id="[guid]" Name="[Tool Name]" VersionMajor="xx" /&gt;
    /// &lt;Parameters&gt;...&lt;/Parameters&gt;&lt;/Component&gt;&lt;/Components&gt;&lt;/Package&gt;
    /// </summary>
    [XmlRoot("Package")]
    public class Package
    {
        public static readonly string FileName = "Package.dtx";

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public ComponentCollection Components { get; set; } = new ComponentCollection();

        [XmlIgnore]
        public string LoadedFromFile { get; set; }

        public override string ToString()
        {
            return $"Package {LoadedFromFile} ({Components.Count} components)";
        }
    }

    public class ComponentCollection : List<Component>
    {
        public Component GetComponent(string id)
        {
            return this.FirstOrDefault(c => string.Equals(c.Definition?.Id?.Trim(), id?.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Component
    {
        public Definition Definition { get; set; } = new Definition();

        [XmlAttribute]
        public int VersionMinor { get; set; }

        [XmlAttribute]
        public int VersionBuild { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class Definition
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int VersionMajor { get; set; }
    }

    public class Parameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
