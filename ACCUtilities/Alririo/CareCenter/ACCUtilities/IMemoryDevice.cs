/*
 * Read-only description of one memory module, with numeric handle, width and size values alongside
 * text for form, location, type, speed and identity.
 */
using System;

namespace Alririo.CareCenter.ACCUtilities
{
    public interface IMemoryDevice
    {
        UInt16 PhysicalMemoryArrayHandle { get; }
        UInt16 TotalWidth { get; }
        UInt16 DataWidth { get; }
        /// <summary>
        /// Size is 64-bit, unlike the 16-bit widths, so large totals fit without truncation.
        /// </summary>
        UInt64 Size { get; }

        string FormFactor { get; }
        string DeviceLocator { get; }
        string BankLocator { get; }

        string MemoryType { get; }
        string MemoryTypeDetail { get; }

        string Speed { get; }
        string Manufacturer { get; }
        string Serial { get; }
        string AssetTag { get; }
        string PartNumber { get; }
    }
}
