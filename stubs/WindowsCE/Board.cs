// STAND-IN: the ConnectCore i.MX board's device drivers, which can't be had off the device. Each
// device keeps what its IOCTLs set and follows the packets' 4-byte pointers through StructBuilder
// addresses, as the real drivers do in the device's memory.
using System;
using System.Collections.Generic;
using Fentetor.Common;

namespace Fentetor.Imported
{
    public static class Board
    {
        private static readonly AdcDevice adc = new AdcDevice();
        private static readonly PowerDevice power = new PowerDevice();
        private static readonly Dictionary<string, Device> devices = new Dictionary<string, Device>
        {
            { "SPI1:", new SpiDevice(false) },
            { "SPI2:", new SpiDevice(false) },
            { "SPI3:", new SpiDevice(true) },
            { "I2C1:", new I2cDevice() },
            { "I2C2:", new I2cDevice() },
            { "I2C3:", new I2cDevice() },
            { "HIC1:", new I2cDevice() },
            { "ADC1:", adc },
            { "PWR1:", power }
        };

        // Returns null for a name the board has no driver for
        public static Device Open(string name)
        {
            Device device;
            devices.TryGetValue(name, out device);
            return device;
        }

        // The level at an ADC channel's input, as the next sample reads it
        public static void SetADCInput(uint channel, ushort level)
        {
            adc.Input[channel] = level;
        }

        // The last request PWR1: took: "Suspend", "Reset" or "Warm"
        public static string PowerRequest
        {
            get { return power.Request; }
        }

        public abstract class Device
        {
            // Returns the output bytes, or null when the driver fails the call
            public abstract byte[] IoControl(uint function, byte[] input);

            public virtual byte[] Read(int count)
            {
                return null;
            }
        }

        private static uint Word(byte[] buffer, int offset)
        {
            return FentetorMath.BuffToUint(buffer, offset, true);
        }

        private static byte[] WordBytes(uint value, int size)
        {
            byte[] buffer = new byte[4];
            FentetorMath.UintToBuff(buffer, 0, value, true);
            Array.Resize(ref buffer, size);
            return buffer;
        }

        #region * SPI *

        // Exchange packet: bus configuration pointer 0, TX pointer 4, RX pointer 8, word count 12.
        // The word length sits at offset 8 of the configuration: BitCount - 1 for SPI3, bits for the eSPI ports.
        private class SpiDevice : Device
        {
            private readonly bool bitCountLessOne;
            private bool loopback;

            public SpiDevice(bool bitCountLessOne)
            {
                this.bitCountLessOne = bitCountLessOne;
            }

            public override byte[] IoControl(uint function, byte[] input)
            {
                switch (function)
                {
                    case 3030:
                        uint bits = Word(StructBuilder.Read(Word(input, 0), 12), 8) + (this.bitCountLessOne ? 1u : 0u);
                        int count = (int)(Word(input, 12) * ((bits + 7) / 8));
                        byte[] rx = new byte[count];
                        if (this.loopback)
                        {
                            rx = StructBuilder.Read(Word(input, 4), count);
                        }
                        else
                        {
                            // nothing on the bus: MISO stays high
                            for (int i = 0; i < count; i++)
                            {
                                rx[i] = 0xFF;
                            }
                        }
                        StructBuilder.Write(Word(input, 8), rx);
                        return new byte[0];
                    case 3031:
                        this.loopback = true;
                        return new byte[0];
                    case 3032:
                        this.loopback = false;
                        return new byte[0];
                }
                return null;
            }
        }

        #endregion

        #region * I2C and HSI2C *

        // Transfer block: packets pointer 0, packet count 4. Each packet is 16 bytes: address 0, rw 1,
        // buffer pointer 4, 2-byte length 8, result pointer 12. Each slave is a 256-byte memory whose
        // register pointer is set by the first byte of a write.
        private class I2cDevice : Device
        {
            private readonly Dictionary<byte, byte[]> slaves = new Dictionary<byte, byte[]>();
            private readonly Dictionary<byte, byte> pointers = new Dictionary<byte, byte>();
            private bool master = true;
            private ushort clockRate;
            private uint frequency;
            private byte selfAddress;
            private uint slaveSize;
            private byte[] slaveText = new byte[0];

