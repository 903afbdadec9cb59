// Stand-in for the obfuscator's hidden string table of the 001 licensing copy. The table's data
// is not in the tree: every text id answers "" and every flag answers false. Nothing is decoded.
namespace Resources2
{
    internal static class StringTable
    {
        internal static string GetString(int id)
        {
            return "";
        }

        internal static string eh1msj65w(int id)
        {
            return "";
        }

        internal static bool e9hbgLJxU(int id)
        {
            return false;
        }
    }
}
