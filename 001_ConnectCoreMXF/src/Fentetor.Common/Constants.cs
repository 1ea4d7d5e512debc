/*
 * Gives names to Win32 numbers of the kind CreateFile and I/O control calls take (access rights,
 * disposition, share mode, file attributes, the invalid handle value), plus byte offsets and field
 * widths inside the SPI bus configuration and exchange packet structures.
 */
using System;

namespace Fentetor.Common
{
    /// <summary>
    /// Flags, so GENERIC_READ | GENERIC_WRITE combines to 0xC0000000 for read-write access.
    /// </summary>
    [Flags]
    public enum GenericAccessRights : uint
    {
        GENERIC_READ = 0x80000000,
        GENERIC_WRITE = 0x40000000
    }

    public enum CreationDisposition : uint
    {
        OPEN_EXISTING = 3
    }

    public enum ShareMode : uint
    {
        NoShare = 0
    }

    public enum FileAttrib : uint
    {
        None = 0x00,
        /// <summary>
        /// Normal and FILE_ATTRIBUTE_NORMAL are two names for the same value, 0x80.
        /// </summary>
        Normal = 0x80,
        FILE_ATTRIBUTE_NORMAL = 0x80
    }

    public class FileCodes
    {
        /// <summary>
        /// Built from -1, the value Win32 open calls return for a failed handle; comparing against
        /// this field tests for that failure.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(Constants.INVALID_HANDLE_VALUE);
    }

    public class Constants
    {
        public const int INVALID_HANDLE_VALUE = -1;
    }

    // SPIBUSCONFIG: ten 4-byte slots; SPIXCHPACKET: pointers and count, 4 bytes each
    public enum WinStructOffsets
    {
        SPIBUSCONFIG_CHIP_SELECT = 0,
        SPIBUSCONFIG_NCLOCKS = 4,
        SPIBUSCONFIG_BITCOUNT = 8,
        SPIBUSCONFIG_SSPOL = 12,
        SPIBUSCONFIG_SSCTL = 16,
        SPIBUSCONFIG_POL = 20,
        SPIBUSCONFIG_PHA = 24,
        SPIBUSCONFIG_DRCTL = 28,
        SPIBUSCONFIG_USEDMA = 32,
        SPIBUSCONFIG_USEPOLLING = 36,
        /// <summary>
        /// Packet offsets restart from the packet's own start: the TX pointer, RX pointer and count
        /// each take 4 bytes, so the count ends at byte 16.
        /// </summary>
        SPIXCHPACKET_BP_TXBUF = 4,
        SPIXCHPACKET_BP_RXBUF = 8,
        SPIXCHPACKET_XCHCNT = 12
    }

    public enum WinStructSizes
    {
        /// <summary>
        /// Most configuration fields are 1 byte written into a 4-byte slot; UINT_LEN is the slot
        /// width.
        /// </summary>
        UINT_LEN = 4,
        SPIBUSCONFIG_CHIP_SELECT_LEN = 1,
        SPIBUSCONFIG_BITCOUNT_LEN = 1,
        SPIBUSCONFIG_SSPOL_LEN = 1,
        SPIBUSCONFIG_SSCTL_LEN = 1,
        SPIBUSCONFIG_POL_LEN = 1,
        SPIBUSCONFIG_PHA_LEN = 1,
        SPIBUSCONFIG_DRCTL_LEN = 1,
        SPIBUSCONFIG_USEDMA_LEN = 1,
        SPIBUSCONFIG_USEPOLLING_LEN = 1,
        SPIXCHPACKET_XCHCNT_LEN = 4
    }
}
