/*
 * Packs 16- and 32-bit integers into byte arrays and reads them back, in either byte order. Each
 * public method passes its width (2 or 4) to one of two private loops that work on a uint. Signed
 * values therefore go in as their two's-complement bits and come back by a cast. The caller must
 * leave Offset plus the width inside the buffer; otherwise the array index throws
 * IndexOutOfRangeException.
 */
using System;

namespace Fentetor.Common
{
    /// <summary>
    /// Converts numbers to and from byte buffers. LittleEndian true is the device's byte order.
    /// </summary>
    public class FentetorMath
    {
        public static short BuffToShort(byte[] Buffer, int Offset, bool LittleEndian)
        {
            // The cast keeps the low 16 bits, so bytes FF FF read back as -1.
            return (short)BuffToValue(Buffer, Offset, 2, LittleEndian);
        }

        public static void ShortToBuff(byte[] Buffer, int Offset, short Value, bool LittleEndian)
        {
            ValueToBuff(Buffer, Offset, 2, (ushort)Value, LittleEndian);
        }

        public static uint BuffToUint(byte[] Buffer, int Offset, bool LittleEndian)
        {
            return BuffToValue(Buffer, Offset, 4, LittleEndian);
        }

        public static void UintToBuff(byte[] Buffer, int Offset, uint Value, bool LittleEndian)
        {
            ValueToBuff(Buffer, Offset, 4, Value, LittleEndian);
        }

        public static int BuffToInt(byte[] Buffer, int Offset, bool LittleEndian)
        {
            return (int)BuffToValue(Buffer, Offset, 4, LittleEndian);
        }

        public static void IntToBuff(byte[] Buffer, int Offset, int Value, bool LittleEndian)
        {
            ValueToBuff(Buffer, Offset, 4, (uint)Value, LittleEndian);
        }

        private static uint BuffToValue(byte[] Buffer, int Offset, int Size, bool LittleEndian)
        {
            uint value = 0;
            for (int i = 0; i < Size; i++)
            {
                // Byte i of the value comes from position i (little-endian) or Size-1-i
                // (big-endian). For example, bytes 12 34 read little-endian give 0x3412, and
                // big-endian give 0x1234.
                value |= (uint)Buffer[Offset + (LittleEndian ? i : Size - 1 - i)] << (8 * i);
            }
            return value;
        }

        private static void ValueToBuff(byte[] Buffer, int Offset, int Size, uint Value, bool LittleEndian)
        {
            for (int i = 0; i < Size; i++)
            {
                // Each byte cast keeps the low 8 bits of the shifted value, so for Size 2 any bits
                // of Value above 16 are dropped.
                Buffer[Offset + (LittleEndian ? i : Size - 1 - i)] = (byte)(Value >> (8 * i));
            }
        }
    }
}
