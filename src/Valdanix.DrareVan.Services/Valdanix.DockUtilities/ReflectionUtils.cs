using System;
using System.Linq;
using System.Reflection;

namespace Valdanix.DockUtilities
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Finds a type of the assembly by its name (without namespace).
        /// </summary>
        public static Type FindType(Assembly assembly, string typeName)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            return types.FirstOrDefault(t => t != null && t.Name == typeName);
        }
    }
}
