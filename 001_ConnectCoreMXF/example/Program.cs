/*
 * Runs the board's SPI, I2C, ADC and real-time-clock classes one after another and prints what
 * each gives back. The order within each step matters: settings and inputs are set before the
 * transfer, sample or read-back that shows them.
 */
using System;
using Fentetor.Drivers.ConnectCore_MXF;
using Fentetor.Imported;

namespace Example
{
    // Drives the library's classes on the stand-in board (stubs/WindowsCE) and prints what came back
    static class Program
    {
        static void Main()
        {
            SPI spi = new SPI(SPI.SPIPort.SPI3);
            spi.EnableLoopback = true;
            // Only five bytes are sent and printed, so rx must be at least as long as tx for the
            // prints below to stay in range.
            byte[] tx = { 0x12, 0x34, 0x56, 0x78, 0x9A };
            byte[] rx = new byte[tx.Length];
            spi.Transfer(ref tx, ref rx, tx.Length);
            Console.WriteLine("SPI3 loopback sent " + BitConverter.ToString(tx, 0, 5) + ", received " + BitConverter.ToString(rx, 0, 5));

            I2C i2c = new I2C(I2C.I2CPort.I2C1);
            i2c.Addr = 0x50;
            // The first byte, 0x10, is the location and the rest is data, so the print below
            // starts at index 1 and shows CA-FE.
            byte[] write = { 0x10, 0xCA, 0xFE };
            i2c.Write(ref write, write.Length);
            byte[] register = { 0x10 };
            byte[] read = new byte[2];
            // Sends the single location byte 0x10, then fills both bytes of read.
            i2c.WriteRead(ref register, 1, ref read, read.Length);
            Console.WriteLine("I2C1 slave 0x50 wrote " + BitConverter.ToString(write, 1) + " at 0x10, read back " + BitConverter.ToString(read));

            ADC adc = new ADC(ADC.ADCChannel.Channel1);
            // The input is set after the ADC object exists and before Sample is read, so the
            // printed sample is taken with 2048 applied.
            Board.SetADCInput(1, 2048);
            Console.WriteLine("ADC1 channel 1 input 2048, Sample " + adc.Sample);

            RTC rtc = new RTC();
            // SystemTimeStruct is a struct, so time is a copy: changing Year alters nothing until
            // it is assigned back on the next lines and read again.
            Fentetor.Drivers.RTC.SystemTimeStruct time = rtc.LocalTime;
            time.Year = 2030;
            rtc.LocalTime = time;
            time = rtc.LocalTime;
            // D4 and D2 pad with zeros, so year 2030 and month 3 print as 2030-03; DayWeek prints
            // as its enum name.
            Console.WriteLine(string.Format("RTC set to 2030, reads {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2} {6}",
                time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.DayWeek));
        }
    }
}
