/*
 * Windows releases from 2000 onward; Windows10Later groups all newer versions, and Unknow catches
 * the rest.
 */
namespace Alririo.CareCenter.ACCUtilities
{
    public enum OSVersionEnum
    {
        Windows2000,
        WindowsXP,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10Later,
        Unknow
    }

}
