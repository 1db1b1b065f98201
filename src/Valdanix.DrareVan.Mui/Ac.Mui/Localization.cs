using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Ac.Mui
{
    /// <summary>
    /// Looks up UI texts in the resources of the calling assembly for the chosen language.
    /// When the resources hold no text for the key, the caller's default text is returned.
    /// </summary>
    public static class Localization
    {
        #region Private Fields

        private static readonly ConcurrentDictionary<Assembly, List<ResourceManager>> _resourceManagers = new ConcurrentDictionary<Assembly, List<ResourceManager>>();

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Two-letter code of the chosen language (e.g. "en", "de"); empty means the current UI culture.
        /// </summary>
        public static string Language { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the text of the key for the chosen language from the calling assembly's resources, else the default value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key, string defaultValue)
        {
            return GetString(Assembly.GetCallingAssembly(), key, defaultValue, null, false, false);
        }

        /// <summary>
        /// Returns the text of the key for the chosen language from the calling assembly's resources, else the key itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key)
        {
            return GetString(Assembly.GetCallingAssembly(), key, null, null, false, false);
        }

        /// <summary>
        /// Returns the text of the key from the resources of the given assembly.
        /// </summary>
        /// <param name="assembly">The assembly whose resources hold the texts.</param>
        /// <param name="key">The resource key.</param>
        /// <param name="defaultValue">The text used when the resources hold none for the key; null means the key itself.</param>
        /// <param name="culture">The language to look up; null means <see cref="Language"/>.</param>
        /// <param name="toUpper">Whether the text is returned in upper case.</param>
        /// <param name="ignoreDefaultValue">Whether the key itself is returned when the resources hold no text.</param>
        public static string GetString(Assembly assembly, string key, string defaultValue, CultureInfo culture, bool toUpper, bool ignoreDefaultValue)
        {
            string result = null;
            try
            {
                culture = culture ?? GetCulture();
                foreach (var resourceManager in GetResourceManagers(assembly))
                {
                    result = resourceManager.GetString(key, culture);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            catch
            {
                // texts that cannot be read fall back to the default
            }

            result = result ?? (ignoreDefaultValue ? null : defaultValue) ?? key;
            return toUpper ? result?.ToUpper() : result;
        }

        #endregion Public Methods

        #region Private Methods

        private static CultureInfo GetCulture()
        {
            return string.IsNullOrWhiteSpace(Language) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(Language);
        }

        private static List<ResourceManager> GetResourceManagers(Assembly assembly)
        {
            return _resourceManagers.GetOrAdd(assembly, a => a.GetManifestResourceNames()
                .Where(name => name.EndsWith(".resources", StringComparison.Ordinal) && !name.EndsWith(".g.resources", StringComparison.Ordinal))
                .Select(name => new ResourceManager(name.Substring(0, name.Length - ".resources".Length), a))
                .ToList());
        }

        #endregion Private Methods
    }
}
