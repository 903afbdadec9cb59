// Stand-in for the obfuscator's hidden literal table of the AesCipher licensing copy. The table's data
// is not in the tree: every text id answers "" and every flag answers false. Nothing is decoded.
namespace Literals
{
    internal static class LiteralTable
    {
        internal static string GetString(int id)
        {
            return "";
        }

        internal static bool IsFlagSet(int id)
        {
            return false;
        }
    }
}
