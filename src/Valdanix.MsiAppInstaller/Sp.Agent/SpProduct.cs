/*
 * Fixed vendor, product name and version strings.
 */
using System;

namespace Sp.Agent
{
    internal static class SpProduct
    {
        public const String Vendor = "PELRELIA";
        public const String Name = "TOOLS 4 BIM";
        public const String Version = "2024";
    }
}
