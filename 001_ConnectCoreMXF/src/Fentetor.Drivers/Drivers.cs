/*
 * Declares abstract driver contracts for SPI, I2C, ADC, the real-time clock and the watchdog. Each
 * board must supply its own implementation. The file also holds the enums and the time structure
 * that callers and implementations share.
 */
using System;

namespace Fentetor.Drivers
{
    public abstract class SPI
    {
        public enum SPIPort
        {
            /// <summary>
            /// Each port's value equals the number in its name, starting at 1.
            /// </summary>
            SPI1 = 1,
            SPI2 = 2,
            SPI3 = 3
        }

        public enum SPIMode
        {
            Mode0,
            Mode1,
            Mode2,
            Mode3
        }

        public abstract SPIMode Mode { get; set; }
        public abstract UInt32 BitRate { get; set; }
        public abstract int Transfer(ref byte[] InBuffer, ref byte[] OutBuffer, int NumBytes);
    }

    public abstract class I2C
    {
        public abstract bool Read(ref byte[] Buffer, int count);
        public abstract bool Write(ref byte[] Buffer, int count);
    }

    public abstract class ADC
    {
    }

    public abstract class RTC
    {
        /// <summary>
        /// Sunday is 0 through Saturday 6, the same numbering as SYSTEMTIME's day of week.
        /// </summary>
        public enum DayOfWeek
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }

        /// <summary>
        /// Fields follow the order of SYSTEMTIME. DayWeek, however, is an int-backed enum, not an
        /// Int16 like the rest.
        /// </summary>
        public struct SystemTimeStruct
        {
            public Int16 Year;
            public Int16 Month;
            public DayOfWeek DayWeek;
            public Int16 Day;
            public Int16 Hour;
            public Int16 Minute;
            public Int16 Second;
            public Int16 Millisecond;
        }

        public abstract SystemTimeStruct LocalTime { get; set; }
        public abstract SystemTimeStruct SystemTime { get; set; }
        /// <summary>
        /// An alarm is keyed by the process name; DeleteAlarm takes that same name to remove it.
        /// </summary>
        public abstract bool Alarm(String Process, SystemTimeStruct Time);
        public abstract bool DeleteAlarm(String Process);
    }

    public abstract class WatchDog
    {
        public abstract bool Start();
        public abstract bool Refresh();
        public abstract bool Stop();
    }

    /// <summary>
    /// Declared as uint with the values 0, 1 and 2 that Windows CE uses for a watchdog's default
    /// action, so a value casts straight to CreateWatchDogTimer's DefaultAction.
    /// </summary>
    public enum WatchDogAction : uint
    {
        NoDefaultAction = 0,
        KillProcess = 1,
        ResetDevice = 2
    }
}
