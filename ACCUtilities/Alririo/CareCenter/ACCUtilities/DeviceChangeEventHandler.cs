/*
 * Declares a delegate with the standard sender-and-EventArgs event signature.
 */
using System;

namespace Alririo.CareCenter.ACCUtilities
{
    public delegate void DeviceChangeEventHandler(object sender, EventArgs e);
}
