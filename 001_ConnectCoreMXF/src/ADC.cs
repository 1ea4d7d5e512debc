/*
 * Wraps a Windows stream driver for an analog-to-digital converter. The constructor opens the
 * device "ADC1:" and then sends channel, averaging count, skip count, sample period and mode to
 * the driver, each as a 4-byte value under its own control code. Each configuration property
 * checks its value, sends the matching control code and only then updates its cached field, so a
 * failed call leaves the cached value as it was. Sample reads two bytes from the same handle and
 * returns them widened to 32 bits. Each driver failure shown here raises an exception whose
 * message starts with "[ADC]".
 */
using System;
using Fentetor.Drivers;
using Fentetor.Common;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF
{
    #region ### ADC ###

    /// <summary>
    /// The device is opened in the constructor and kept in hADC for the life of the object; every
    /// property setter and the Sample getter use that one handle.
    /// </summary>
    public class ADC : Fentetor.Drivers.ADC
    {
        #region __members___

        /// <summary>
        /// Limits checked by the setters: at most 10 samples skipped, at most 10 samples averaged,
        /// and a period of at least 10 ms. The constructor's starting values of 1, 3 and 200 fall
        /// inside them.
        /// </summary>
        private const uint MAX_SAMPLES_SKIP = 10;
        private const uint ADC_MAX_SAMPLES_AVG = 10;
        private const uint ADC_MIN_SAMPLE_PERIOD_MS = 10;

        /// <summary>
        /// The channel number is sent to the driver as it is, with the select-channel control code;
        /// the device opened is "ADC1:" whichever of the three channels is chosen.
        /// </summary>
        public enum ADCChannel : uint
        {
            Channel0 = 0, 
            Channel1 = 1,
            Channel2 = 2,
        }

        /// <summary>
        /// These numeric values are what the constructor and the Mode setter send to the driver,
        /// which is why the setter accepts only 0 and 1.
        /// </summary>
        public enum ADCMode : uint
        {
            /// <summary>
            /// One Shoot mode
            /// </summary>
            OneShoot = 0,
            /// <summary>
            /// Periodic aquisition
            /// </summary>
            Periodic = 1,
        }
        /// <summary>
        /// Cached copies of the last values the driver accepted; the getters return these without
        /// asking the device. CurrentMode is not assigned in the constructor, but its default of 0
        /// equals OneShoot, the mode the constructor sends.
        /// </summary>
        private uint CurrentAverageSamples;
        private uint CurrentSamplesToSkip;
        private uint CurrentSamplePeriod;
        private ADCMode CurrentMode;
        private Fentetor.Common.DriverIO hADC;
        #endregion    
        /// <summary>
        /// Micro driver IOCTL to select ADC channel
        /// </summary>
        private static UInt32 IOCTL_ADC_SELECT_CHANNEL
        {
            // Each control code is built again on every access from the same device type, buffered
            // I/O and any-access rights; only the function code, 0x800 to 0x804, differs between
            // the five requests.
            get { return WINIOCTL_H.CTL_CODE((DeviceType)0x8006, 0x800, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
        }

        private static UInt32 IOCTL_ADC_SET_NUM_AVG
        {
            get { return WINIOCTL_H.CTL_CODE((DeviceType)0x8006, 0x801, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
        }

        private static UInt32 IOCTL_ADC_SET_NUM_SKIP
        {
            get { return WINIOCTL_H.CTL_CODE((DeviceType)0x8006, 0x802, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
        }

        private static UInt32 IOCTL_ADC_SET_SAMPLE_PERIOD_MS
        {
            get 
            { 
                return WINIOCTL_H.CTL_CODE((DeviceType)0x8006, 
                    0x803, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        private static UInt32 IOCTL_ADC_SET_MODE
        {
            get 
            { 
                return WINIOCTL_H.CTL_CODE((DeviceType)0x8006, 0x804,
                    MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        /// <summary>
        /// The order of steps is open, select channel, then averaging, skip, period and mode. Every
        /// control call passes 0 as the output length, so no data is expected back. The locals
        /// match the initial field values, so the cached properties agree with what the driver was
        /// told. Any failing step throws, and the constructor ends without a usable object.
        /// </summary>
        public ADC(ADCChannel Channel)
        {
            this.CurrentAverageSamples = 3;
            this.CurrentSamplesToSkip = 1;
            this.CurrentSamplePeriod = 200;
            this.hADC = new Fentetor.Common.DriverIO();

            UInt32 averageSamples = 3;
            UInt32 samplesToSkip = 1;
            UInt32 samplePeriod = 200;
            ADCMode mode = ADCMode.OneShoot;

            #region * Open ADC driver *

            if (hADC.CreateFile("ADC1:",
                                Fentetor.Common.GenericAccessRights.GENERIC_READ | Fentetor.Common.GenericAccessRights.GENERIC_WRITE,
                                Fentetor.Common.ShareMode.NoShare,
                                Fentetor.Common.CreationDisposition.OPEN_EXISTING,
                                Fentetor.Common.FileAttrib.FILE_ATTRIBUTE_NORMAL
                                ) == false)
            {
                throw new Exception("[ADC]CreateFile failed");
            }

            #endregion


            // A single 4-byte buffer serves as both input and output for all five control calls
            // and is overwritten before each one.
            byte[] inBuffer = new byte[4];

            #region * Select ADC channel *

            Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, (UInt32)Channel, true);
            if (hADC.DeviceIOControl(IOCTL_ADC_SELECT_CHANNEL, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
            {
                throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SELECT_CHANNEL failed");
            }

            #endregion

            #region * Number of sample to do an Average *

            Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, averageSamples, true);
            if (hADC.DeviceIOControl(IOCTL_ADC_SET_NUM_AVG, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
            {
                throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_NUM_AVG failed");
            }

            #endregion

            #region * Number of sample to skip *

            Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, samplesToSkip, true);
            if (hADC.DeviceIOControl(IOCTL_ADC_SET_NUM_SKIP, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
            {
                throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_NUM_SKIP failed");
            }

            #endregion

            #region * Sample Period *

            Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, samplePeriod, true);
            if (hADC.DeviceIOControl(IOCTL_ADC_SET_SAMPLE_PERIOD_MS, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
            {
                throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_SAMPLE_PERIOD_MS failed");
            }

            #endregion

            #region * ADC Mode *

            Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, (UInt32)mode, true);
            if (hADC.DeviceIOControl(IOCTL_ADC_SET_MODE, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
            {
                throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_MODE failed");
            }

            #endregion

        }
        #region __properties__

        public UInt32 AverageSamples
        {
            get { return CurrentAverageSamples; }
            set
            {
                // Accepts 1 to 10. Zero is rejected, and so is anything above ADC_MAX_SAMPLES_AVG:
                // 10 passes and 11 throws ArgumentOutOfRangeException.
                if (value <= 0 || value > ADC_MAX_SAMPLES_AVG)
                    throw new ArgumentOutOfRangeException();

                byte[] inBuffer = new byte[4];
                Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, value, true);
                if (hADC.DeviceIOControl(IOCTL_ADC_SET_NUM_AVG, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
                {
                    throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_NUM_AVG failed");
                }
                // The cached value changes only after the driver accepts the new count, which
                // keeps the getter consistent with the device.
                this.CurrentAverageSamples = value;
            }
        }

        public UInt32 SamplesToSkip
        {
            get { return CurrentSamplesToSkip; }
            set
            {
                // Only the upper limit can fail for an unsigned value, so 0 to 10 pass and 11
                // throws.
                if (value < 0 || value > MAX_SAMPLES_SKIP)
                    throw new ArgumentOutOfRangeException();

                byte[] inBuffer = new byte[4];
                Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, value, true);
                if (hADC.DeviceIOControl(IOCTL_ADC_SET_NUM_SKIP, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
                {
                    throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_NUM_SKIP failed");
                }
                this.CurrentSamplesToSkip = value;
            }
        }

        public UInt32 SamplePeriod
        {
            get { return CurrentSamplePeriod; }
            set
            {
                // Only a lower limit applies: 9 throws, while 10 or any larger value goes to the
                // driver unchanged.
                if (value < ADC_MIN_SAMPLE_PERIOD_MS)
                    throw new ArgumentOutOfRangeException();

                byte[] inBuffer = new byte[4];
                Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, value, true);
                if (hADC.DeviceIOControl(IOCTL_ADC_SET_SAMPLE_PERIOD_MS, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
                {
                    throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_SAMPLE_PERIOD_MS failed");
                }
                this.CurrentSamplePeriod = value;
            }
        }

        public ADCMode Mode
        {
            get { return CurrentMode; }
            set
            {
                // Only the two defined values, 0 and 1, pass; any other integer cast to ADCMode
                // throws before the driver is called.
                if ((UInt32)value < 0 || (UInt32)value > 1)
                    throw new ArgumentOutOfRangeException();
                byte[] inBuffer = new byte[4];
                Fentetor.Common.FentetorMath.UintToBuff(inBuffer, 0, (UInt32)value, true);
                if (hADC.DeviceIOControl(IOCTL_ADC_SET_MODE, ref inBuffer, inBuffer.Length, ref inBuffer, 0) == false)
                {
                    throw new Exception("[ADC]DeviceIOControl IOCTL_ADC_SET_MODE failed");
                }
                this.CurrentMode = value;
            }
        }

        public UInt32 Sample
        {
            get
            {
                UInt16 adcValue;
                byte[] adcBuff = new byte[2];
                // Reads exactly two bytes per call; a return of -1 from ReadFile is treated as
                // failure.
                if (this.hADC.ReadFile(adcBuff, adcBuff.Length) == -1)
                {
                    throw new Exception("[ADC]ReadFile failed");
                }
                // The two bytes are decoded with the same flag used when commands are encoded,
                // then cast to UInt16 before widening, so the result always lies between 0 and
                // 65535.
                adcValue = (UInt16)FentetorMath.BuffToShort(adcBuff, 0, true);
                return (adcValue);
            }
        }

        #endregion
    }
    #endregion
}
