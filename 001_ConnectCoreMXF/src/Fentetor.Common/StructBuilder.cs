/*
 * Lays out C structures in managed byte arrays and imitates the 32-bit pointers between them. A
 * block gets an address from a shared counter the first time SetStruct stores a pointer to it, and
 * it is then listed in a static registry of weak references. Read and Write map an address back to
 * a block and an offset within it, so code holding only a stored 4-byte pointer can reach that
 * block's bytes. A block never used as a pointer target has no address, and no address can reach
 * it.
 */
using System;
using System.Collections.Generic;

namespace Fentetor.Common
{
    /// <summary>
    /// A block of bytes laid out as a C structure for DeviceIoControl. Pointers are 4 bytes, as on
    /// the 32-bit device: SetStruct stores the address of another block, and whoever holds an
    /// address reaches that block's bytes through Read and Write (address + n is byte n).
    /// </summary>
    public class StructBuilder
    {
        /// <summary>
        /// Weak references keep the registry from holding blocks alive. Entries whose blocks were
        /// collected are pruned each time a new address is handed out.
        /// </summary>
        private static readonly List<WeakReference> blocks = new List<WeakReference>();
        /// <summary>
        /// The counter starts above zero, so an address field of 0 always means no address has been
        /// assigned yet.
        /// </summary>
        private static uint nextAddress = 0x00010000;

        private readonly byte[] data;
        private uint address;

        public StructBuilder(int Size)
        {
            this.data = new byte[Size];
        }

        public int GetSize()
        {
            return this.data.Length;
        }

        public void Get(int Offset, ref byte[] Buffer)
        {
            this.Get(Offset, Buffer.Length, ref Buffer);
        }

        public void Get(int Offset, int Length, ref byte[] Buffer)
        {
            Array.Copy(this.data, Offset, Buffer, 0, Length);
        }

        public void Set(int Offset, byte[] Buffer)
        {
            this.Set(Offset, Buffer, Buffer.Length);
        }

        public void Set(int Offset, byte[] Buffer, int Length)
        {
            Array.Copy(Buffer, 0, this.data, Offset, Length);
        }

        // Stores at Offset the 4-byte address of Struct's bytes
        public void SetStruct(int Offset, StructBuilder Struct)
        {
            // Written little-endian, the device's byte order.
            byte[] pointer = new byte[4];
            FentetorMath.UintToBuff(pointer, 0, Struct.Address, true);
            this.Set(Offset, pointer);
        }

        private uint Address
        {
            get
            {
                lock (blocks)
                {
                    if (this.address == 0)
                    {
                        blocks.RemoveAll(block => !block.IsAlive);
                        this.address = nextAddress;
                        // Advances by the size plus 16, rounded down to a multiple of 16, which
                        // always exceeds the size. Blocks therefore never overlap and stay 16-byte
                        // aligned: a 10-byte block advances 16, a 16-byte block advances 32, and
                        // an empty block advances 16.
                        nextAddress += (uint)(this.data.Length + 16) & ~15u;
                        blocks.Add(new WeakReference(this));
                    }
                    return this.address;
                }
            }
        }

        #region * Access by address *

        public static byte[] Read(uint Address, int Length)
        {
            int offset;
            byte[] buffer = new byte[Length];
            Array.Copy(Find(Address, Length, out offset).data, offset, buffer, 0, Length);
            return buffer;
        }

        public static void Write(uint Address, byte[] Buffer)
        {
            int offset;
            Array.Copy(Buffer, 0, Find(Address, Buffer.Length, out offset).data, offset, Buffer.Length);
        }

        private static StructBuilder Find(uint Address, int Length, out int Offset)
        {
            lock (blocks)
            {
                foreach (WeakReference block in blocks)
                {
                    StructBuilder s = (StructBuilder)block.Target;
                    // The whole range must fit inside one block. The arithmetic is done in long so
                    // it cannot wrap. For a 16-byte block at 0x10000, Read(0x1000C, 4) fits (12 +
                    // 4 = 16), but Read(0x1000D, 4) does not.
                    if (s != null && Address >= s.address && (long)Address - s.address + Length <= s.data.Length)
                    {
                        Offset = (int)(Address - s.address);
                        return s;
                    }
                }
            }
            // Reached when no live registered block contains the whole range, including ranges
            // that start in a block but run past its end.
            throw new AccessViolationException("[StructBuilder]Invalid address 0x" + Address.ToString("X8"));
        }

        #endregion
    }
}
