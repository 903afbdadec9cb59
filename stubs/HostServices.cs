// Stand-in for the obfuscator's start-up hooks on the Activation licensing copy: plain no-ops.
namespace ApplicationHelpers
{
    internal static class HostServices
    {
        internal static void FlushTrace()
        {
        }

        internal static void Initialize()
        {
        }
    }
}
