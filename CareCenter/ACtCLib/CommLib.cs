/*
 * Turns CheckEnvironment's answers into the values callers use: the DPI is passed through
 * unchanged, and the brand string is mapped onto Brand.
 */
using Alririo.CareCenter.ACCUtilities;

namespace ACtCLib
{
    public enum Brand
    {
        Alririo,
        Gateway,
        Packardbell,
        Founder
    }

    /// <summary>The brand and DPI as CheckEnvironment works them out.</summary>
    public static class CommLib
    {
        public static int UIDPI()
        {
            return CheckEnvironment.Instance.CheckDPI();
        }

        public static Brand GetBrand()
        {
            // Matching is exact and case-sensitive; any string not listed, null included, falls to
            // Alririo.
            switch (CheckEnvironment.Instance.CheckBrand())
            {
                case "Gateway":
                    return Brand.Gateway;
                case "Calmelix Bell":
                    return Brand.Packardbell;
                case "founder":
                    return Brand.Founder;
                default:
                    return Brand.Alririo;
            }
        }
    }
}
