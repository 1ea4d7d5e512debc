using System;
using Fentetor.Imported;

namespace Fentetor.Common
{
    /// <summary>
    /// A device driver opened by name ("SPI1:", "I2C1:", ...) and driven with DeviceIoControl.
    /// </summary>
    public class DriverIO
    {
        /// <summary>
        /// Starts invalid, so CloseHandle and the constructors' FileHandle checks treat a driver
        /// that was never opened as closed.
        /// </summary>
        private IntPtr hFile = FileCodes.INVALID_HANDLE_VALUE;

        public IntPtr FileHandle
        {
            get { return this.hFile; }
        }

        // The driver is closed when its owner is gone
        ~DriverIO()
        {
            // CloseHandle resets hFile to invalid, so calling it again, here or by hand, does
            // nothing.
            this.CloseHandle();
        }

        public void CloseHandle()
        {
            if (this.hFile != FileCodes.INVALID_HANDLE_VALUE)
            {
                coredll.CloseHandle(this.hFile);
                this.hFile = FileCodes.INVALID_HANDLE_VALUE;
            }
        }

        public bool CreateFile(string FileName, GenericAccessRights Access, ShareMode Share,
                               CreationDisposition Disposition, FileAttrib Attributes)
        {
            // Overwrites hFile without looking at it; the I2C constructors call this only while
            // FileHandle is still invalid.
            this.hFile = coredll.CreateFile(FileName, (uint)Access, (uint)Share, IntPtr.Zero,
                                            (uint)Disposition, (uint)Attributes, IntPtr.Zero);
            return this.hFile != FileCodes.INVALID_HANDLE_VALUE;
        }

        public bool DeviceIOControl(uint IoControlCode, ref byte[] InBuffer, ref byte[] OutBuffer)
        {
            // A null buffer is passed with size 0.
            return this.DeviceIOControl(IoControlCode, ref InBuffer, (InBuffer == null) ? 0 : InBuffer.Length,
                                        ref OutBuffer, (OutBuffer == null) ? 0 : OutBuffer.Length);
        }

        public bool DeviceIOControl(uint IoControlCode, ref byte[] InBuffer, int InSize, ref byte[] OutBuffer, int OutSize)
        {
            return this.DeviceIOControl_BytesRead(IoControlCode, ref InBuffer, InSize, ref OutBuffer, OutSize) != -1;
        }

        // Returns the number of bytes the driver gave back, or -1 when the call failed
        public int DeviceIOControl_BytesRead(uint IoControlCode, ref byte[] InBuffer, int InSize, ref byte[] OutBuffer, int OutSize)
        {
            int bytesReturned = 0;
            // Returning 0 bytes still counts as success; only a failed call gives -1.
            if (!coredll.DeviceIoControl(this.hFile, IoControlCode, InBuffer, InSize, OutBuffer, OutSize,
                                         ref bytesReturned, IntPtr.Zero))
            {
                return -1;
            }
            return bytesReturned;
        }

        // Returns the number of bytes read, or -1 when the read failed
        public int ReadFile(byte[] Buffer, int NumBytes)
        {
            int bytesRead = 0;
            // As above, 0 bytes read is a success and -1 a failure.
            if (!coredll.ReadFile(this.hFile, Buffer, NumBytes, ref bytesRead, IntPtr.Zero))
            {
                return -1;
            }
            return bytesRead;
        }
    }

    public class EventHandling
    {
        public uint WaitForSingleObject(IntPtr Handle, uint Milliseconds)
        {
            return coredll.WaitForSingleObject(Handle, Milliseconds);
        }
    }
}
