/*
 * Drives an SPI controller through a Windows stream driver. A constructor opens the port and fills
 * an in-memory bus configuration: clock polarity and phase taken from the SPI mode, bit rate, chip
 * select and word size. Most public properties change only that in-memory copy. Transfer is where
 * the configuration reaches the device: it stores the transmit and receive arrays, works out the
 * word count, packs everything through the nested SPI_XCH_PKT_T builder and sends it with the
 * exchange control code, then unpacks the buffer and copies the data back into the caller's
 * arrays. Loopback is sent at once, through its own control codes.
 */
using System;
using System.Text;
using Fentetor.Drivers;
using Fentetor.Common;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF
{
    #region ### SPI ###
 
    /// <summary>
    /// Each instance owns one open handle to the SPI3 device. Settings accumulate in SPIXP and are
    /// sent with every Transfer, so a setting changed between two transfers applies from the next
    /// one.
    /// </summary>
    public class SPI : Fentetor.Drivers.SPI
    {

        #region __members__
        /// <summary>
        /// Stored as a byte in the bus configuration; ConfigSPI sets 3 for SPI3.
        /// </summary>
        public enum SPIChipSelect : uint
        {
            CS0 = 0,
            CS1 = 1,
            CS2 = 2, 
            CS3 = 3,
        }


        /// <summary>
        /// Each value is the word length in bits minus one, and Transfer divides by value plus one:
        /// 0x07 gives 8-bit words, 0x1F gives 32-bit words and 0x00 gives single bits.
        /// </summary>
        public enum BitCountValue : byte
        {
            _1BitTransfer = 0x00,
            _8BitsTransfer = 0x07, // default
            _16BitsTransfer = 0x0F,
            _32BitsTransfer = 0x1F
        }


        /// <summary>
        /// Kept as the SSPOL flag: High becomes true, Low becomes false.
        /// </summary>
        public enum SSPolarity : uint
        {
            Low = 0x00,  // default
            High = 0x01
        }


        /// <summary>
        /// Kept as the SSCTL flag: InsertPulse becomes true, StaysAsserted becomes false.
        /// </summary>
        public enum SSControl : uint
        {
            StaysAsserted = 0x00, // default
            InsertPulse = 0x01
        }


        /// <summary>
        /// Stored unchanged as the DRCTL byte.
        /// </summary>
        public enum DRCTLvalue : byte
        {
            DontCare = 0x00,
            FallingEdge = 0x01,
            LowLevel = 0x02
        }

        /// <summary>
        /// Managed form of the bus settings; each boolean here becomes a single byte, 1 or 0, when
        /// packed for the driver.
        /// </summary>
        private struct SPIBusConfig
        {
            public byte ChipSelect;
            public uint Freq;
            public byte BitCount;
            public bool SSPOL;
            public bool SSCTL;
            public bool POL;
            public bool PHA;
            public byte DRCTL;
            public bool UseDMA;
            public bool UsePolling;
        }

        /// <summary>
        /// Managed form of one exchange request: the bus settings, transmit and receive arrays, the
        /// word count and the event fields. It is a struct, so assigning it copies every field.
        /// </summary>
        private struct SPIXchPacket
        {
            public SPIBusConfig pBusConfig;
            public byte[] pTXBuf;
            public byte[] pRXBuf;
            public uint xchCnt;
            public string xchEvent;
            public uint xchEventLength;
        }

        // SPIMode inherited from base class Fentetor.Drivers.SPI

        private const byte SIO_SPI_CLKPHA_A = 0x00;
        /// <summary>
        /// Phase A gives PHA false and phase B gives PHA true.
        /// </summary>
        private const byte SIO_SPI_CLKPHA_B = 0x01;

        /// <summary>
        /// Note the numeric pairing: CLKPOL_LOW is 1 and CLKPOL_HIGH is 0. CLKPOL_LOW maps to POL
        /// true, so modes 2 and 3 set POL and modes 0 and 1 clear it.
        /// </summary>
        private const byte SIO_SPI_CLKPOL_LOW = 0x01;
        private const byte SIO_SPI_CLKPOL_HIGH = 0x00;


        /// <summary>
        /// The handle is opened in ConfigSPI; hEvent provides the wait used after an exchange.
        /// </summary>
        private DriverIO hSPI = new DriverIO();       
        private EventHandling hEvent = new EventHandling();

        // Freq is used as BitRate
        
        // SSPOL   0 => Low(default), 1 => High 
        // SSCTL   0 => Slave select line stays asserted(default), 1 => Master idles the SLAVE SELECT high, 
        //         master asserts slave select low, inserts delay of 32 SPI CLK cycles,  and then starts the transfer
                    
        // POL     0 => Low(default), 1 => High                         
        // PHA     0 => Data is captured on the first edge of the SCLK signal               
        // DRCTL   0 => Don't care(default), 1 => Falling Edge, 2 => Low Level
        private SPIBusConfig SPIBC = new SPIBusConfig();
        
        /// <summary>
        /// SPIXP holds the live configuration. Because it and its pBusConfig are struct fields, the
        /// setters change them in place. SPIBC is copied into it once, in ConfigSPI, and is not
        /// changed after that.
        /// </summary>
        private SPIXchPacket SPIXP = new SPIXchPacket();       
        /// <summary>
        /// Cached values returned by the Mode and BitRate getters, kept next to the copies in the
        /// bus configuration.
        /// </summary>
        private SPIMode InternalMode;
        private uint InternalBitRate;

        /// <summary>
        /// One packing builder is reused for every Transfer, and each call overwrites its fields.
        /// </summary>
        private SPI_XCH_PKT_T SPI_XP = new SPI_XCH_PKT_T();


        #endregion
        #region __driver IOCTLs__

        /// <summary>
        /// The exchange and loopback codes share device type 42 and differ only in the function
        /// code, 3030 to 3032.
        /// </summary>
        private static UInt32 CSPI_IOCTL_EXCHANGE
        {
            get
            {
                return WINIOCTL_H.CTL_CODE((DeviceType)42, 3030, 
                    MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS);
            }
        }

        private static UInt32 CSPI_IOCTL_ENABLE_LOOPBACK
        {
            get
            {
                return WINIOCTL_H.CTL_CODE((DeviceType)42, 3031,
                    MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS);
            }
        }

        private static UInt32 CSPI_IOCTL_DISABLE_LOOPBACK
        {
            get
            {
                return WINIOCTL_H.CTL_CODE((DeviceType)42, 3032,
                    MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS);
            }
        }

        #endregion

        public SPI(SPIPort SPInumber)
        {
            // Use 16mbps BitRate, SPI Mode = 0 and 
            // Chip Select polarity set to Low
            this.ConfigSPI(SPInumber, 16000000, 0, SSPolarity.Low);
        }

        /// <summary>
        /// The shorter constructors fill the missing arguments with mode 0 and low select polarity,
        /// then hand off to ConfigSPI.
        /// </summary>
        public SPI(SPIPort SPInumber, UInt32 BitRate)
        {
            this.ConfigSPI(SPInumber, BitRate, 0, SSPolarity.Low);

        }


        public SPI(SPIPort SPInumber, UInt32 BitRate, SPIMode Mode)
        {
            this.ConfigSPI(SPInumber, BitRate, Mode, SSPolarity.Low);

        }

        public SPI(SPIPort SPInumber, UInt32 BitRate, SPIMode Mode, SSPolarity Polarity)
        {
            this.ConfigSPI(SPInumber, BitRate, Mode, Polarity);

        }


        /// <summary>
        /// Opens the device and builds the first bus configuration. Only SPIPort.SPI3 is accepted;
        /// it opens "SPI3:" and sets chip select 3, and any other port throws before a handle is
        /// opened. Fields not set here keep the zero defaults of the copied SPIBC, so SSCTL and
        /// UsePolling start as false.
        /// </summary>
        private void ConfigSPI(SPIPort SPInumber, UInt32 BitRate, SPIMode Mode, SSPolarity Polarity)
        {
            // Copies the default-valued SPIBC into the packet, so every field starts at zero
            // before the code below fills it in.
            SPIXP.pBusConfig = SPIBC;
            string SPInum;
            uint Phase, ClockPolarity;

            switch (SPInumber)
            {
                case SPIPort.SPI3:
                    SPInum = "SPI3:";
                    SPIXP.pBusConfig.ChipSelect = 3;
                    break;

                default:
                    throw new Exception("[SPI]Invalid SPI device");

            }

            if (hSPI.CreateFile(SPInum,
                                Fentetor.Common.GenericAccessRights.GENERIC_READ | Fentetor.Common.GenericAccessRights.GENERIC_WRITE,
                                Fentetor.Common.ShareMode.NoShare,
                                Fentetor.Common.CreationDisposition.OPEN_EXISTING,
                                Fentetor.Common.FileAttrib.FILE_ATTRIBUTE_NORMAL
                                ) == false)
            {
                throw new Exception("[SPI]CreateFile failed");
            }

            // mode definition
            switch (Mode)
            {
                // Trace for Mode1: phase B and CLKPOL_HIGH (0) give PHA true and POL false. Mode2
                // gives PHA false and POL true.
                case SPIMode.Mode0:
                    Phase = SIO_SPI_CLKPHA_A;  // CPHA
                    ClockPolarity = SIO_SPI_CLKPOL_HIGH; //CPOL
                    this.InternalMode = SPIMode.Mode0;
                    break;
                case SPIMode.Mode1:
                    Phase = SIO_SPI_CLKPHA_B;
                    ClockPolarity = SIO_SPI_CLKPOL_HIGH;
                    this.InternalMode = SPIMode.Mode1;
                    break;
                case SPIMode.Mode2:
                    Phase = SIO_SPI_CLKPHA_A;
                    ClockPolarity = SIO_SPI_CLKPOL_LOW;
                    this.InternalMode = SPIMode.Mode2;
                    break;
                case SPIMode.Mode3:
                    Phase = SIO_SPI_CLKPHA_B;
                    ClockPolarity = SIO_SPI_CLKPOL_LOW;
                    this.InternalMode = SPIMode.Mode3;
                    break;
                default:
                    // The handle was opened above, so it is closed here before the exception
                    // leaves construction.
                    hSPI.CloseHandle();
                    throw new ArgumentException();
                   
            }

            // Polarity
            // POL     0 => Low(default), 1 => High 
            if (ClockPolarity == SIO_SPI_CLKPOL_LOW)
            {
                this.SPIXP.pBusConfig.POL = true;
            }
            else
            {
                this.SPIXP.pBusConfig.POL = false;
            }

            // PHA     0 => Data is captured on the first edge of the SCLK signal   
            if (Phase == SIO_SPI_CLKPHA_B)
            {
                this.SPIXP.pBusConfig.PHA = true;
            }
            else
            {
                this.SPIXP.pBusConfig.PHA = false;

            }

            // Chip Select (SS) polarity
            if (Polarity == SSPolarity.High)
            {
                this.SPIXP.pBusConfig.SSPOL = true;
            }
            else
            {
                this.SPIXP.pBusConfig.SSPOL = false;
            }

            // Bit rate
            this.SPIXP.pBusConfig.Freq = BitRate;
            // The bit rate is kept twice: in the packet for the driver and in InternalBitRate for
            // the getter.
            this.InternalBitRate = BitRate;

            // Defaults: 8-bit words, data-ready control DontCare, DMA on.
            this.SPIXP.pBusConfig.BitCount = (byte)BitCountValue._8BitsTransfer;
            this.SPIXP.pBusConfig.DRCTL = (byte)DRCTLvalue.DontCare;
            this.SPIXP.pBusConfig.UseDMA = true; //default

        }


        // pack SPI fields into a buffer to call it via DeviceIoControl
        private byte[] ConvertSPITPtoBuffer(SPI.SPIXchPacket spi_XchPacekt)
        {
            #region * packet SPIBusConfig *

            // Copies every bus field into the shared SPI_XP builder, turning each boolean into 1
            // or 0, and then copies the arrays and counts; GetBytes then produces the byte image
            // sent to the driver.
            this.SPI_XP.ChipSelect = spi_XchPacekt.pBusConfig.ChipSelect;
            this.SPI_XP.Freq = spi_XchPacekt.pBusConfig.Freq;
            this.SPI_XP.BitCount = spi_XchPacekt.pBusConfig.BitCount;
            this.SPI_XP.SSPOL = (spi_XchPacekt.pBusConfig.SSPOL == true) ? (byte)1 : (byte)0;
            this.SPI_XP.SSCTL = (spi_XchPacekt.pBusConfig.SSCTL == true) ? (byte)1 : (byte)0;
            this.SPI_XP.POL = (spi_XchPacekt.pBusConfig.POL == true) ? (byte)1 : (byte)0;
            this.SPI_XP.PHA = (spi_XchPacekt.pBusConfig.PHA == true) ? (byte)1 : (byte)0;
            this.SPI_XP.DRCTL = spi_XchPacekt.pBusConfig.DRCTL;
            this.SPI_XP.UseDMA = (spi_XchPacekt.pBusConfig.UseDMA == true) ? (byte)1 : (byte)0;
            this.SPI_XP.UsePolling = (spi_XchPacekt.pBusConfig.UsePolling == true) ? (byte)1 : (byte)0;

            #endregion

            #region * Packet SPIXchPacket *

            // Assigning the arrays copies their contents into the builder's own buffers. A buffer
            // is replaced with a larger one when the array is longer than 512 bytes.
            this.SPI_XP.pRXBuf = spi_XchPacekt.pRXBuf;
            this.SPI_XP.pTXBuf = spi_XchPacekt.pTXBuf;
            this.SPI_XP.xchCnt = spi_XchPacekt.xchCnt;
            this.SPI_XP.xchEvent = spi_XchPacekt.xchEvent;
            this.SPI_XP.xchEventLength = spi_XchPacekt.xchEventLength;

            #endregion

            byte[] structBytes = this.SPI_XP.GetBytes();
            return structBytes;

        }
        /// <summary>
        /// Reverse of ConvertSPITPtoBuffer. It loads the bytes into the builder and reads each
        /// field back into this.SPIXP, turning byte 1 into true and any other value into false. It
        /// returns a copy of SPIXP; the event fields are not read back.
        /// </summary>
        private SPIXchPacket ConvertBuffertoSPITP(byte[] buffer)
        {
            this.SPI_XP.SetBytes(buffer);
            SPIXP.pBusConfig.ChipSelect = SPI_XP.ChipSelect;
            SPIXP.pBusConfig.Freq = SPI_XP.Freq;
            SPIXP.pBusConfig.BitCount = SPI_XP.BitCount;
            SPIXP.pBusConfig.SSPOL = (SPI_XP.SSPOL == (byte)1) ? true : false;
            SPIXP.pBusConfig.SSCTL = (SPI_XP.SSCTL == (byte)1) ? true : false;
            SPIXP.pBusConfig.POL = (SPI_XP.POL == (byte)1) ? true : false;
            SPIXP.pBusConfig.PHA = (SPI_XP.PHA == (byte)1) ? true : false;
            SPIXP.pBusConfig.DRCTL = SPI_XP.DRCTL;
            SPIXP.pBusConfig.UseDMA = (SPI_XP.UseDMA == (byte)1) ? true : false;
            SPIXP.pBusConfig.UsePolling = (SPI_XP.UsePolling == (byte)1) ? true : false;
            SPIXP.pRXBuf = SPI_XP.pRXBuf;
            SPIXP.pTXBuf = SPI_XP.pTXBuf;
            SPIXP.xchCnt = SPI_XP.xchCnt;
            // dont need xchevent

            return SPIXP;
        }



        /// <summary>
        /// Builds the driver's byte layout on top of StructBuilder buffers. cStruct holds the bus
        /// configuration at offsets from WinStructOffsets, cStructTP is the exchange packet
        /// container, and the TX and RX builders hold the data. Each property encodes or decodes
        /// one field.
        /// </summary>
        private class SPI_XCH_PKT_T
        {
            private StructBuilder cStruct;
            private StructBuilder cspBusConfig;
            private StructBuilder cspTXBuf;
            private StructBuilder cspRXBuf;
            private StructBuilder cspxchEvent;
            private StructBuilder cStructTP;

            public SPI_XCH_PKT_T()
            {
                // Initial sizes: 40 bytes of bus configuration, 24 bytes of packet container, and
                // 512 bytes each for TX and RX data.
                this.cStruct = new StructBuilder(40);
                this.cspBusConfig = new StructBuilder(4);
                this.cspTXBuf = new StructBuilder(512);
                this.cspRXBuf = new StructBuilder(512);
                this.cspxchEvent = new StructBuilder(4);
                this.cStructTP = new StructBuilder(24);
            }
            #region * SPIBusConfig *

            /// <summary>
            /// The single-byte fields all follow one pattern: the setter writes a one-byte array at
            /// the field's offset, and the getter reads the declared length back into a one-byte
            /// array.
            /// </summary>
            public byte ChipSelect
            {
                get
                {
                    byte[] cS = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_CHIP_SELECT, 
                                            (int)WinStructSizes.SPIBUSCONFIG_CHIP_SELECT_LEN, ref cS);
                    return cS[0];
                }
                set
                {
                    byte[] cS = new byte[1];
                    cS[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_CHIP_SELECT, cS);
                }
            }

            /// <summary>
            /// A 4-byte field encoded with FentetorMath using the same flag as the rest of this
            /// file, and stored at the SPIBUSCONFIG_NCLOCKS offset.
            /// </summary>
            public UInt32 Freq
            {
                get
                {
                    byte[] uintFreq = new byte[(int)WinStructSizes.UINT_LEN];
                    this.cStruct.Get((int)(WinStructOffsets.SPIBUSCONFIG_NCLOCKS),
                                            (int)WinStructSizes.UINT_LEN, ref uintFreq);
                    return FentetorMath.BuffToUint(uintFreq, 0, true);
                }
                set
                {
                    byte[] uintFreq = new byte[(int)WinStructSizes.UINT_LEN];
                    FentetorMath.UintToBuff(uintFreq, 0, value, true);
                    this.cStruct.Set((int)(WinStructOffsets.SPIBUSCONFIG_NCLOCKS), uintFreq);
                }
            }

            public byte BitCount
            {
                get
                {
                    byte[] cBC = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_BITCOUNT,
                                            (int)WinStructSizes.SPIBUSCONFIG_BITCOUNT_LEN, ref cBC);
                    return cBC[0];
                }
                set
                {
                    byte[] cBC = new byte[1];
                    cBC[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_BITCOUNT, cBC);
                }
            }

            public byte SSPOL
            {
                get
                {
                    byte[] cSSPOL = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_SSPOL,
                                            (int)WinStructSizes.SPIBUSCONFIG_SSPOL_LEN, ref cSSPOL);
                    return cSSPOL[0];
                }
                set
                {
                    byte[] cSSPOL = new byte[1];
                    cSSPOL[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_SSPOL, cSSPOL);
                }
            }

            public byte SSCTL
            {
                get
                {
                    byte[] cSSCTL = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_SSCTL,
                                            (int)WinStructSizes.SPIBUSCONFIG_SSCTL_LEN, ref cSSCTL);
                    return cSSCTL[0];
                }
                set
                {
                    byte[] cSSCTL = new byte[1];
                    cSSCTL[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_SSCTL, cSSCTL);
                }
            }

            public byte POL
            {
                get
                {
                    byte[] cPOL = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_POL,
                                            (int)WinStructSizes.SPIBUSCONFIG_POL_LEN, ref cPOL);
                    return cPOL[0];
                }
                set
                {
                    byte[] cPOL = new byte[1];
                    cPOL[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_POL, cPOL);
                }
            }

            public byte PHA
            {
                get
                {
                    byte[] cPHA = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_PHA,
                                            (int)WinStructSizes.SPIBUSCONFIG_PHA_LEN, ref cPHA);
                    return cPHA[0];
                }
                set
                {
                    byte[] cPHA = new byte[1];
                    cPHA[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_PHA, cPHA);
                }
            }

            public byte DRCTL
            {
                get
                {
                    byte[] cDRCTL = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_DRCTL,
                                            (int)WinStructSizes.SPIBUSCONFIG_DRCTL_LEN, ref cDRCTL);
                    return cDRCTL[0];
                }
                set
                {
                    byte[] cDRCTL = new byte[1];
                    cDRCTL[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_DRCTL, cDRCTL);
                }
            }

            public byte UseDMA
            {
                get
                {
                    byte[] cDMA = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_USEDMA,
                                            (int)WinStructSizes.SPIBUSCONFIG_USEDMA_LEN, ref cDMA);
                    return cDMA[0];
                }
                set
                {
                    byte[] cDMA = new byte[1];
                    cDMA[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_USEDMA, cDMA);
                }
            }

            public byte UsePolling
            {
                get
                {
                    byte[] cPoll = new byte[1];
                    this.cStruct.Get((int)WinStructOffsets.SPIBUSCONFIG_USEPOLLING,
                                            (int)WinStructSizes.SPIBUSCONFIG_USEPOLLING_LEN, ref cPoll);
                    return cPoll[0];
                }
                set
                {
                    byte[] cPoll = new byte[1];
                    cPoll[0] = value;
                    this.cStruct.Set((int)WinStructOffsets.SPIBUSCONFIG_USEPOLLING, cPoll);
                }
            }



            #endregion

            #region * SPIXchPacket *

            public byte[] pTXBuf
            {
                get
                {
                    // Returns the whole builder rather than just the bytes last set, so the array
                    // can be longer than the one assigned; Transfer limits its copy with Math.Min.
                    byte[] cTXBuf = new byte[this.cspTXBuf.GetSize()];
                    this.cspTXBuf.Get(0, this.cspTXBuf.GetSize(), ref cTXBuf);
                    return cTXBuf;
                }
                set
                {
                    // When the data is longer than the builder, the builder is replaced with one
                    // of exactly the needed size. The data is then written from offset 0, and the
                    // builder is placed in cStructTP at the TXBUF offset.
                    if (value.Length > this.cspTXBuf.GetSize())
                    {
                        this.cspTXBuf = new StructBuilder(value.Length);
                    }
                    this.cspTXBuf.Set(0, value, value.Length);
                    this.cStructTP.SetStruct((int)WinStructOffsets.SPIXCHPACKET_BP_TXBUF, cspTXBuf); 
                }
            }

            public byte[] pRXBuf
            {
                get
                {
                    byte[] cRXBuf = new byte[this.cspRXBuf.GetSize()];
                    this.cspRXBuf.Get(0, this.cspRXBuf.GetSize(), ref cRXBuf);
                    return cRXBuf;
                }
                set
                {
                    if (value.Length > this.cspRXBuf.GetSize())
                    {
                        this.cspRXBuf = new StructBuilder(value.Length);
                    }
                    this.cspRXBuf.Set(0, value, value.Length);
                    this.cStructTP.SetStruct((int)WinStructOffsets.SPIXCHPACKET_BP_RXBUF, cspRXBuf); 
                }
            }


            /// <summary>
            /// Number of words to exchange, stored as 4 bytes in the packet container.
            /// </summary>
            public UInt32 xchCnt
            {
                get
                {
                    byte[] uintNclk = new byte[4];
                    this.cStructTP.Get((int)WinStructOffsets.SPIXCHPACKET_XCHCNT,
                                            (int)WinStructSizes.SPIXCHPACKET_XCHCNT_LEN, ref uintNclk);
                    return FentetorMath.BuffToUint(uintNclk, 0, true);
                }
                set
                {
                    byte[] uintNclk = new byte[4];
                    FentetorMath.UintToBuff(uintNclk, 0, value, true);
                    this.cStructTP.Set((int)WinStructOffsets.SPIXCHPACKET_XCHCNT, uintNclk);
                }
            }

            public string xchEvent
            {
                set
                {
                    byte[] xchEvent = new byte[3];
                    xchEvent[0] = (byte)'T';
                    xchEvent[1] = (byte)'X';
                    xchEvent[2] = (byte)'\0';
                    this.cspxchEvent.Set(0, xchEvent);
                }
            }

            public uint xchEventLength
            {
                set
                {
                    byte[] uintEventLength = new byte[4];
                    FentetorMath.UintToBuff(uintEventLength, 0, value, true);
                    // Written at byte offset 20 of the 24-byte container, which is its last four
                    // bytes.
                    this.cStructTP.Set(20, uintEventLength);
                }
            }
            #endregion

            /// <summary>
            /// Places cStruct at offset 0 of cStructTP before copying the container out, so the bus
            /// configuration is written again on every call. The array returned has the container's
            /// current size.
            /// </summary>
            public byte[] GetBytes()
            {
                // Set all the structures to the root struct
                this.cStructTP.SetStruct(0, cStruct);

                // return the container as an array of bytes
                byte[] outByte = new byte[this.cStructTP.GetSize()];
                this.cStructTP.Get(0, ref outByte);
                return outByte;
            } 

            /// <summary>
            /// Writes the given bytes into the container from offset 0, where the field getters
            /// then read them.
            /// </summary>
            public void SetBytes(byte[] data)
            {
                this.cStructTP.Set(0, data);
            }

        }
        /// <summary>
        /// Write-only, and unlike the other settings it is sent to the driver at once, with empty
        /// input and output buffers; a failed call throws.
        /// </summary>
        public bool EnableLoopback
        {
            set
            {
                byte[] buff = new byte[0];
                if (value == true)
                {
                    if (hSPI.DeviceIOControl(CSPI_IOCTL_ENABLE_LOOPBACK, ref buff, 0, ref buff, 0) == false)
                    {
                        throw new Exception("[SPI]DeviceIOControl CSPI_IOCTL_ENABLE_LOOPBACK failed");
                    }
                }
                else
                {
                    if (hSPI.DeviceIOControl(CSPI_IOCTL_DISABLE_LOOPBACK, ref buff, 0, ref buff, 0) == false)
                    {
                        throw new Exception("[SPI]DeviceIOControl CSPI_IOCTL_DISABLE_LOOPBACK failed");
            
                    }
                }
            }
        }


        /// <summary>
        /// Changes only the in-memory configuration; the new polarity and phase reach the device
        /// with the next Transfer. An undefined mode throws and leaves InternalMode and the flags
        /// unchanged.
        /// </summary>
        public override SPIMode Mode
        {
            get
            {
                return this.InternalMode;
            }

            set
            {
                uint Phase, Polarity;
                // mode definition
                switch (value)
                {
                    case SPIMode.Mode0:
                        Phase = SIO_SPI_CLKPHA_A;  // CPHA
                        Polarity = SIO_SPI_CLKPOL_HIGH; //CPOL
                        this.InternalMode = SPIMode.Mode0;
                        break;
                    case SPIMode.Mode1:
                        Phase = SIO_SPI_CLKPHA_B;
                        Polarity = SIO_SPI_CLKPOL_HIGH;
                        this.InternalMode = SPIMode.Mode1;
                        break;
                    case SPIMode.Mode2:
                        Phase = SIO_SPI_CLKPHA_A;
                        Polarity = SIO_SPI_CLKPOL_LOW;
                        this.InternalMode = SPIMode.Mode2;
                        break;
                    case SPIMode.Mode3:
                        Phase = SIO_SPI_CLKPHA_B;
                        Polarity = SIO_SPI_CLKPOL_LOW;
                        this.InternalMode = SPIMode.Mode3;
                        break;
                    default:
                        throw new ArgumentException();

                }

                // Polarity
                // POL     0 => Low(default), 1 => High 
                if (Polarity == SIO_SPI_CLKPOL_LOW)
                {
                    this.SPIXP.pBusConfig.POL = true;
                }
                else
                {
                    this.SPIXP.pBusConfig.POL = false;
                }

                // PHA     0 => Data is captured on the first edge of the SCLK signal   
                if (Phase == SIO_SPI_CLKPHA_B)
                {
                    this.SPIXP.pBusConfig.PHA = true;
                }
                else
                {
                    this.SPIXP.pBusConfig.PHA = false;

                }
            }
        }

        /// <summary>
        /// No range check is made; the value goes to the driver as given at the next Transfer.
        /// </summary>
        public override UInt32 BitRate
        {
            get
            {
                return this.InternalBitRate;
            }

            set
            {
                this.SPIXP.pBusConfig.Freq = value;
                this.InternalBitRate = value;
            }
        }

        public BitCountValue BitCount
        {
            get
            {
                return (BitCountValue)this.SPIXP.pBusConfig.BitCount;
            }

            set
            {
                // Enum.IsDefined rejects any cast number that is not a declared member; for
                // example, (BitCountValue)0x03 throws.
                if (!Enum.IsDefined(typeof(BitCountValue), value))
                    throw new System.Exception("[SPI]Invalid value");
                this.SPIXP.pBusConfig.BitCount = (byte)value;
            }
        }

        /// <summary>
        /// Stored as a byte; only CS0 to CS3 pass the IsDefined check.
        /// </summary>
        public SPIChipSelect ChipSelect
        {
            get
            {
                return (SPIChipSelect)this.SPIXP.pBusConfig.ChipSelect;
            }

            set
            {
                if (!Enum.IsDefined(typeof(SPIChipSelect), value))
                    throw new System.Exception("[SPI]Invalid value");
                this.SPIXP.pBusConfig.ChipSelect = (byte)value;
            }
        }

        public SSPolarity SelectPolarity
        {
            get
            {
                // SSPOL
                // 0 => Low(default), 1 => High 
                if (this.SPIXP.pBusConfig.SSPOL == true)
                {
                    return SSPolarity.High;
                }
                else
                {
                    return SSPolarity.Low;
                }
            }

            set
            {
                if (!Enum.IsDefined(typeof(SSPolarity), value))
                    throw new System.Exception("[SPI]Invalid value");
                if (value == SSPolarity.High)
                {
                    this.SPIXP.pBusConfig.SSPOL = true;
                }
                else
                {
                    this.SPIXP.pBusConfig.SSPOL = false;

                }
            }
        }

        /// <summary>
        /// Backed by the SSCTL flag: InsertPulse is true and StaysAsserted is false. Like the other
        /// setters, it takes effect only at the next Transfer.
        /// </summary>
        public SSControl SelectControl
        {
            get
            {
                // SSCTL
                // 0 => Slave select line stays asserted(default), 
                // 1 => Master idles the SLAVE SELECT high, 
                // master asserts slave select low, inserts delay of 32 SPI CLK cycles and then transfer
                if (this.SPIXP.pBusConfig.SSCTL == true)
                {
                    return SSControl.InsertPulse;
                }
                else
                {
                    return SSControl.StaysAsserted;
                }
            }

            set
            {
                if (!Enum.IsDefined(typeof(SSControl), value))
                    throw new System.Exception("[SPI]Invalid value");
                if (value == SSControl.InsertPulse)
                {
                    this.SPIXP.pBusConfig.SSCTL = true;
                }
                else
                {
                    this.SPIXP.pBusConfig.SSCTL = false;

                }
            }
        }

        public DRCTLvalue DataReadyControl
        {
            get
            {
                return (DRCTLvalue)this.SPIXP.pBusConfig.DRCTL;                
            }

            set
            {
                if (!Enum.IsDefined(typeof(DRCTLvalue), value))
                    throw new System.Exception("[SPI]Invalid value");
                this.SPIXP.pBusConfig.DRCTL = (byte)value;
            }
        }

        /// <summary>
        /// These plain flags are packed as 1 or 0 at the next Transfer.
        /// </summary>
        public bool UseDMA
        {
            get
            {
                return this.SPIXP.pBusConfig.UseDMA;
            }

            set
            {
                this.SPIXP.pBusConfig.UseDMA = value;
            }
        }

        public bool UsePolling
        {
            get
            {
                return this.SPIXP.pBusConfig.UsePolling;
            }

            set
            {
                this.SPIXP.pBusConfig.UsePolling = value;
            }
        }

        /// <summary>
        /// Performs one full-duplex exchange: InBuffer holds the data to send and OutBuffer
        /// receives. Both whole arrays are packed, and NumBytes only sets the word count. On
        /// success the unpacked buffers are copied back into both arrays, up to the shorter length
        /// of each pair, and NumBytes is returned; a failed control call throws.
        /// </summary>
        public override int Transfer(ref byte[] InBuffer, ref byte[] OutBuffer, int NumBytes)
        {
            IntPtr xchEvent;

            if (InBuffer == null)
            {
                throw new Exception("[eSPI]InBuffer is null");
            }

            if (OutBuffer == null)
            {
                throw new Exception("[eSPI]OutBuffer is null");
            }

            // Rejects negative counts; zero passes and gives a word count of 0.
            if ((int)NumBytes < 0)
            {
                throw new Exception("[SPI]Invalid NumBytes value");
            }

            
            
            this.SPIXP.pTXBuf = InBuffer;
            this.SPIXP.pRXBuf = OutBuffer;

            // Bits = (NO. Bytes) * 8
            // Number of transactions = Bits / SPIBusConfig.BitCount

            if ((((long)NumBytes * 8) % (long)(this.SPIXP.pBusConfig.BitCount + 1)) == 0)
            {                
                // The word count rounds up. With NumBytes 5 and 16-bit words (BitCount 0x0F), 40
                // bits % 16 = 8, so the count is 40 / 16 = 2 plus 1, giving 3. With 8-bit words,
                // 40 / 8 gives exactly 5.
                this.SPIXP.xchCnt = (UInt32)((NumBytes * 8) / (long)(this.SPIXP.pBusConfig.BitCount + 1));
            }
            else
            {
                // Add modulator
                this.SPIXP.xchCnt = (UInt32)((NumBytes * 8) / (long)(this.SPIXP.pBusConfig.BitCount + 1)) + 1;
            }

            xchEvent = IntPtr.Zero;

            // Set the exchange event fields before the IOCTL is called

            this.SPIXP.xchEvent = "TX";
            this.SPIXP.xchEventLength = 0;

            // Packs the current configuration, so every property change since the last call is
            // sent here.
            byte[] structBuff = this.ConvertSPITPtoBuffer(this.SPIXP);
            
            // Call IOCTL to SPI driver
            if (hSPI.DeviceIOControl(CSPI_IOCTL_EXCHANGE, ref structBuff, structBuff.Length, 
                                    ref structBuff, 0) == true)
            {
                // uint.MaxValue is passed as the timeout, the Win32 INFINITE value, before the
                // result is unpacked.
                hEvent.WaitForSingleObject(xchEvent, uint.MaxValue);

                // Read back the exchange packet, including the RX buffer
                
                this.SPIXP = this.ConvertBuffertoSPITP(structBuff);
                // Copy lengths are capped with Math.Min because the unpacked arrays have the
                // builder sizes, 512 bytes or more, which may differ from the caller's arrays.
                Array.Copy(this.SPIXP.pRXBuf, OutBuffer, Math.Min(OutBuffer.Length, this.SPIXP.pRXBuf.Length));
                Array.Copy(this.SPIXP.pTXBuf, InBuffer, Math.Min(InBuffer.Length, this.SPIXP.pTXBuf.Length));

                // Returns the count that was asked for, not a count reported by the driver.
                return NumBytes;

            }
            else
            {
                throw new Exception("[eSPI]DeviceIOControl CSPI_IOCTL_EXCHANGE failed");
            }
            
        }
    }
    #endregion
}
