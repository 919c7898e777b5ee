/*
 * Declares a callback that receives a System.Diagnostics Process instance.
 */
using System.Diagnostics;
using System.Security.Principal;
using System.Security;
using System.Management;

namespace Alririo.CareCenter.ACCUtilities
{
    public delegate void ProcessCallback(Process process);
}
