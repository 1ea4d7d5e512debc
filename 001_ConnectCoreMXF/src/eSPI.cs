using System;
using Fentetor.Common;
using Fentetor.Drivers;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF
{
	/// <summary>
	/// SPI driver class.
	/// </summary>
	public class eSPI: Fentetor.Drivers.SPI
	{
		#region Constants

		/// <summary> 0 = Phase PAttern a, 1 = Phase PAttern b </summary>
		private const byte SIO_SPI_CLKPHA_A = 0x00;
		/// <summary>
		/// Phase A leaves SCLKPHA cleared and phase B sets it.
		/// </summary>
		private const byte SIO_SPI_CLKPHA_B = 0x01;

		/// <summary> 0 = clock low as Idle, 1 = clock high as Idle </summary>
		private const byte SIO_SPI_CLKPOL_LOW = 0x01;
		/// <summary>
		/// SIO_SPI_CLKPOL_LOW sets SCLKPOL and SIO_SPI_CLKPOL_HIGH clears it. Modes 0 and 1 use
		/// HIGH, while Modes 2 and 3 use LOW.
		/// </summary>
		private const byte SIO_SPI_CLKPOL_HIGH = 0x00;

		#endregion

		#region Private Variables

		private DriverIO heSPI = new DriverIO();
		private EventHandling hEvent = new EventHandling();
		private SPIBusConfig SPIBC = new SPIBusConfig();

		#region Private Structures

		/// <summary>
		/// Managed view of the bus settings. SPI_XCH_PKT_T turns it into the 32-byte configuration
		/// block.
		/// </summary>
		private struct SPIBusConfig
		{
			public byte ChannelSelect;
			public uint Freq;
			public BurstLengthValue BurstLength;
			public bool SSPOL;
			public bool SCLKPOL;
			public bool SCLKPHA;
			public byte DRCTL;
			public bool UseDMA;
		}

		private struct SPIXchPacket
		{
			public SPIBusConfig pBusConfig;
			public byte[] pTXBuf;
			public byte[] pRXBuf;
			public uint xchCnt;
			public string xchEvent;
			public uint xchEventLength;
		}

		/// <summary>
		/// Builds the byte image of one exchange packet. cStruct is the 32-byte bus configuration,
		/// made of eight 4-byte slots. ChannelSelect sits at 0, Freq at 4 and the burst length at
		/// 8, and each one-byte flag sits in the first byte of the slot at 12, 16, 20, 24 or 28.
		/// cStructTP is the 24-byte packet: configuration at 0, TX buffer at 4, RX buffer at 8,
		/// count at 12, and event fields at 16 and 20.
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
				cStruct = new StructBuilder(4 + 4 + 4 + 4 + 4 + 4 + 4 +4);
				cspBusConfig = new StructBuilder(4);
				// The TX and RX builders start at 512 bytes and only ever grow.
				cspTXBuf = new StructBuilder(512);
				cspRXBuf = new StructBuilder(512);
				cspxchEvent = new StructBuilder(3);
				cStructTP = new StructBuilder(4 + 4 + 4 + 4 + 4 + 4);
			}

			public byte ChannelSelect
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(0, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(0, Buffer);
				}
			}

			public uint Freq
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[4];
					cStruct.Get(4, 4, ref Buffer);
					return FentetorMath.BuffToUint(Buffer, 0, true);
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[4];
					FentetorMath.UintToBuff(Buffer, 0, value, true);
					cStruct.Set(4, Buffer);
				}
			}

			public uint BurstLegth
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[4];
					cStruct.Get(8, 4, ref Buffer);
					return FentetorMath.BuffToUint(Buffer, 0, true);
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[4];
					FentetorMath.UintToBuff(Buffer, 0, value, true);
					cStruct.Set(8, Buffer);
				}
			}

			public byte SSPOL
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(12, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(12, Buffer);
				}
			}

			public byte SCLKPOL
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(16, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(16, Buffer);
				}
			}

			public byte SCLKPHA
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(20, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(20, Buffer);
				}
			}

			public byte DRCTL
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(24, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(24, Buffer);
				}
			}

			public byte UseDMA
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[1];
					cStruct.Get(28, 1, ref Buffer);
					return Buffer[0];
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[1];
					Buffer[0] = value;
					cStruct.Set(28, Buffer);
				}
			}

			public byte[] pTXBuf
			{
				// Always returns the builder's full size, never less than 512 bytes, whatever
				// length was last assigned.
				get
				{
					byte[] Buffer;
					Buffer = new byte[cspTXBuf.GetSize()];
					cspTXBuf.Get(0, cspTXBuf.GetSize(), ref Buffer);
					return Buffer;
				}
				set
				{
					// A larger array replaces the builder. A shorter one is written over the start
					// and leaves older tail bytes in place.
					if (value.Length > cspTXBuf.GetSize())
					{
						cspTXBuf = new StructBuilder(value.Length);
					}
					cspTXBuf.Set(0, value, value.Length);
					// Slot 4 is re-linked after every set, because the builder may just have been
					// replaced.
					cStructTP.SetStruct(4, cspTXBuf);
				}
			}

			public byte[] pRXBuf
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[cspRXBuf.GetSize()];
					cspRXBuf.Get(0, cspRXBuf.GetSize(), ref Buffer);
					return Buffer;
				}
				set
				{
					if (value.Length > cspRXBuf.GetSize())
					{
						cspRXBuf = new StructBuilder(value.Length);
					}
					cspRXBuf.Set(0, value, value.Length);
					cStructTP.SetStruct(8, cspRXBuf);
				}
			}

			public uint xchCnt
			{
				get
				{
					byte[] Buffer;
					Buffer = new byte[4];
					cStructTP.Get(12, 4, ref Buffer);
					return FentetorMath.BuffToUint(Buffer, 0, true);
				}
				set
				{
					byte[] Buffer;
					Buffer = new byte[4];
					FentetorMath.UintToBuff(Buffer, 0, value, true);
					cStructTP.Set(12, Buffer);
				}
			}

			public string xchEvent
			{
				set
				{
					byte[] w;
					w = new byte[3];
					w[0] = (byte)'T';
					w[1] = (byte)'X';
					w[2] = (byte)'\0';
					cspxchEvent.Set(0, w);

				}
			}

			public uint xchEventLength
			{
				set
				{
					byte[] Buffer;
					Buffer = new byte[4];
					FentetorMath.UintToBuff(Buffer, 0, value, true);
					cStructTP.Set(20, Buffer);
				}
			}

			public byte[] GetBytes()
			{
				byte[] Buffer;
				// The bus configuration is attached at offset 0 only here, so config changes made
				// since the last call are picked up on every GetBytes.
				cStructTP.SetStruct(0, cStruct);
				Buffer = new byte[cStructTP.GetSize()];
				cStructTP.Get(0, ref Buffer);
				return Buffer;
			}

			/// <summary>
			/// Replaces only the 24-byte packet. The bus-config properties keep reading cStruct.
			/// </summary>
			public void SetBytes(byte[] data)
			{
				cStructTP.Set(0, data);
			}
		};

		#endregion

		/// <summary> Exchange the data that is defined in the CSPIBUSCFG and CSPIXCHPKT structures. A valid handle returned by the CreateFile
		///		function must create the peripheral before this operation can be performed. The data exchange is done in the buffers indicated
		///		by pRXBuf and pTXBuf of the CSPIXCHPKT structure. 
		///	</summary>	
		private static uint CSPI_IOCTL_EXCHANGE
		{
			get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_UNKNOWN, 3030, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
		}

		/// <summary> Enable the peripheral's loopback mode to allow internal data transfer for test equipment and support purposes. A valid handle
		///		returned by the CreateFile function must create the peripheral before this operation can be performed. 
		///	</summary>
		private static uint CSPI_IOCTL_ENABLE_LOOPBACK
		{
			get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_UNKNOWN, 3031, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
		}

		/// <summary> Disable the peripheral's loopback mode to allow normal traffic to the pheriperal. A valid handle
		///		returned by the CreateFile function must create the peripheral before this operation can be performed. 
		///	</summary>
		private static uint CSPI_IOCTL_DISABLE_LOOPBACK
		{
			get { return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_UNKNOWN, 3032, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); }
		}

		private SPIMode InternalMode;
		private uint InternalBitRate;
		/// <summary>
		/// Bus settings live in SPIXP.pBusConfig and are serialized afresh on every Transfer. The
		/// Mode, BitRate, burst, chip-select, polarity, data-ready and DMA setters talk to no
		/// device; they take effect with the next exchange.
		/// </summary>
		private SPIXchPacket SPIXP = new SPIXchPacket();
		private SPI_XCH_PKT_T SPI_XP = new SPI_XCH_PKT_T();

		#endregion

		#region Enum

		/// <summary>
		///    The SPI chip select to use.
		/// </summary>
		public enum SPIChipSelect : uint
		{
			/// <summary> Chip select 0 </summary>
			CS0 = 0,
			/// <summary> Chip select 1 </summary>
			CS1 = 1,
			/// <summary> Chip select 2 </summary>
			CS2 = 2,
			/// <summary> Chip select 3 </summary>
			CS3 = 3
		};

		/// <summary>
		///    The SPI chip select polarity.
		/// </summary>
		public enum SSPolarity : uint
		{
			/// <summary> active low format </summary>
			Low = 0,
			/// <summary> active high format</summary>
			High = 1
		};

		/// <summary>
		///    The  Transfer Burst Length.
		/// </summary>
		public enum BurstLengthValue : uint
		{
			/// <summary> SPI Burst Length = 8 bits </summary>
			_8bits = 8,
			/// <summary> SPI Burst Length = 16 bits </summary>
			_16bits = 16,
			/// <summary> SPI Burst Length = 32 bits </summary>
			_32bits = 32
		};

		/// <summary>
		///    The  Data Ready Control.
		/// </summary>
		public enum DRCTLvalue : byte
		{
			/// <summary> Ignore data ready signal </summary>
			DontCare = 0,
			/// <summary> data ready detected on falling edge of the DR signal </summary>
			FallingEdge = 1,
			/// <summary> data ready detected when data ready signal is low </summary>
			LowLevel = 2,
			/// <summary> RESERVED </summary>
			RSV = 3
		};

		#endregion


		/// <summary>
		/// Constructors, 
		/// Default Constructor. Mode is SPIMode.Mode0 and Polarity is SSPolarity.Low,
		///			</summary>
		/// <param name="SPInumber">	SPI port to use. </param> 
		public eSPI(SPIPort SPInumber)
		{
			ConfigSPI(SPInumber, 16000000, SPIMode.Mode0, SSPolarity.Low);
		}

		/// <summary>
		/// Constructors.
		/// Mode is SPIMode.Mode0 and Polarity is SSPolarity.Low,
		/// </summary>
		/// <param name="SPInumber">	SPI port to use. </param> 
		/// <param name="BitRate">		Bit Rate default is 16000000. </param>
		public eSPI(SPIPort SPInumber, uint BitRate)
		{
			ConfigSPI(SPInumber, BitRate, SPIMode.Mode0, SSPolarity.Low);
		}


		/// <summary>
		/// Constructors.
		/// Polarity is SSPolarity.Low,
		/// </summary>
		/// <param name="SPInumber">	SPI port to use. </param> 
		/// <param name="BitRate">		Bit Rate default is 16000000. </param>
		/// <param name="Mode">			Specify the SPI mode. </param>
		public eSPI(SPIPort SPInumber, uint BitRate, SPIMode Mode)
		{
			ConfigSPI(SPInumber, BitRate, Mode, SSPolarity.Low);
		}

		/// <summary>
		/// Constructors, 
		/// </summary>
		/// <param name="SPInumber">	SPI port to use. </param> 
		/// <param name="BitRate">		Bit Rate default is 16000000. </param>
		/// <param name="Mode">			Specify the SPI mode. </param>
		/// <param name="Polarity">		Specify the SPI polarity. </param>
		public eSPI(SPIPort SPInumber, uint BitRate, SPIMode Mode, SSPolarity Polarity)
		{
			ConfigSPI(SPInumber, BitRate, Mode, Polarity);
		}

		/// <summary>
		/// Configures the SPI port.
		/// </summary>
		/// <param name="SPInumber">	SPI port to use. </param> 
		/// <param name="BitRate">		Bit Rate default is 16000000. </param>
		/// <param name="Mode">			Specify the SPI mode. </param>
		/// <param name="Polarity">		Specify the SPI polarity. </param>
		private void ConfigSPI(SPIPort SPInumber, uint BitRate, SPIMode Mode, SSPolarity Polarity)
		{
			// Struct assignment copies SPIBC, so each configuration starts from default field
			// values.
			SPIXP.pBusConfig = SPIBC;
			string SPI;
			uint SPICPHA;
			uint SPICPOL;

			// Only SPI1 and SPI2 exist here, and the port number is also stored as ChannelSelect.
			switch (SPInumber)
			{
				case SPIPort.SPI1:
					SPI = "SPI1:";
					SPIXP.pBusConfig.ChannelSelect = 1;
					break;
				case SPIPort.SPI2:
					SPI = "SPI2:";
					SPIXP.pBusConfig.ChannelSelect = 2;
					break;
				default:
					throw new Exception("[eSPI]Invalid SPI device for this platform");
			}

			// The device is opened before the mode is checked, so the invalid-mode branch closes
			// the handle before throwing. An invalid port throws before anything is opened.
			if (heSPI.CreateFile(SPI, GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE, ShareMode.NoShare, CreationDisposition.OPEN_EXISTING, FileAttrib.Normal) == false)
			{
				throw new Exception("[eSPI]CreateFile failed");
			}

			// Resulting flags are Mode0 with neither flag, Mode1 with SCLKPHA, Mode2 with SCLKPOL,
			// and Mode3 with both.
			switch (Mode)
			{
				case SPIMode.Mode0:
					SPICPHA = SIO_SPI_CLKPHA_A;
					SPICPOL = SIO_SPI_CLKPOL_HIGH; 
					InternalMode = SPIMode.Mode0;
					break;
				case SPIMode.Mode1:
					SPICPHA = SIO_SPI_CLKPHA_B;
					SPICPOL = SIO_SPI_CLKPOL_HIGH;
					InternalMode = SPIMode.Mode1;
					break;
				case SPIMode.Mode2:
					SPICPHA = SIO_SPI_CLKPHA_A;
					SPICPOL = SIO_SPI_CLKPOL_LOW;
					InternalMode = SPIMode.Mode2;
					break;
				case SPIMode.Mode3:
					SPICPHA = SIO_SPI_CLKPHA_B;
					SPICPOL = SIO_SPI_CLKPOL_LOW;
					InternalMode = SPIMode.Mode3;
					break;
				default:
					heSPI.CloseHandle();
					throw new ArgumentException();
			}

			if (SPICPOL == SIO_SPI_CLKPOL_LOW)
			{
				SPIXP.pBusConfig.SCLKPOL = true;
			}
			else
			{
				SPIXP.pBusConfig.SCLKPOL = false;
			}

			if (SPICPHA == SIO_SPI_CLKPHA_B)
			{
				SPIXP.pBusConfig.SCLKPHA = true;
			}
			else
			{
				SPIXP.pBusConfig.SCLKPHA = false;
			}

			if(Polarity == SSPolarity.High)
			{
				SPIXP.pBusConfig.SSPOL = true;
			}
			else
			{
				SPIXP.pBusConfig.SSPOL = false;
			}

			// The remaining defaults are 32-bit bursts, data ready ignored (DontCare) and DMA on.
			SPIXP.pBusConfig.Freq = BitRate;
			InternalBitRate = BitRate;
			SPIXP.pBusConfig.BurstLength = BurstLengthValue._32bits;
			SPIXP.pBusConfig.DRCTL = 0;
			SPIXP.pBusConfig.UseDMA = true;
		}

		/// <summary>
		/// Boolean flags become byte 1 or 0. ConvertBuffertoSPITP treats only 1 as true.
		/// </summary>
		private byte[] ConvertSPITPtoBuffer(SPIXchPacket spi_XchPacekt)
		{
			SPI_XP.ChannelSelect = spi_XchPacekt.pBusConfig.ChannelSelect;
			SPI_XP.Freq = spi_XchPacekt.pBusConfig.Freq;
			SPI_XP.BurstLegth = (uint)(spi_XchPacekt.pBusConfig.BurstLength);
			SPI_XP.SSPOL = (spi_XchPacekt.pBusConfig.SSPOL) ? (byte)1 : (byte)0;
			SPI_XP.SCLKPOL = (spi_XchPacekt.pBusConfig.SCLKPOL) ? (byte)1 : (byte)0;
			SPI_XP.SCLKPHA = (spi_XchPacekt.pBusConfig.SCLKPHA) ? (byte)1 : (byte)0;
			SPI_XP.DRCTL = spi_XchPacekt.pBusConfig.DRCTL;
			SPI_XP.UseDMA = (spi_XchPacekt.pBusConfig.UseDMA) ? (byte)1 : (byte)0;
			SPI_XP.pRXBuf = spi_XchPacekt.pRXBuf;
			SPI_XP.pTXBuf = spi_XchPacekt.pTXBuf;
			SPI_XP.xchCnt = spi_XchPacekt.xchCnt;
			SPI_XP.xchEvent = spi_XchPacekt.xchEvent;
			SPI_XP.xchEventLength = spi_XchPacekt.xchEventLength;

			return SPI_XP.GetBytes();
		}

		private SPIXchPacket ConvertBuffertoSPITP(byte[] buffer)
		{
			SPI_XP.SetBytes(buffer);
			SPIXP.pBusConfig.ChannelSelect = SPI_XP.ChannelSelect;
			SPIXP.pBusConfig.Freq = SPI_XP.Freq;
			SPIXP.pBusConfig.BurstLength = (BurstLengthValue)(SPI_XP.BurstLegth);
			if (SPI_XP.SSPOL == 1)
			{
				SPIXP.pBusConfig.SSPOL = true;
			}
			else
			{
				SPIXP.pBusConfig.SSPOL = false;
			}

			if (SPI_XP.SCLKPOL == 1)
			{
				SPIXP.pBusConfig.SCLKPOL = true;
			}
			else
			{
				SPIXP.pBusConfig.SCLKPOL = false;
			}

			if (SPI_XP.SCLKPHA == 1)
			{
				SPIXP.pBusConfig.SCLKPHA = true;
			}
			else
			{
				SPIXP.pBusConfig.SCLKPHA = false;
			}

			SPIXP.pBusConfig.DRCTL = SPI_XP.DRCTL;

			if (SPI_XP.UseDMA == 1)
			{
				SPIXP.pBusConfig.UseDMA = true;
			}
			else
			{
				SPIXP.pBusConfig.UseDMA = false;
			}

			SPIXP.pRXBuf = SPI_XP.pRXBuf;
			SPIXP.pTXBuf = SPI_XP.pTXBuf;
			SPIXP.xchCnt = SPI_XP.xchCnt;

			return SPIXP;
		}

		/// <summary>
		/// SPI mode
		/// </summary>
		public override SPIMode Mode
		{
			get
			{
				return InternalMode;
			}

			// Changes only the two clock flags, using the same table as ConfigSPI. The stored
			// frequency, burst length and chip select stay as they were.
			set
			{
				uint SPICPHA;
				uint SPICPOL;
				
				switch (value)
				{
					case SPIMode.Mode0:
						SPICPHA = SIO_SPI_CLKPHA_A;
						SPICPOL = SIO_SPI_CLKPOL_HIGH; 
						InternalMode = SPIMode.Mode0;
						break;
					case SPIMode.Mode1:
						SPICPHA = SIO_SPI_CLKPHA_B;
						SPICPOL = SIO_SPI_CLKPOL_HIGH;
						InternalMode = SPIMode.Mode1;
						break;
					case SPIMode.Mode2:
						SPICPHA = SIO_SPI_CLKPHA_A;
						SPICPOL = SIO_SPI_CLKPOL_LOW;
						InternalMode = SPIMode.Mode2;
						break;
					case SPIMode.Mode3:
						SPICPHA = SIO_SPI_CLKPHA_B;
						SPICPOL = SIO_SPI_CLKPOL_LOW;
						InternalMode = SPIMode.Mode3;
						break;
					default:
						throw new ArgumentException();
				}

				if (SPICPOL == SIO_SPI_CLKPOL_LOW)
				{
					SPIXP.pBusConfig.SCLKPOL = true;
				}
				else
				{
					SPIXP.pBusConfig.SCLKPOL = false;
				}

				if (SPICPHA == SIO_SPI_CLKPHA_B)
				{
					SPIXP.pBusConfig.SCLKPHA = true;
				}
				else
				{
					SPIXP.pBusConfig.SCLKPHA = false;
				}

			}

		}

		/// <summary>
		/// Clock rate in Hz
		/// </summary>
		public override uint BitRate
		{
			get
			{
				return InternalBitRate;
			}
			set
			{
				SPIXP.pBusConfig.Freq = value;
				InternalBitRate =  value;
			}
		}

		/// <summary>
		/// SPI Burst Length
		/// </summary>
		public BurstLengthValue BurstLength
		{
			get
			{
				return SPIXP.pBusConfig.BurstLength;
			}
			set
			{
				if (!Enum.IsDefined(typeof(BurstLengthValue), value))
				{
					throw new Exception("[eSPI]Invalid value");
				}
				else
				{
					SPIXP.pBusConfig.BurstLength = value;
				}
			}
		}

		/// <summary>
		/// SPI Chip Select
		/// </summary>
		public SPIChipSelect ChipSelect
		{
			get
			{
				// ConfigSPI fills this byte with 1 or 2 from the port, and the setter below
				// overwrites it. Reading casts the raw byte back.
				return (SPIChipSelect)SPIXP.pBusConfig.ChannelSelect;
			}
			set
			{
				if (!Enum.IsDefined(typeof(SPIChipSelect), value))
				{
					throw new Exception("[eSPI]Invalid value");
				}
				else
				{
					SPIXP.pBusConfig.ChannelSelect = (byte)value;
				}
			}

		}

		/// <summary>
		/// SPI Chip Select Polarity
		/// </summary>
		public SSPolarity SelectPolarity
		{
			get
			{
				if (SPIXP.pBusConfig.SSPOL == true)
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
				{
					throw new Exception("[eSPI]Invalid value");

				}
				else
				{
					if (value == SSPolarity.High)
					{
						SPIXP.pBusConfig.SSPOL = true;
					}
					else
					{
						SPIXP.pBusConfig.SSPOL = false;
					}
				}
			}
		}

		/// <summary>
		/// SPI Data Ready Control
		/// </summary>
		public DRCTLvalue DataReadyControl
		{
			get
			{
				return (DRCTLvalue)SPIXP.pBusConfig.DRCTL;
			}
			set
			{
				if (!Enum.IsDefined(typeof(DRCTLvalue), value))
				{
					throw new Exception("[eSPI]Invalid value");
				}
				else
				{
					SPIXP.pBusConfig.DRCTL = (byte)value; 
				}
			}
		}

		/// <summary>
		/// SPI DMA enable/disable
		/// </summary>
		public bool UseDMA
		{
			get
			{
				return SPIXP.pBusConfig.UseDMA;
			}
			set
			{

				SPIXP.pBusConfig.UseDMA = value; 
			}
		}

		/// <summary>
		/// Enable/disable SPI Loopback mode
		/// </summary>
		public bool EnableLoopback
		{
			// Unlike the other setters, this sends its request at once and carries no data. The
			// property is write-only.
			set
			{
				byte[] dummy = new byte[0];


				if (value)
				{
					if (heSPI.DeviceIOControl(CSPI_IOCTL_ENABLE_LOOPBACK, ref dummy, 0, ref dummy, 0) == false)
					{
						throw new Exception("[eSPI]DeviceIOControl CSPI_IOCTL_ENABLE_LOOPBACK failed");
					}
				}
				else
				{
					if (heSPI.DeviceIOControl(CSPI_IOCTL_DISABLE_LOOPBACK, ref dummy, 0, ref dummy, 0) == false)
					{
						throw new Exception("[eSPI]DeviceIOControl CSPI_IOCTL_DISABLE_LOOPBACK failed");
					}
				}
			}
		}

		/// <summary>
		/// Transfer data
		/// </summary>
		/// <param name="InBuffer">	Buffer for Data to send, must be declared even if performing receive only</param>
		/// <param name="OutBuffer">Buffer for Received Data, must be declared even if performing Transmit only</param>
		/// <param name="NumBytes">	Number of bytes to transfer</param>
		/// <returns></returns>
		public override int Transfer(ref byte[] InBuffer, ref byte[] OutBuffer, int NumBytes)
		{
			// Both arrays are required even for one-way transfers, because each one is packed into
			// the packet and receives a copy back afterwards.
			if (InBuffer == null)
			{
				throw new Exception("[eSPI]InBuffer is null");
			}
			else
			{
				if (OutBuffer == null)
				{
					throw new Exception("[eSPI]OutBuffer is null");
				}
				else
				{
					if (NumBytes < 0)
					{
						throw new Exception("[eSPI]Invalid NumBytes value");
					}
					else
					{
						byte[] structBuff = new byte[24];
						// The pTXBuf and pRXBuf setters copy these arrays into the builders,
						// growing them when longer than their current size.
						SPIXP.pTXBuf = InBuffer;
						SPIXP.pRXBuf = OutBuffer;
						// The exchange count is bits divided by burst length, rounded up. With
						// 32-bit bursts, 5 bytes is 40 bits, and 40 / 32 gives 1 remainder 8, so 2
						// exchanges. 8 bytes is exactly 2 exchanges.
						if ((NumBytes * 8) % (long)(SPIXP.pBusConfig.BurstLength) == 0)
						{
							SPIXP.xchCnt = (uint)((NumBytes * 8) / (long)(SPIXP.pBusConfig.BurstLength));
						}
						else
						{
							SPIXP.xchCnt = (uint)((NumBytes * 8) / (long)(SPIXP.pBusConfig.BurstLength) + 1); 
						}                     
						IntPtr Handle = IntPtr.Zero;
						SPIXP.xchEvent = "TX";
						SPIXP.xchEventLength = 0;
						structBuff = ConvertSPITPtoBuffer(SPIXP);

						if (heSPI.DeviceIOControl(CSPI_IOCTL_EXCHANGE, ref structBuff, structBuff.Length, ref structBuff, 0) == false)
						{
							throw new Exception("[eSPI]DeviceIOControl CSPI_IOCTL_EXCHANGE failed");
						}
						else
						{
							hEvent.WaitForSingleObject(Handle, uint.MaxValue);
							// The packet is decoded from the same array that was sent to the
							// driver.
							SPIXP = ConvertBuffertoSPITP(structBuff);
							// The decoded arrays are at least 512 bytes long, so each copy is cut
							// to the shorter length. A 4-byte OutBuffer receives only the first 4
							// bytes.
							Array.Copy(SPIXP.pRXBuf, OutBuffer, Math.Min(OutBuffer.Length, SPIXP.pRXBuf.Length));
							Array.Copy(SPIXP.pTXBuf, InBuffer, Math.Min(InBuffer.Length, SPIXP.pTXBuf.Length));
							// Returns the requested NumBytes on every successful call.
							return NumBytes;
						}
					}
				}
			}
		}

	}


}
