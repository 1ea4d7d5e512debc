using System;
using Fentetor.Drivers.ConnectCore_MXF;
using Fentetor.Imported;
using Xunit;
using SystemTimeStruct = Fentetor.Drivers.RTC.SystemTimeStruct;

namespace ConnectCore_MXF.Tests
{
    // The library's classes on the stand-in board (stubs/WindowsCE)
    public class DriverTests
    {
        /// <summary>
        /// In 16-bit mode the count is still in bytes. Six bytes go out and six come back, and
        /// Transfer returns the count asked.
        /// </summary>
        [Fact]
        public void SPI3_Loopback_ExchangesExactlyTheWordsAsked()
        {
            SPI spi = new SPI(SPI.SPIPort.SPI3);
            spi.BitCount = SPI.BitCountValue._16BitsTransfer;
            spi.EnableLoopback = true;
            byte[] tx = { 1, 2, 3, 4, 5, 6 };
            // The two 0xEE bytes past the count show that Transfer writes nothing beyond the count
            // it was given.
            byte[] rx = { 0xEE, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE };

            Assert.Equal(6, spi.Transfer(ref tx, ref rx, 6));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0xEE, 0xEE }, rx);
        }

        [Fact]
        public void ESPI_TransfersWholeBurstsWithAndWithoutLoopback()
        {
            eSPI spi = new eSPI(eSPI.SPIPort.SPI2, 1000000, eSPI.SPIMode.Mode3, eSPI.SSPolarity.High);
            spi.BurstLength = eSPI.BurstLengthValue._32bits;
            spi.EnableLoopback = true;
            byte[] tx = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] rx = new byte[8];
            // A count of 5 still fills all eight bytes of rx, because the transfer runs in whole
            // 4-byte bursts (two here). The return value is still the 5 asked.
            Assert.Equal(5, spi.Transfer(ref tx, ref rx, 5));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, rx);

            // more than 512 bytes
            tx = new byte[600];
            // Only the last byte is marked, so the equality check proves the tail past the first
            // 512 bytes was also moved.
            tx[599] = 9;
            rx = new byte[600];
            Assert.Equal(600, spi.Transfer(ref tx, ref rx, 600));
            Assert.Equal(tx, rx);

            // With loopback off, every received byte reads 0xFF. The 5-byte request again fills
            // both whole bursts, all eight bytes.
            spi.EnableLoopback = false;
            rx = new byte[8];
            spi.Transfer(ref tx, ref rx, 5);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, rx);
        }

        [Fact]
        public void SPI_RefusesPortsTheClassDoesNotServe()
        {
            // The exception messages are compared word for word, so any change to their text
            // breaks these checks.
            Assert.Equal("[SPI]Invalid SPI device", Assert.Throws<Exception>(() => new SPI(SPI.SPIPort.SPI1)).Message);
            Assert.Equal("[eSPI]Invalid SPI device for this platform",
                         Assert.Throws<Exception>(() => new eSPI(eSPI.SPIPort.SPI3)).Message);
        }

        [Fact]
        public void Transfer_RefusesNullBuffersAndNegativeCounts()
        {
            eSPI spi = new eSPI(eSPI.SPIPort.SPI1);
            byte[] buffer = new byte[4];
            byte[] none = null;
            // The in buffer is checked before the out buffer, and each null gets its own message.
            Assert.Equal("[eSPI]InBuffer is null", Assert.Throws<Exception>(() => spi.Transfer(ref none, ref buffer, 4)).Message);
            Assert.Equal("[eSPI]OutBuffer is null", Assert.Throws<Exception>(() => spi.Transfer(ref buffer, ref none, 4)).Message);
            Assert.Equal("[SPI]Invalid NumBytes value",
                         Assert.Throws<Exception>(() => new SPI(SPI.SPIPort.SPI3).Transfer(ref buffer, ref buffer, -1)).Message);
            Assert.Equal("[I2C]Invalid count value",
                         Assert.Throws<Exception>(() => new I2C(I2C.I2CPort.I2C2).Read(ref buffer, -1)).Message);
        }

        [Fact]
        public void I2C_WritesASlaveAndReadsItBack()
        {
            I2C i2c = new I2C(I2C.I2CPort.I2C1);
            // The first byte of a write sets the register pointer. Here 0x20 is followed by three
            // data bytes.
            i2c.Addr = 0x51;
            byte[] write = { 0x20, 0xAA, 0xBB, 0xCC };
            Assert.True(i2c.Write(ref write, write.Length));
            Assert.Equal(0, i2c.Result);

            byte[] read = new byte[3];
            Assert.True(i2c.Read(ref read, 3));
            // The read returns from the pointer the last write left at 0x20.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, read);

            byte[] register = { 0x21 };
            read = new byte[2];
            // Writing register 0x21 and reading two bytes returns the data stored from 0x21, which
            // is BB CC.
            Assert.True(i2c.WriteRead(ref register, 1, ref read, 2));
            Assert.Equal(new byte[] { 0xBB, 0xCC }, read);

            // a write of more than four bytes before the read
            byte[] longWrite = { 0x30, 1, 2, 3, 4 };
            read = new byte[4];
            // A read after a 5-byte write at 0x30 returns the four data bytes that follow the
            // register byte.
            Assert.True(i2c.WriteRead(ref longWrite, longWrite.Length, ref read, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read);

            // an array longer than the 512-byte packet buffer, with a small count
            byte[] large = new byte[600];
            large[0] = 0x21;
            // Only the count is used, not the array length. Writing 1 byte sets the pointer to
            // 0x21, and the 2-byte read lands at the start of the large array.
            Assert.True(i2c.Write(ref large, 1));
            Assert.True(i2c.Read(ref large, 2));
            Assert.Equal(new byte[] { 0xBB, 0xCC }, SubArray(large, 2));

            // another port reaches its own bus, not the first one opened
            I2C other = new I2C(I2C.I2CPort.I2C2);
            other.Addr = 0x51;
            read = new byte[2];
            Assert.True(other.WriteRead(ref register, 1, ref read, 2));
            // Nothing was written on the second bus, so its read comes back as zeros.
            Assert.Equal(new byte[2], read);
        }

        [Fact]
        public void I2C_KeepsItsSettingsOnTheDriver()
        {
            I2C i2c = new I2C(I2C.I2CPort.I2C3);
            bool master = false, slave = true;
            // slave starts true, so the later check proves that SetMasterMode clears it.
            Assert.True(i2c.SetSlaveMode());
            Assert.True(i2c.IsSlave(ref slave) && slave);
            Assert.True(i2c.SetMasterMode());
            Assert.True(i2c.IsMaster(ref master) && master);
            Assert.True(i2c.IsSlave(ref slave) && !slave);

            i2c.ClockRate = 0xABCD;
            // Frequency is set between the ClockRate write and its check, which shows it leaves
            // ClockRate unchanged.
            i2c.Frequency = 400000;
            i2c.SelfAddress = 0x3C;
            // 70000 is above 16 bits, so SlaveSize must hold it whole.
            i2c.SlaveSize = 70000;
            Assert.Equal(0xABCD, i2c.ClockRate);
            Assert.Equal(0x3C, i2c.SelfAddress);
            Assert.Equal(70000u, i2c.SlaveSize);
            Assert.True(i2c.Reset() && i2c.EnableSlave() && i2c.DisableSlave());

            Assert.True(i2c.SetSlaveText(new byte[] { 7, 8, 9 }));
            byte[] text = new byte[8];
            // The return value is the length that was set (3), not the size of the 8-byte buffer.
            Assert.Equal(3, i2c.GetSlaveText(ref text));
            Assert.Equal(new byte[] { 7, 8, 9 }, SubArray(text, 3));
        }

        [Fact]
        public void HSI2C_WritesASlaveAndReadsItBack()
        {
            HSI2C hsi2c = new HSI2C(HSI2C.HSI2CPort.HSI2C1);
            hsi2c.Addr = 0x68;
            byte[] write = { 0x05, 0x11, 0x22 };
            Assert.True(hsi2c.Write(ref write, write.Length));

            byte[] read = new byte[2];
            Assert.True(hsi2c.Read(ref read, 2));
            Assert.Equal(new byte[] { 0x11, 0x22 }, read);
            Assert.Equal(0, hsi2c.Result);

            byte[] large = new byte[600];
            large[0] = 0x05;
            Assert.True(hsi2c.Write(ref large, 1));
            Assert.True(hsi2c.Read(ref large, 2));
            Assert.Equal(new byte[] { 0x11, 0x22 }, SubArray(large, 2));
        }

        [Fact]
        public void ADC_SamplesTheSelectedChannelAndChecksItsSettings()
        {
            ADC adc = new ADC(ADC.ADCChannel.Channel2);
            // This sets what channel 2 reads. Sample must return it unchanged when AverageSamples
            // is 10.
            Board.SetADCInput(2, 0x0ABC);
            adc.AverageSamples = 10;
            adc.SamplesToSkip = 0;
            adc.SamplePeriod = 10;
            adc.Mode = ADC.ADCMode.Periodic;
            Assert.Equal(0x0ABCu, adc.Sample);

            // The accepted ranges: AverageSamples 1 to 10, SamplesToSkip at most 10, SamplePeriod
            // at least 10, Mode below 2.
            Assert.Throws<ArgumentOutOfRangeException>(() => adc.AverageSamples = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => adc.AverageSamples = 11);
            Assert.Throws<ArgumentOutOfRangeException>(() => adc.SamplesToSkip = 11);
            Assert.Throws<ArgumentOutOfRangeException>(() => adc.SamplePeriod = 9);
            Assert.Throws<ArgumentOutOfRangeException>(() => adc.Mode = (ADC.ADCMode)2);
            // A rejected value leaves the last accepted one in place.
            Assert.Equal(10u, adc.AverageSamples);
        }

        [Fact]
        public void PowerManagement_SendsEachRequestToPWR1()
        {
            PowerManagement pm = new PowerManagement();
            // Board.PowerRequest keeps only the most recent request.
            pm.Suspend();
            Assert.Equal("Suspend", Board.PowerRequest);
            pm.Warm();
            Assert.Equal("Warm", Board.PowerRequest);
            pm.Reset();
            Assert.Equal("Reset", Board.PowerRequest);
        }

        [Fact]
        public void RTC_SetsAndReadsTheClockAndAlarms()
        {
            RTC rtc = new RTC();
            // Time never sets DayWeek, so the value checked below is computed. 14 July 2031 falls
            // on a Monday.
            SystemTimeStruct time = Time(2031, 7, 14, 9, 30);
            rtc.LocalTime = time;
            SystemTimeStruct local = rtc.LocalTime;
            Assert.Equal(new short[] { 2031, 7, 14, 9, 30 }, new[] { local.Year, local.Month, local.Day, local.Hour, local.Minute });
            Assert.Equal(Fentetor.Drivers.RTC.DayOfWeek.Monday, local.DayWeek);

            rtc.SystemTime = time;
            Assert.Equal(30, rtc.SystemTime.Minute);

            Assert.True(rtc.Alarm("\\Windows\\app.exe", Time(2032, 1, 2, 3, 4)));
            // The alarm is stored with seconds at zero, keyed by the application path.
            Assert.Equal(new DateTime(2032, 1, 2, 3, 4, 0), coredll.Alarms["\\Windows\\app.exe"]);
            Assert.True(rtc.DeleteAlarm("\\Windows\\app.exe"));
            Assert.False(coredll.Alarms.ContainsKey("\\Windows\\app.exe"));
        }

        [Fact]
        public void RTC_RefusesInvalidTimes()
        {
            RTC rtc = new RTC();
            SystemTimeStruct time = Time(2031, 7, 14, 9, 30);
            // Each invalid field is refused: month 13, year 1999, minute 60, hour 24.
            time.Month = 13;
            Assert.Equal("[RTC]Invalid SystemTime structure", Assert.Throws<Exception>(() => rtc.LocalTime = time).Message);
            time = Time(1999, 7, 14, 9, 30);
            Assert.Throws<Exception>(() => rtc.SystemTime = time);
            time = Time(2031, 7, 14, 9, 60);
            Assert.Throws<Exception>(() => rtc.Alarm("app", time));
            time = Time(2031, 7, 14, 24, 0);
            Assert.Throws<Exception>(() => rtc.Alarm("app", time));
        }

        [Fact]
        public void WatchDog_StartsRefreshesAndStops()
        {
            WatchDog wd = new WatchDog(5000, Fentetor.Drivers.WatchDogAction.ResetDevice);
            Assert.True(wd.Start());
            Assert.True(wd.Refresh());
            Assert.True(wd.Stop());
            // An undefined action value (3) is refused in the constructor with ArgumentException.
            Assert.Throws<ArgumentException>(() => new WatchDog(5000, (Fentetor.Drivers.WatchDogAction)3));
        }

        /// <summary>
        /// Fields not set here keep their default of zero.
        /// </summary>
        private static SystemTimeStruct Time(short year, short month, short day, short hour, short minute)
        {
            SystemTimeStruct time = new SystemTimeStruct();
            time.Year = year;
            time.Month = month;
            time.Day = day;
            time.Hour = hour;
            time.Minute = minute;
            return time;
        }

        /// <summary>
        /// Copies the first length bytes. It throws if length is larger than the buffer.
        /// </summary>
        private static byte[] SubArray(byte[] buffer, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(buffer, part, length);
            return part;
        }
    }
}
