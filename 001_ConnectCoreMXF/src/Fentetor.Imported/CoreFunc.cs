/*
 * Wraps Windows CE core calls for the clock, application alarms and watchdog timers in instance
 * methods. Each method hands its arguments straight to the coredll imports, and times travel as
 * raw SYSTEMTIME byte buffers.
 */
using System;

namespace Fentetor.Imported
{
    // SYSTEMTIME buffers are 16 bytes: Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds
    public class RTCFunc
    {
        public void GetLocalTime(byte[] SystemTime) { coredll.GetLocalTime(SystemTime); }
        public bool SetLocalTime(byte[] SystemTime) { return coredll.SetLocalTime(SystemTime); }
        public void GetSystemTime(byte[] SystemTime) { coredll.GetSystemTime(SystemTime); }
        public bool SetSystemTime(byte[] SystemTime) { return coredll.SetSystemTime(SystemTime); }

        // A null time removes the application's alarm
        public bool CeRunAppAtTime(string AppName, byte[] Time) { return coredll.CeRunAppAtTime(AppName, Time); }
    }

    public class WatchDogFunc
    {
        public IntPtr CreateWatchDogTimer(string Name, uint Period, uint Wait, uint DefaultAction, uint Param)
        {
            // The trailing argument is Windows CE's flags word, always passed as 0. Period and
            // Wait are in milliseconds.
            return coredll.CreateWatchDogTimer(Name, Period, Wait, DefaultAction, Param, 0);
        }

        /// <summary>
        /// Start, refresh and stop all act on the handle from CreateWatchDogTimer, each with flags
        /// 0.
        /// </summary>
        public bool StartWatchDogTimer(IntPtr WatchDog) { return coredll.StartWatchDogTimer(WatchDog, 0); }
        public bool RefreshWatchDogTimer(IntPtr WatchDog) { return coredll.RefreshWatchDogTimer(WatchDog, 0); }
        public bool StopWatchDogTimer(IntPtr WatchDog) { return coredll.StopWatchDogTimer(WatchDog, 0); }
    }
}
