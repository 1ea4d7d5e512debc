// STAND-IN: Windows CE's coredll.dll, which can't be had off the device. It holds only the kernel
// calls that Fentetor.Common and Fentetor.Imported make, is built into the driver library where the
// real library imports coredll.dll, and puts the stand-in board (Board.cs) behind CreateFile.
using System;
using System.Collections.Generic;
using System.Threading;
using Fentetor.Common;

namespace Fentetor.Imported
{
    public static class coredll
    {
        public const uint WAIT_FAILED = 0xFFFFFFFF;

        private static readonly Dictionary<IntPtr, Board.Device> files = new Dictionary<IntPtr, Board.Device>();
        private static readonly Dictionary<IntPtr, bool> watchDogs = new Dictionary<IntPtr, bool>();
        private static int lastHandle = 0x100;
        private static TimeSpan clockOffset = TimeSpan.Zero;

        // Alarms set with CeRunAppAtTime, by application
        public static readonly Dictionary<string, DateTime> Alarms = new Dictionary<string, DateTime>();

        #region * Files and devices *

        public static IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
                                        uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
        {
            Board.Device device = Board.Open(lpFileName);
            if (device == null)
            {
                return new IntPtr(-1);
            }
            lock (files)
            {
                IntPtr handle = new IntPtr(Interlocked.Increment(ref lastHandle));
                files[handle] = device;
                return handle;
            }
        }

        /// <summary>
        /// Only device handles are removed here, so closing a watchdog handle gives false, though
        /// Windows CE closes watchdog timers with CloseHandle.
        /// </summary>
        public static bool CloseHandle(IntPtr hObject)
        {
            lock (files)
            {
                return files.Remove(hObject);
            }
        }

        public static bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize,
                                           byte[] lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped)
        {
            Board.Device device = Lookup(hDevice);
            if (device == null)
            {
                return false;
            }
            byte[] input = new byte[nInBufferSize];
            if (nInBufferSize > 0)
            {
                Array.Copy(lpInBuffer, input, nInBufferSize);
            }
            byte[] output;
            try
            {
                // the function number: bits 2..13 of the control code
                output = device.IoControl((dwIoControlCode >> 2) & 0xFFF, input);
            }
            catch (AccessViolationException)
            {
                return false;
            }
            return Give(output, lpOutBuffer, nOutBufferSize, ref lpBytesReturned);
        }

        public static bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, IntPtr lpOverlapped)
        {
            Board.Device device = Lookup(hFile);
            return device != null && Give(device.Read(nNumberOfBytesToRead), lpBuffer, nNumberOfBytesToRead, ref lpNumberOfBytesRead);
        }

        public static uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds)
        {
            // The stand-in has no event objects: every handle is invalid to wait on
            return WAIT_FAILED;
        }

        private static Board.Device Lookup(IntPtr handle)
        {
            lock (files)
            {
                Board.Device device;
                files.TryGetValue(handle, out device);
                return device;
            }
        }

        private static bool Give(byte[] output, byte[] buffer, int size, ref int given)
        {
            if (output == null)
            {
                return false;
            }
            given = Math.Min(output.Length, size);
            if (given > 0)
            {
                Array.Copy(output, buffer, given);
            }
            return true;
        }

        #endregion

        #region * Clock and alarms *

        public static void GetLocalTime(byte[] lpSystemTime)
        {
            ToSystemTime(DateTime.Now + clockOffset, lpSystemTime);
        }

        public static bool SetLocalTime(byte[] lpSystemTime)
        {
            return SetClock(lpSystemTime, DateTime.Now);
        }

        public static void GetSystemTime(byte[] lpSystemTime)
        {
            ToSystemTime(DateTime.UtcNow + clockOffset, lpSystemTime);
        }

        public static bool SetSystemTime(byte[] lpSystemTime)
        {
            return SetClock(lpSystemTime, DateTime.UtcNow);
        }

        // The clock runs on from the time set, against the host's clock
        private static bool SetClock(byte[] lpSystemTime, DateTime now)
        {
            DateTime time;
            if (!FromSystemTime(lpSystemTime, out time))
            {
                return false;
            }
            clockOffset = time - now;
            return true;
        }

        /// <summary>
        /// The alarm is only recorded and the application is never started, unlike Windows CE,
        /// which runs it at the time given.
        /// </summary>
        public static bool CeRunAppAtTime(string pwszAppName, byte[] lpTime)
        {
            lock (Alarms)
            {
                if (lpTime == null)
                {
                    Alarms.Remove(pwszAppName);
                    return true;
                }
                DateTime time;
                if (!FromSystemTime(lpTime, out time))
                {
                    return false;
                }
                Alarms[pwszAppName] = time;
                return true;
            }
        }

        private static void ToSystemTime(DateTime time, byte[] st)
        {
            short[] fields = { (short)time.Year, (short)time.Month, (short)time.DayOfWeek, (short)time.Day,
                               (short)time.Hour, (short)time.Minute, (short)time.Second, (short)time.Millisecond };
            for (int i = 0; i < fields.Length; i++)
            {
                FentetorMath.ShortToBuff(st, 2 * i, fields[i], true);
            }
        }

        // The day of the week (bytes 4..5) is not read, as on Windows
        private static bool FromSystemTime(byte[] st, out DateTime time)
        {
            try
            {
                time = new DateTime(FentetorMath.BuffToShort(st, 0, true), FentetorMath.BuffToShort(st, 2, true),
                                    FentetorMath.BuffToShort(st, 6, true), FentetorMath.BuffToShort(st, 8, true),
                                    FentetorMath.BuffToShort(st, 10, true), FentetorMath.BuffToShort(st, 12, true),
                                    FentetorMath.BuffToShort(st, 14, true));
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                time = DateTime.MinValue;
                return false;
            }
        }

        #endregion

        #region * Watchdog *

        /// <summary>
        /// The period, wait and default action are ignored and the timer never expires, so a missed
        /// refresh never takes the default action as it would on Windows CE.
        /// </summary>
        public static IntPtr CreateWatchDogTimer(string pszWatchDogName, uint dwPeriod, uint dwWait,
                                                 uint dwDfltAction, uint dwParam, uint dwFlags)
        {
            lock (watchDogs)
            {
                IntPtr handle = new IntPtr(Interlocked.Increment(ref lastHandle));
                watchDogs[handle] = false;
                return handle;
            }
        }

        public static bool StartWatchDogTimer(IntPtr hWatchDog, uint dwFlags)
        {
            return SetWatchDog(hWatchDog, true, false);
        }

        // Only a started watchdog can be refreshed
        public static bool RefreshWatchDogTimer(IntPtr hWatchDog, uint dwFlags)
        {
            return SetWatchDog(hWatchDog, true, true);
        }

        public static bool StopWatchDogTimer(IntPtr hWatchDog, uint dwFlags)
        {
            return SetWatchDog(hWatchDog, false, false);
        }

        private static bool SetWatchDog(IntPtr handle, bool started, bool mustBeStarted)
        {
            lock (watchDogs)
            {
                bool running;
                if (!watchDogs.TryGetValue(handle, out running) || (mustBeStarted && !running))
                {
                    return false;
                }
                watchDogs[handle] = started;
                return true;
            }
        }

        #endregion
    }
}
