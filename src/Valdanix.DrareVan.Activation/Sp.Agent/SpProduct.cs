/*
 * Vendor, product name and version constants used by the license agent.
 */
namespace Sp.Agent
{
    internal static class SpProduct
    {
        public const string Vendor = "PELRELIA";

        public const string Name = "TOOLS 4 BIM";
        
        public const string Version = "2024";
    }
}
