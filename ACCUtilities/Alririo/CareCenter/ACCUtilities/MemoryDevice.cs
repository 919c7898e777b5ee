/*
 * Holds one memory device's description, turning the raw numeric codes given to the constructor
 * into readable values that the properties expose. The constructor puts the size in kilobytes,
 * maps the form-factor and memory-type codes to names, expands the type-detail bit field into a
 * comma-separated list and formats the speed. The locator, manufacturer, serial, asset-tag and
 * part-number strings are stored as given. The property setters store whatever they receive
 * without decoding it, so only the constructor applies these conversions.
 */
using System;
using System.Linq;
using System.Text;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// [Serializable] makes every private field below part of the binary-serialized form, so
    /// renaming or retyping a field changes that form.
    /// </summary>
    [Serializable]
    class MemoryDevice : IMemoryDevice
    {
        private ushort physicalMemArrayHandle;
        private ushort totalWidth;
        private ushort dataWidth;
        /// <summary>
        /// Holds kilobytes after the constructor's conversion. The largest value the constructor
        /// can produce is 32767 × 1024 = 33,553,408.
        /// </summary>
        private UInt64 size;
        /// <summary>
        /// formFactor and memoryType hold names rather than codes, and codes with no matching case
        /// become "Unknown".
        /// </summary>
        private string formFactor;
        private string deviceLocator;
        private string bankLocator;
        private string memoryType;
        /// <summary>
        /// Holds comma-separated names from the detail bit field, or an empty string when no named
        /// bit is set.
        /// </summary>
        private string memoryTypeDetail;
        private string speed;
        private string manufacturer;
        private string serial;
        private string assetTag;
        private string partNumber;

        public ushort PhysicalMemoryArrayHandle
        {
            get { return this.physicalMemArrayHandle; } 
            set { this.physicalMemArrayHandle = value; }
        }
        public ushort TotalWidth
        {
            get { return this.totalWidth; }
            set { this.totalWidth = value; }
        }
        public ushort DataWidth
        {
            get { return this.dataWidth; }
            set { this.dataWidth = value; }
        }
        /// <summary>
        /// A value assigned here is stored unchanged, so it must already be in kilobytes to match
        /// what the constructor produces.
        /// </summary>
        public UInt64 Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
        public string FormFactor
        {
            get { return this.formFactor; }
            set { this.formFactor = value; }
        }
        public string DeviceLocator
        {
            get { return this.deviceLocator; }
            set { this.deviceLocator = value; }
        }
        public string BankLocator
        {
            get { return this.bankLocator; }
            set { this.bankLocator = value; }
        }
        public string MemoryType
        {
            get { return this.memoryType; }
            set { this.memoryType = value; }
        }
        public string MemoryTypeDetail
        {
            get { return this.memoryTypeDetail; }
            set { this.memoryTypeDetail = value; }
        }
        public string Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }
        public string Manufacturer
        {
            get { return this.manufacturer; }
            set { this.manufacturer = value; }
        }
        public string Serial
        {
            get { return this.serial; }
            set { this.serial = value; }
        }
        public string AssetTag
        {
            get { return this.assetTag; }
            set { this.assetTag = value; }
        }
        public string PartNumber
        {
            get { return this.partNumber; }
            set { this.partNumber = value; }
        }

        /// <summary>
        /// size, formFactor, memoryType, memoryTypeDetail and speed are decoded below. The handle,
        /// the widths and all strings are copied unchanged, null strings included.
        /// </summary>
        public MemoryDevice(ushort physicalMemArrayHandle, ushort totalWidth, ushort dataWidth, ushort size, byte formFactor, string deviceLocator, string bankLocator, byte memoryType, ushort memoryTypeDetail, ushort speed, string manufacturer, string serial, string assetTag, string partNumber)
        {
            this.physicalMemArrayHandle = physicalMemArrayHandle;
            this.totalWidth = totalWidth;
            this.dataWidth = dataWidth;
            // When bit 15 is set, the low 15 bits are kept as they are; when it is clear, the
            // value is multiplied by 1024. Either way Size comes out in kilobytes, given the
            // SMBIOS rule that bit 15 set means kilobyte units and clear means megabytes.
            if ((size & 0x8000) == 0x8000)
            {
                // For example, 0x8200 masks to 0x200, giving 512 KB.
                this.size = (UInt64)(size & 0x7fff);
            }
            else
            {
                // For example, 8192 gives 8,388,608 KB. The product is computed in int, and the
                // largest input that reaches this branch, 32767, gives 33,553,408, so it cannot
                // overflow.
                this.size = (UInt64)(size * 1024);
            }
            // Codes 1 to 15 have names. Code 0 and anything above 15 fall to the default, whose
            // "Unknown" is the same text as code 2, so the two cannot be told apart afterwards.
            switch (formFactor)
            {
                case 1:
                    this.formFactor = "Other";
                    break;
                case 2:
                    this.formFactor = "Unknown";
                    break;
                case 3:
                    this.formFactor = "SIMM";
                    break;
                case 4:
                    this.formFactor = "SIP";
                    break;
                case 5:
                    this.formFactor = "Chip";
                    break;
                case 6:
                    this.formFactor = "DIP";
                    break;
                case 7:
                    this.formFactor = "ZIP";
                    break;
                case 8:
                    this.formFactor = "Proprietary Card";
                    break;
                case 9:
                    this.formFactor = "DIMM";
                    break;
                case 10:
                    this.formFactor = "TSOP";
                    break;
                case 11:
                    this.formFactor = "Row of chips";
                    break;
                case 12:
                    this.formFactor = "RIMM";
                    break;
                case 13:
                    this.formFactor = "SODIMM";
                    break;
                case 14:
                    this.formFactor = "SRIMM";
                    break;
                case 15:
                    this.formFactor = "FB-DIMM";
                    break;
                default:
                    this.formFactor = "Unknown";
                    break;
            }
            this.deviceLocator = deviceLocator;
            this.bankLocator = bankLocator;
            // Codes 1 to 20 and 24 to 35 have names. Codes 21 to 23, code 0 and anything above 35
            // fall to the default "Unknown", the same text as code 2.
            switch (memoryType)
            {
                case 1:
                    this.memoryType = "Other";
                    break;
                case 2:
                    this.memoryType = "Unknown";
                    break;
                case 3:
                    this.memoryType = "DRAM";
                    break;
                case 4:
                    this.memoryType = "EDRAM";
                    break;
                case 5:
                    this.memoryType = "VRAM";
                    break;
                case 6:
                    this.memoryType = "SRAM";
                    break;
                case 7:
                    this.memoryType = "RAM";
                    break;
                case 8:
                    this.memoryType = "ROM";
                    break;
                case 9:
                    this.memoryType = "FLASH";
                    break;
                case 10:
                    this.memoryType = "EEPROM";
                    break;
                case 11:
                    this.memoryType = "FEPROM";
                    break;
                case 12:
                    this.memoryType = "EPROM";
                    break;
                case 13:
                    this.memoryType = "CDRAM";
                    break;
                case 14:
                    this.memoryType = "3DRAM";
                    break;
                case 15:
                    this.memoryType = "SDRAM";
                    break;
                case 16:
                    this.memoryType = "SGRAM";
                    break;
                case 17:
                    this.memoryType = "RDRAM";
                    break;
                case 18:
                    this.memoryType = "DDR";
                    break;
                case 19:
                    this.memoryType = "DDR2";
                    break;
                case 20:
                    this.memoryType = "DDR2 FB-DIMM";
                    break;
                case 24:
                    this.memoryType = "DDR3";
                    break;
                case 25:
                    this.memoryType = "FBD2";
                    break;
                case 26:
                    this.memoryType = "DDR4";
                    break;
                case 27:
                    this.memoryType = "LPDDR";
                    break;
                case 28:
                    this.memoryType = "LPDDR2";
                    break;
                case 29:
                    this.memoryType = "LPDDR3";
                    break;
                case 30:
                    this.memoryType = "LPDDR4";
                    break;
                case 31:
                    this.memoryType = "Logical non-volatile device";
                    break;
                case 32:
                    this.memoryType = "HBM (High Bandwidth Memory)";
                    break;
                case 33:
                    this.memoryType = "HBM2 (High Bandwidth Memory Generation 2)";
                    break;
                case 34:
                    this.memoryType = "DDR5";
                    break;
                case 35:
                    this.memoryType = "LPDDR5";
                    break;
                default:
                    this.memoryType = "Unknown";
                    break;
            }
            // Bits 0 to 12 of memoryTypeDetail are tested from the lowest up, and each set bit
            // with a name appends that name, so names always appear in bit order.
            System.Text.StringBuilder MemoryTypeDetailStr = new StringBuilder();
            // Only 13 bits are examined; bits 13 to 15 are shifted down but never tested.
            for (int i = 0; i < 13; i++)
            {
                if ((memoryTypeDetail & 1) == 1)
                {
                    // A separator goes before every name after the first. Bit 0 has no case, but
                    // it is tested first while the builder is still empty, so it adds neither text
                    // nor a stray comma.
                    if (MemoryTypeDetailStr.Length > 0)
                    {
                        MemoryTypeDetailStr.Append(", ");
                    }
                    switch (i)
                    {
                        case 1:
                            MemoryTypeDetailStr.Append("Other");
                            break;
                        case 2:
                            MemoryTypeDetailStr.Append("Unknown");
                            break;
                        case 3:
                            MemoryTypeDetailStr.Append("Fast-paged");
                            break;
                        case 4:
                            MemoryTypeDetailStr.Append("Static column");
                            break;
                        case 5:
                            MemoryTypeDetailStr.Append("Pseudo-static");
                            break;
                        case 6:
                            MemoryTypeDetailStr.Append("RAMBUS");
                            break;
                        case 7:
                            MemoryTypeDetailStr.Append("Synchronous");
                            break;
                        case 8:
                            MemoryTypeDetailStr.Append("CMOS");
                            break;
                        case 9:
                            MemoryTypeDetailStr.Append("EDO");
                            break;
                        case 10:
                            MemoryTypeDetailStr.Append("Window DRAM");
                            break;
                        case 11:
                            MemoryTypeDetailStr.Append("Cache DRAM");
                            break;
                        case 12:
                            MemoryTypeDetailStr.Append("Non-volatile");
                            break;
                    }
                }
                // Shifting after each test moves the next bit to position 0. For 0x0084, bits 2
                // and 7 are set and the result is "Unknown, Synchronous".
                memoryTypeDetail >>= 1;
            }
            // A detail value of zero, or one with only bit 0 or bits above 12 set, leaves an empty
            // string.
            this.memoryTypeDetail = MemoryTypeDetailStr.ToString();
            // A zero speed maps to "Unknown". Any other value is written in decimal with "MHz"
            // appended, so 2400 becomes "2400MHz".
            if (speed == 0)
            {
                this.speed = "Unknown";
            }
            else
            {
                this.speed = speed.ToString() + "MHz";
            }
            // The remaining strings are kept exactly as passed, with no trimming and no
            // replacement of nulls.
            this.manufacturer = manufacturer;
            this.serial = serial;
            this.assetTag = assetTag;
            this.partNumber = partNumber;
        }
    }
}
