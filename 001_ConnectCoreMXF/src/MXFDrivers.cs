/*
 * Wraps three platform services behind the framework's driver types. PowerManagement opens the
 * PWR1: device once in its constructor, and each power method then sends a control code with no
 * payload. RTC packs the framework's SystemTimeStruct into a 16-byte SYSTEMTIME-style buffer,
 * passes it to RTCFunc to read, set or schedule times, and reuses one RTC_SYSTEMTIME for every
 * conversion. WatchDog creates a timer handle through WatchDogFunc, and Start, Refresh and Stop
 * reuse that handle. Failed calls in the constructors, the power methods and the time setters
 * throw Exception, while the watchdog operations and alarms return the native bool.
 */
using System;
using System.Text;
using Fentetor.Common;
using Fentetor.Drivers;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF 
{
    // ***************************** PowerManagement ******************************
    public class PowerManagement
    {
        //**** VARIABLES ****
        DriverIO hPM;
        /// <summary>
        /// Recomputed on each access by packing device type, function number, method and access
        /// into one code. With buffered method and any-access flags, the three codes differ only by
        /// their consecutive function numbers.
        /// </summary>
        static uint IOCTL_PWR_SUSPEND	{ get { return WINIOCTL_H.CTL_CODE(DeviceType.PARTIDRV,2064, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        static uint IOCTL_PWR_RESET      { get { return WINIOCTL_H.CTL_CODE(DeviceType.PARTIDRV,2065, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS);} }
        static uint IOCTL_PWR_RESET_WARM { get { return WINIOCTL_H.CTL_CODE(DeviceType.PARTIDRV,2066, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS);} }

        //**** METHODS ****
        public PowerManagement()
        {
            // The handle is opened here and kept for the object's lifetime, so every power method
            // relies on the constructor having succeeded.
            hPM = new DriverIO();
            // Opens the existing device for read and write with no sharing, and throws on failure,
            // so a constructed instance always holds an open handle.
            if (!hPM.CreateFile("PWR1:", GenericAccessRights.GENERIC_WRITE | GenericAccessRights.GENERIC_READ, ShareMode.NoShare, CreationDisposition.OPEN_EXISTING, FileAttrib.None))
                throw new Exception("[PowerManagement]CreateFile failed");
        }

        public void Reset()
        {
            // These requests carry no data, so the same empty array is passed as both input and
            // output buffer.
            Byte[] tmp = new Byte[0];
            if (!hPM.DeviceIOControl(IOCTL_PWR_RESET, ref tmp, ref tmp))
                throw new Exception("[eSPI]DeviceIOControl IOCTL_PWR_RESET failed");
        }

        public void Suspend()
        {
            Byte[] tmp = new Byte[0];
            if (!hPM.DeviceIOControl(IOCTL_PWR_SUSPEND, ref tmp, ref tmp))
                throw new Exception("[eSPI]DeviceIOControl IOCTL_PWR_SUSPEND failed");
        }

        public void Warm()
        {
            Byte[] tmp = new Byte[0];
            if (!hPM.DeviceIOControl(IOCTL_PWR_RESET_WARM, ref tmp, ref tmp))
                throw new Exception("[eSPI]DeviceIOControl IOCTL_PWR_RESET_WARM failed");
        }

    } // End PowerManagement

    // ***************************** RTC ******************************
    public class RTC : Fentetor.Drivers.RTC
    {
        //**** VARIABLES ****
        RTCFunc hRTC = new RTCFunc();

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout: eight two-byte fields at offsets 0, 2, 4 and so on
        /// up to 14, totalling 16 bytes. This matches the 16-byte buffers the native time calls
        /// fill.
        /// </summary>
        private class RTC_SYSTEMTIME
        {
            private StructBuilder cStruct;
            public RTC_SYSTEMTIME()
            {
                // 16 bytes holds exactly eight fields of two bytes each.
                cStruct = new StructBuilder(16);
            }

            public Int16 Year
            {
                // Each accessor copies its two bytes through a temporary buffer, so reading a
                // field never changes the struct.
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(0,2,ref buffer); return FentetorMath.BuffToShort(buffer,0,true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer,0,value,true); cStruct.Set(0,buffer); }
            }
            public Int16 Month
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(2,2,ref buffer); return FentetorMath.BuffToShort(buffer,0,true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer,0,value,true); cStruct.Set(2,buffer); }
            }
            /// <summary>
            /// Stored as a short and cast to the framework's DayOfWeek enum, so an out-of-range
            /// stored value is returned as an undefined enum value rather than rejected.
            /// </summary>
            public Drivers.RTC.DayOfWeek DayWeek
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(4,2,ref buffer); return (Fentetor.Drivers.RTC.DayOfWeek)FentetorMath.BuffToShort(buffer,0,true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer,0,(short)value,true); cStruct.Set(4,buffer); }
            }
            public Int16 Day
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(6,2,ref buffer); return FentetorMath.BuffToShort(buffer,0,true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer,0,value,true); cStruct.Set(6,buffer); }
            }
            public Int16 Hour
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(8,2,ref buffer); return FentetorMath.BuffToShort(buffer,0,true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer,0,value,true); cStruct.Set(8,buffer); }
            }
            public Int16 Minute
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(10,2,ref buffer); return FentetorMath.BuffToShort(buffer, 0, true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer, 0, value, true); cStruct.Set(10, buffer); }
            }
            public Int16 Second
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(12,2,ref buffer); return FentetorMath.BuffToShort(buffer, 0, true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer, 0, value, true); cStruct.Set(12, buffer); }
            }
            public Int16 Millisecond
            {
                get     { Byte[] buffer = new Byte[2]; cStruct.Get(14,2,ref buffer); return FentetorMath.BuffToShort(buffer, 0, true); }
                set     { Byte[] buffer = new Byte[2]; FentetorMath.ShortToBuff(buffer, 0, value, true); cStruct.Set(14, buffer); }
            }
            /// <summary>
            /// Copies the whole struct out, so the caller's array is independent of later changes
            /// to the shared instance.
            /// </summary>
            public Byte[] GetBytes()
            {
                Byte[] buffer = new Byte[cStruct.GetSize()];
                cStruct.Get(0, ref buffer);
                return buffer;
            }
            public void SetBytes(Byte[] data)
            {
                cStruct.Set(0, data);
            }
        }
        // Internal representation of SYSTEMTIME structure
        RTC_SYSTEMTIME internalST = new RTC_SYSTEMTIME();

        //**** METHODS ****
        public RTC() 
        {
        }

        /// <summary>
        /// Every field is written before GetBytes, so no bytes from an earlier conversion leak into
        /// the result.
        /// </summary>
        Byte[] ConvertSystemTimetoBuffer(Fentetor.Drivers.RTC.SystemTimeStruct ST)
        {
            internalST.Year         = ST.Year;
            internalST.Month        = ST.Month;
            internalST.DayWeek      = ST.DayWeek;
            internalST.Day          = ST.Day;
            internalST.Hour         = ST.Hour;
            internalST.Minute       = ST.Minute;
            internalST.Second       = ST.Second;
            internalST.Millisecond  = ST.Millisecond;

            return internalST.GetBytes();
        }

        /// <summary>
        /// The out struct gets every field assigned before return, which C# requires before a local
        /// struct can be returned.
        /// </summary>
        Fentetor.Drivers.RTC.SystemTimeStruct ConvertBuffertoSystemTime(Byte[] buffer)
        {
            Fentetor.Drivers.RTC.SystemTimeStruct out_ST;

            // Overwrites the shared struct, so the values read back come only from this buffer.
            internalST.SetBytes(buffer);

            out_ST.Year         = internalST.Year;
            out_ST.Month        = internalST.Month;
            out_ST.DayWeek      = internalST.DayWeek;
            out_ST.Day          = internalST.Day;
            out_ST.Hour         = internalST.Hour;
            out_ST.Minute       = internalST.Minute;
            out_ST.Second       = internalST.Second;
            out_ST.Millisecond  = internalST.Millisecond;

            return out_ST;
        }

        // **** PROPERTIES ****
        public override Fentetor.Drivers.RTC.SystemTimeStruct LocalTime
        {
            get
            {
                // Sized to the 16-byte layout that ConvertBuffertoSystemTime expects.
                Byte[] sysTime = new Byte[16];
                hRTC.GetLocalTime(sysTime);
                return ConvertBuffertoSystemTime(sysTime); // Convert byte[] to SystemTime structure
            }
            set
            {
                // Validation runs before conversion, so an invalid time never reaches the native
                // setter.
                if (CheckTime(value) == false)
                    throw new Exception ("[RTC]Invalid SystemTime structure");
                if (hRTC.SetLocalTime(ConvertSystemTimetoBuffer(value)) == false)
                    throw new Exception("[RTC]SetSystemTime failed");
            }
        }

        public override SystemTimeStruct SystemTime
        {
            get
            {
                Byte[] sysTime = new Byte[16];
                hRTC.GetSystemTime(sysTime);
                return ConvertBuffertoSystemTime(sysTime); // Convert byte[] to SystemTime structure
            }
            set
            {
                if (CheckTime(value) == false)
                    throw new Exception("[RTC]Invalid SystemTime structure");
                if (hRTC.SetSystemTime(ConvertSystemTimetoBuffer(value)) == false)
                    throw new Exception("[RTC]SetSystemTime failed");
            }
        }

        //**** METHODS ****
        public override bool Alarm(String Process, SystemTimeStruct Time)
        {
            if (CheckTime(Time) == false)
                throw new Exception("[RTC]Invalid SystemTime structure");

            // The time is range-checked first. The native result is returned rather than thrown,
            // unlike the time setters.
            return hRTC.CeRunAppAtTime(Process, ConvertSystemTimetoBuffer(Time));
        }

        public override bool DeleteAlarm(String Process)
        {
            // Passes null in place of a time buffer; this is the only difference from Alarm, and
            // it lets the native call drop the schedule for this process.
            return hRTC.CeRunAppAtTime(Process, null);
        }

        /// <summary>
        /// Checks each field only against a fixed range: Day 1–31 regardless of month, Year
        /// 2000–9999, and DayWeek must be a defined enum value. For example, Hour 24 or Year 1999
        /// returns false and makes the caller throw.
        /// </summary>
        bool CheckTime(SystemTimeStruct sts)
        {
            if (sts.Hour < 0 || sts.Hour > 23)
                return false;
            if (sts.Minute < 0 || sts.Minute > 59)
                return false;
            if (sts.Second < 0 || sts.Second > 59)
                return false;
            if (sts.Millisecond < 0 || sts.Millisecond > 999)
                return false;
            if (Enum.IsDefined(typeof(Drivers.RTC.DayOfWeek), sts.DayWeek) == false)
                return false;
            if (sts.Day < 1 || sts.Day > 31)
                return false;
            if (sts.Month < 1 || sts.Month > 12)
                return false;
            if (sts.Year < 2000 || sts.Year > 9999)
                return false;
            return true;
        }

    } // End RTC

    // ***************************** WatchDog ******************************
    public class WatchDog : Fentetor.Drivers.WatchDog
    {
        //**** CONSTANTS ****
        const int INVALID_HANDLE_VALUE	= -1;
        /// <summary>
        /// Default wait value passed to CreateWatchDogTimer by the two-argument constructor.
        /// </summary>
        const int TIME_TO_WAIT			= 0;
        /// <summary>
        /// Default reboot parameter used by the two-argument constructor.
        /// </summary>
        const int HAL_REBOOT_PARAM		= 0;

        //**** VARIABLES ****
        IntPtr hWD						= new IntPtr(INVALID_HANDLE_VALUE);
        /// <summary>
        /// Field initialisers give the parameterless constructor an invalid handle, which Start,
        /// Refresh and Stop would then pass on unchanged.
        /// </summary>
        WatchDogFunc hWatchDog			= new WatchDogFunc();

        //**** METHODS ****
        public WatchDog()
        {
        }

        /// <summary>
        /// Uses the default wait and reboot values. The four-argument overload lets the caller
        /// supply both.
        /// </summary>
        public WatchDog(uint TimeOut, WatchDogAction Action)
        {
            hWD			= new IntPtr(INVALID_HANDLE_VALUE);
            hWatchDog	= new WatchDogFunc();

            // After the cast to uint, a negative action wraps to a large value, so −1 becomes
            // 4294967295 and is rejected along with anything above 2.
            if ((uint)Action < 0 || (uint)Action > 2)
                throw new ArgumentException();

            // The timer is created with the fixed name "WD". The returned handle is the only link
            // between this object and the timer.
            hWD = hWatchDog.CreateWatchDogTimer("WD", TimeOut, TIME_TO_WAIT, (uint)Action, HAL_REBOOT_PARAM);
            // Comparing against −1 detects creation failure, and throwing guarantees a constructed
            // instance holds a timer handle.
            if (hWD == new IntPtr(INVALID_HANDLE_VALUE))
                throw new Exception("[WatchDog]CreateWatchDogTimer failed");
        }

        public WatchDog(uint TimeOut, WatchDogAction Action, uint TimeToWait, uint HALRebootParam)
        {
            hWD			= new IntPtr(INVALID_HANDLE_VALUE);
            hWatchDog	= new WatchDogFunc();

            if ((uint)Action < 0 || (uint)Action > 2)
                throw new ArgumentException();

            hWD = hWatchDog.CreateWatchDogTimer("WD", TimeOut, TimeToWait, (uint)Action, HALRebootParam);
            if (hWD == new IntPtr(INVALID_HANDLE_VALUE))
                throw new Exception("[WatchDog]CreateWatchDogTimer failed");
        }

        /// <summary>
        /// These operations return the native result instead of throwing, so callers must check the
        /// bool.
        /// </summary>
        public override bool Start() { return hWatchDog.StartWatchDogTimer(hWD); }
        public override bool Refresh() { return hWatchDog.RefreshWatchDogTimer(hWD); }
        public override bool Stop() { return hWatchDog.StopWatchDogTimer(hWD); }

    } // End WatchDog

} // End namespace
