using System.Collections.Generic;
using System.Linq;
using Ac.Products;

namespace Valdanix.DrareVan.Services.Utils
{
    public static class DtxPackageUtils
    {
        /// <summary>
        /// Value of a component's parameter, or an empty string when it has none of that name.
        /// </summary>
        public static string GetParameterFromComponent(Component component, string name)
        {
            return GetParameter(component?.Parameters, name);
        }

        /// <summary>
        /// Value of a package-level parameter, or an empty string when it has none of that name.
        /// </summary>
        public static string GetParameterFromPackage(Package package, string name)
        {
            return GetParameter(package?.Parameters, name);
        }

        private static string GetParameter(List<Parameter> parameters, string name)
        {
            return parameters?.FirstOrDefault(p => p.Name == name)?.Value ?? string.Empty;
        }
    }
}
