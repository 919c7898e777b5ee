/*
 * Holds one mutable static string setting, which starts as "commercial".
 */
namespace Alririo.CareCenter.ACCRecoveryPlg
{
    public class Global
    {
        public static string bz_type = "commercial";
    }
}
