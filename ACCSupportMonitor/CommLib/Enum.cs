/*
 * Declares enums for Windows version, DPI setting and edition; every member has an explicit
 * number, and zero is the unknown or 96-DPI case.
 */
namespace CommLib
{
    public enum OSVersion : int
    {
        OS_Unknown = 0,
        OS_XP = 1,
        OS_Vista = 2,
        OS_Win7 = 3,
        OS_XP64 = 4,
    }

    public enum DPISetting : int
    {
        DPI_96 = 0,
        DPI_120 = 1,
        DPI_144 = 2,
    }

    public enum OSSku
    {
        OSSku_Unknown 		= 0,
        OSSku_Ultimate 		= 1,
        OSSku_HomeBasic 	= 2,
        OSSku_HomePremium 	= 3,
        OSSku_Enterprise 	= 4,
        OSSku_HomeBasicN 	= 5,
        OSSku_Business 		= 6,
        OSSku_Starter 		= 7,
    }
}
