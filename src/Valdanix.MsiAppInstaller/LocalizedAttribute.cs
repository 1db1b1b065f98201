using System;

namespace Valdanix.MsiAppInstaller
{
    /// <summary>
    /// Translation key and English text of an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedAttribute : Attribute
    {
        public LocalizedAttribute(string key, string text)
        {
            Key = key;
            Description = text;
        }

        public string Key { get; }

        public string Description { get; }
    }
}
