/*
 * Holds one string constant naming the dism command for the recovery plugin.
 */
namespace Alririo.CareCenter.ACCRecoveryPlg
{
    public class Config
    {
        public const string DISM = @"dism";
    }
}