            public override byte[] IoControl(uint function, byte[] input)
            {
                switch (function)
                {
                    case 3000: this.master = false; break;
                    case 3001: this.master = true; break;
                    case 3002: return new byte[] { (byte)(this.master ? 1 : 0) };
                    case 3003: return new byte[] { (byte)(this.master ? 0 : 1) };
                    case 3004: return WordBytes(this.clockRate, 2);
                    case 3005: this.clockRate = (ushort)FentetorMath.BuffToShort(input, 0, true); break;
                    case 3006: this.frequency = Word(input, 0); break;
                    case 3007: this.selfAddress = input[0]; break;
                    case 3008: return new byte[] { this.selfAddress };
                    case 3009: this.Transfer(input); break;
                    case 3010: // reset
                    case 3011: // enable slave
                    case 3012: // disable slave
                        break;
                    case 3013: this.slaveText = input; break;
                    case 3014: return this.slaveText;
                    case 3015: this.slaveSize = Word(input, 0); break;
                    case 3016: return WordBytes(this.slaveSize, 4);
                    default: return null;
                }
                return new byte[0];
            }

            private void Transfer(byte[] block)
            {
                for (uint i = 0; i < Word(block, 4); i++)
                {
                    byte[] packet = StructBuilder.Read(Word(block, 0) + 16 * i, 16);
                    byte address = packet[0];
                    int length = packet[8] | (packet[9] << 8);
                    if (!this.slaves.ContainsKey(address))
                    {
                        this.slaves[address] = new byte[256];
                        this.pointers[address] = 0;
                    }
                    byte[] memory = this.slaves[address];
                    if (packet[1] == 1)
                    {
                        byte[] data = StructBuilder.Read(Word(packet, 4), length);
                        if (length > 0)
                        {
                            this.pointers[address] = data[0];
                        }
                        for (int n = 1; n < length; n++)
                        {
                            memory[(this.pointers[address] + n - 1) & 0xFF] = data[n];
                        }
                    }
                    else
                    {
                        byte[] data = new byte[length];
                        for (int n = 0; n < length; n++)
                        {
                            data[n] = memory[(this.pointers[address] + n) & 0xFF];
                        }
                        StructBuilder.Write(Word(packet, 4), data);
                    }
                    StructBuilder.Write(Word(packet, 12), new byte[4]);
                }
            }
        }

        #endregion

        #region * ADC *

        private class AdcDevice : Device
        {
            public readonly ushort[] Input = new ushort[3];
            private uint channel, average, skip, period, mode;

            public override byte[] IoControl(uint function, byte[] input)
            {
                uint value = Word(input, 0);
                switch (function)
                {
                    case 0x800:
                        if (value >= this.Input.Length)
                        {
                            return null;
                        }
                        this.channel = value;
                        break;
                    case 0x801: this.average = value; break;
                    case 0x802: this.skip = value; break;
                    case 0x803: this.period = value; break;
                    case 0x804: this.mode = value; break;
                    default: return null;
                }
                return new byte[0];
            }

            public override byte[] Read(int count)
            {
                return (count < 2) ? null : WordBytes(this.Input[this.channel], 2);
            }
        }

        #endregion

        #region * Power management *

        private class PowerDevice : Device
        {
            public string Request;

            public override byte[] IoControl(uint function, byte[] input)
            {
                switch (function)
                {
                    case 2064: this.Request = "Suspend"; break;
                    case 2065: this.Request = "Reset"; break;
                    case 2066: this.Request = "Warm"; break;
                    default: return null;
                }
                return new byte[0];
            }
        }

        #endregion
    }
}
