// Stand-in for the obfuscator's hidden string table of the Activation licensing copy. The table's data
// is not in the tree: every text id answers "" and every flag answers false. Nothing is decoded.
namespace Resources2
{
    internal static class StringTable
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
