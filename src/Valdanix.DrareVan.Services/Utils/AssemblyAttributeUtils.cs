namespace Valdanix.DrareVan.Services.Utils
{
    public static class AssemblyAttributeUtils
    {
        /// <summary>
        /// Version of the Dock's assemblies.
        /// </summary>
        public static string AssemblyVersion => typeof(AssemblyAttributeUtils).Assembly.GetName().Version.ToString();
    }
}
