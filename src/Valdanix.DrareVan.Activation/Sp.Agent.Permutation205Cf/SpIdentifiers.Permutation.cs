/*
 * Holds the short code constant for this agent permutation's identifiers.
 */
namespace Sp.Agent.Permutation205Cf
{
    internal static class Identifiers
    {
        public const string ShortCode = "205cf";
    }
}
