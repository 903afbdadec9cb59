// Stand-in for the obfuscator's start-up hooks on the AesCipher licensing copy: plain no-ops.
namespace RuntimeBootstrap
{
    internal static class BootstrapInitializer
    {
        internal static void Initialize()
        {
        }
    }
}
