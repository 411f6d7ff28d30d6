// Stand-in for the licence dongle API (WibuCmNET, not served here). It always refuses: no dongle is
// ever present and no module is granted. Nothing may grant modules around it.
namespace WibuCmNET
{
    public static class LicenceDongle
    {
        /// <summary>Whether a licence dongle is plugged in: never, in this stand-in.</summary>
        public static bool IsPresent()
        {
            return false;
        }

        /// <summary>The ids of the modules the plugged-in dongle grants: none, in this stand-in.</summary>
        public static string[] GetGrantedModuleIds()
        {
            return new string[0];
        }
    }
}
