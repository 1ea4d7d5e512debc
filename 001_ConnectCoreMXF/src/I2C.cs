/*
 * Drives an I2C controller through a device file: the constructor opens a port name chosen from
 * I2CPort, and each later device operation is a DeviceIOControl call (or its BytesRead variant)
 * whose control code is built by CTL_CODE. Mode, clock, address and slave-buffer settings pass
 * small fixed-size byte arrays of 1, 2 or 4 bytes. Read, Write and WriteRead fill one or two
 * I2CPacket values and serialise them through the nested I2C_PACKET or I2C_PACKET_DOUBLE packers
 * into a transfer block sent with the TRANSFER code. The block is then decoded back into I2CP, and
 * the returned data buffer is copied into the caller's array. I2CP and I2CP_Aux keep the slave
 * address between calls, so Addr should be set before a transfer.
 */
using System;

using System.Text;
using Fentetor.Drivers;
using Fentetor.Common;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF
{
    public class I2C : Fentetor.Drivers.I2C
    {

        /// <summary>
        /// I2C2 and I2C3 take the values 2 and 3 by implicit increment. The constructor maps each
        /// value to the device name "I2Cn:" and throws for any other value.
        /// </summary>
        public enum I2CPort : uint
        {
            I2C1 = 1,
            I2C2,
            I2C3
        }


        /// <summary>
        /// Named status codes: zero, plus negatives from -1 to -14. Nothing in this class converts
        /// to or from this enum, and Result exposes the raw int from the last transfer.
        /// </summary>
        public enum I2CResult: int
        {
            NoError                             =  0,
            ErrorMutexCreationFailed            = -1,
            ErrorPhysicalVirtualMappingFailed   = -2,
            ErrorEventCreationFailed            = -3,
            ErrorIRQSystemInterruptIDMappingFailed = -4,
            ErrorInterruptInitializationFailed  = -5,
            ErrorWorkerThreadFailed             = -6,
            ErrorNoAcknowledgeIssued            = -7,
            ErrorNullBuffer                     = -8,
            ErrorInvalidBufferSize              = -9,
            ErrorNulllpiResultField             = -10,
            ErrorCRMOperationFailure            = -11,
            ErrorI2CTimeout                     = -12,
            ErrorI2CArbitrationLost             = -13,
            ErrorI2CGotoAnUndefined             = -14
        }



        /// <summary>
        /// Written into the byRW byte of a packet. Read, Write and WriteRead each set the direction
        /// themselves.
        /// </summary>
        public enum RWOperation : byte
        {
            Write = 1,
            Read = 2
        }



        /// <summary>
        /// Sets both packets' addresses so the write and read halves of WriteRead target the same
        /// device. The getter reads only I2CP.
        /// </summary>
        public byte Addr { get { return I2CP.byAddr; } set { I2CP.byAddr = value; I2CP_Aux.byAddr = value; } }
        /// <summary>
        /// Rejects anything outside Write and Read; for example, (RWOperation)0 or 3 throws. The
        /// next Read, Write or WriteRead replaces this field with its own direction.
        /// </summary>
        public RWOperation RW { get { return (RWOperation)I2CP.byRW; } set { if (!Enum.IsDefined(typeof(RWOperation), value)) throw new Exception("[I2C]Invalid value"); I2CP.byRW = (byte)value; } }
        /// <summary>
        /// Read and Write replace wLen with their count argument, so a value set here is
        /// overwritten by the next transfer.
        /// </summary>
        public uint Length { get { return I2CP.wLen; } set { I2CP.wLen = value; } }
        /// <summary>
        /// Holds lpiResult as decoded from the block after the last Read, Write or WriteRead, on
        /// both success and failure. For WriteRead it is the read half's value.
        /// </summary>
        public int Result { get { return I2CP.lpiResult; } }

        /// <summary>
        /// Packet for single transfers and for the read half of WriteRead. It is copied into a
        /// local before each transfer and replaced by the decoded packet afterwards.
        /// </summary>
        private I2CPacket I2CP;
        /// <summary>
        /// Write half of WriteRead. Only its address persists meaningfully, because WriteRead never
        /// stores the decoded first record back here.
        /// </summary>
        private I2CPacket I2CP_Aux;

        /// <summary>
        /// Serialisers shared by every transfer; each conversion overwrites their contents.
        /// Encoding and decoding of one transfer therefore must not interleave with another
        /// transfer on the same instance.
        /// </summary>
        private I2C_PACKET I2C_P;
        private I2C_PACKET_DOUBLE I2C_P_DOUBLE;

        /// <summary>
        /// Decodes a returned transfer block: SetBytes unpacks it into I2C_P, then each field is
        /// read back. pbyBuf comes back as a 512-byte array read from the packer's buffer, whatever
        /// length was sent.
        /// </summary>
        private I2CPacket ConvertBuffertoI2CP(Byte[] buffer)
        {
            I2CPacket i2cP = new I2CPacket();

            I2C_P.SetBytes(buffer);

             i2cP.byAddr = I2C_P.byAddr;
             i2cP.byRW = I2C_P.byRW;
             i2cP.pbyBuf = I2C_P.pbyBuf;
             i2cP.wLen = I2C_P.wLen;
             i2cP.lpiResult = I2C_P.lpiResult;

            return i2cP;

        }

        /// <summary>
        /// Works like ConvertBuffertoI2CP for the two-record block. numPacket 1 selects the first
        /// record (the write half), 2 selects the second (the read half), and anything else throws.
        /// WriteRead only asks for 2.
        /// </summary>
        private I2CPacket ConvertBuffertoI2CP_DOUBLE(int numPacket, Byte[] buffer)
        {

            I2CPacket i2cP = new I2CPacket();

            if (numPacket == 1)
            {
                I2C_P_DOUBLE.SetBytes(buffer);

                i2cP.byAddr = I2C_P_DOUBLE.byAddr1;
                i2cP.byRW = I2C_P_DOUBLE.byRW1;
                i2cP.pbyBuf = I2C_P_DOUBLE.pbyBuf1;
                i2cP.wLen = I2C_P_DOUBLE.wLen1;
                i2cP.lpiResult = I2C_P_DOUBLE.lpiResult1;
            }
            else if(numPacket == 2)
            {
                I2C_P_DOUBLE.SetBytes(buffer);

                i2cP.byAddr = I2C_P_DOUBLE.byAddr2;
                i2cP.byRW = I2C_P_DOUBLE.byRW2;
                i2cP.pbyBuf = I2C_P_DOUBLE.pbyBuf2;
                i2cP.wLen = I2C_P_DOUBLE.wLen2;
                i2cP.lpiResult = I2C_P_DOUBLE.lpiResult2;
            }
            else
                throw new Exception("[I2C]Invalid Packet number");

            return i2cP;

        }

        /// <summary>
        /// Encodes one packet: the fields are copied into I2C_P, and GetBytes packs them and
        /// returns the transfer block. A null pbyBuf throws inside the pbyBuf setter when it reads
        /// value.Length.
        /// </summary>
        private byte[] ConvertI2CPtoBuffer(I2CPacket i2cP)
        {

                I2C_P.byAddr = i2cP.byAddr;
                I2C_P.byRW = i2cP.byRW;
                I2C_P.pbyBuf = i2cP.pbyBuf;
                I2C_P.wLen = i2cP.wLen;
                I2C_P.lpiResult = i2cP.lpiResult;
                

                return I2C_P.GetBytes();

            }


        /// <summary>
        /// Encodes a write-then-read pair. i2cP_Aux becomes record 1 (unpacked offsets 0–19) and
        /// i2cP becomes record 2 (offsets 20–39).
        /// </summary>
        private byte[] ConvertI2CPtoBuffer_DOUBLE(I2CPacket i2cP_Aux, I2CPacket i2cP)
        {


            

            I2C_P_DOUBLE.byAddr1 = i2cP_Aux.byAddr;
            I2C_P_DOUBLE.byRW1 = i2cP_Aux.byRW;
            I2C_P_DOUBLE.pbyBuf1 = i2cP_Aux.pbyBuf;
            I2C_P_DOUBLE.wLen1 = i2cP_Aux.wLen;
            I2C_P_DOUBLE.lpiResult1 = i2cP_Aux.lpiResult;
            
            I2C_P_DOUBLE.byAddr2 = i2cP.byAddr;
            I2C_P_DOUBLE.byRW2 = i2cP.byRW;
            I2C_P_DOUBLE.pbyBuf2 = i2cP.pbyBuf;
            I2C_P_DOUBLE.wLen2 = i2cP.wLen;
            I2C_P_DOUBLE.lpiResult2 = i2cP.lpiResult;


            return I2C_P_DOUBLE.GetBytes();
        }





        
        /// <summary>
        /// Holds one packet in a 20-byte layout: address at 0, RW at 4, buffer at 8, wLen at 12 and
        /// result at 16. The data buffer and the result live in their own builders and are attached
        /// with SetStruct. GetBytes compacts the layout to 16 bytes and wraps it in the transfer
        /// block; SetBytes reverses that.
        /// </summary>
        class I2C_PACKET{
            /// <summary>
            /// Sized to I2C_TXBUFFERSIZE (512) and attached at offset 8 of cStruct each time pbyBuf
            /// is set.
            /// </summary>
            StructBuilder pBuffer;
            StructBuilder pResult;

            /// <summary>
            /// Field layout of one packet, PACKET_SIZE (20) bytes long. After GetBytes its first 16
            /// bytes hold the packed form until SetBytes rewrites them.
            /// </summary>
            StructBuilder cStruct;
            /// <summary>
            /// Block handed to DeviceIOControl: cStruct is attached at offset 0 and the handle
            /// marker is written at offset 4.
            /// </summary>
            StructBuilder cStructTB;

            public I2C_PACKET(){
                this.cStruct = new StructBuilder(PACKET_SIZE);
                this.pBuffer = new StructBuilder(I2C_TXBUFFERSIZE);
                this.pResult = new StructBuilder(4);

                this.cStructTB = new StructBuilder(8);
            }


            /// <summary>
            /// A single byte at offset 0. SetBytes zero-fills the three bytes after it.
            /// </summary>
            public byte byAddr {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(0, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(0, v);
                }
            }

            public byte byRW {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(4, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(4, v);
                }
            }

            /// <summary>
            /// The setter copies Math.Min(value.Length, 512) bytes, so a 600-byte array contributes
            /// only its first 512, and then reattaches pBuffer at offset 8. The getter returns all
            /// 512 bytes of pBuffer.
            /// </summary>
            public byte[] pbyBuf {
                get{
                    byte[] ret = new byte[pBuffer.GetSize()];

                    pBuffer.Get(0, pBuffer.GetSize(), ref ret);

                    return ret;
                }
                set{
                    pBuffer.Set(0, value, Math.Min(value.Length, pBuffer.GetSize()));
                    cStruct.SetStruct(8, pBuffer);
                }
            }

            /// <summary>
            /// Four bytes at offset 12, converted with the same true flag used for every multi-byte
            /// field here. Only the first two of these bytes are carried into the packed form.
            /// </summary>
            public uint wLen{
                get{
                    byte[] ret = new byte[4];
                    this.cStruct.Get(12, 4, ref ret);
                    return FentetorMath.BuffToUint(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.UintToBuff(v, 0, value, true);
                    this.cStruct.Set(12, v);
                }
            }

            /// <summary>
            /// Kept in the 4-byte pResult builder and attached to cStruct at offset 16. The getter
            /// reads pResult.
            /// </summary>
            public int lpiResult{
                get{
                    byte[] ret = new byte[pResult.GetSize()];
                    pResult.Get(0, pResult.GetSize(), ref ret);

                    return FentetorMath.BuffToInt(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.IntToBuff(v, 0, value, true);

                    pResult.Set(0, v, 4);

                    cStruct.SetStruct(16, pResult);
                }
            }

            /// <summary>
            /// Compacts the 20-byte layout into 16 bytes. Address goes to 0, RW to 1, buffer bytes
            /// 8–11 to 4–7, wLen bytes 12–13 to 8–9 and result bytes 16–19 to 12–15; bytes 2–3 and
            /// 10–11 are zero.
            /// </summary>
            public byte[] GetBytes (){

                byte[] bytes = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref bytes);
                
                byte[] packed = new byte[16];
                packed[0] =  bytes[0];
                packed[1] =  bytes[4];
                packed[2] =  0;
                packed[3] =  0;
                packed[4] =  bytes[8];
                packed[5] =  bytes[9];
                packed[6] =  bytes[10];
                packed[7] =  bytes[11];
                packed[8] =  bytes[12];	
                packed[9] =  bytes[13];
                packed[10] =  0;
                packed[11] =  0;
                packed[12] =  bytes[16];
                packed[13] =  bytes[17];	
                packed[14] =  bytes[18];
                packed[15] =  bytes[19];

	
                // Overwrites the first 16 bytes of cStruct with the packed form. Until SetBytes
                // runs, the RW and wLen getters read packed bytes instead of their own fields.
                cStruct.Set(0, packed, 16);
                
                // The packed cStruct goes at offset 0 of the transfer block.
                cStructTB.SetStruct(0, cStruct);

                // Offset 4 carries IOCodes.HANDLE (1), marking a single-packet block. The double
                // packer writes DOUBLE_HANDLE (2) instead.
                byte[] handle = new byte[4];
                FentetorMath.UintToBuff(handle, 0, (uint)IOCodes.HANDLE, true);
                cStructTB.Set(4, handle, handle.Length);
                
                byte[] retval = new byte[cStructTB.GetSize()];

                cStructTB.Get(0, ref retval);

                return retval;

            }

            /// <summary>
            /// Loads a returned transfer block and expands the 16-byte packed form back into the
            /// 20-byte layout. This is the exact inverse of the GetBytes mapping, with padding
            /// bytes 1–3, 5–7 and 14–15 zero-filled.
            /// </summary>
            public void SetBytes(byte[] data){
                // Copies the block into cStructTB; the packed bytes are then read back through
                // cStruct.
                cStructTB.Set(0, data);
                
                byte[] packed = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref packed);
                
                byte[] bytes = new byte[PACKET_SIZE];
                
                bytes[0]= packed[0];
                bytes[1]= 0;
                bytes[2]= 0;
                bytes[3]= 0;
                bytes[4]= packed[1];
                bytes[5]= 0;
                bytes[6]= 0;
                bytes[7]= 0;
                bytes[8]= packed[4];
                bytes[9]= packed[5];
                bytes[10]= packed[6];
                bytes[11]= packed[7];
                bytes[12]= packed[8];
                bytes[13]= packed[9];
                bytes[14]= 0;
                bytes[15]= 0;
                bytes[16]= packed[12];
                bytes[17]= packed[13];
                bytes[18]= packed[14];
                bytes[19]= packed[15];
                
                cStruct.Set(0, bytes, bytes.Length);

            }
        }

        
        /// <summary>
        /// Same scheme for two packets: record 1 sits at 0–19 and record 2 at 20–39 of a 40-byte
        /// cStruct. Each record has its own buffer and result builder and packs to 16 bytes.
        /// </summary>
        class I2C_PACKET_DOUBLE{
            StructBuilder pBuffer1;
            StructBuilder pBuffer2;
            StructBuilder pResult1;
            StructBuilder pResult2;

            StructBuilder cStruct;
            StructBuilder cStructTB;

            public I2C_PACKET_DOUBLE(){
                this.cStruct = new StructBuilder(PACKET_SIZE * 2);
                this.pBuffer1 = new StructBuilder(I2C_TXBUFFERSIZE);
                this.pBuffer2 = new StructBuilder(I2C_TXBUFFERSIZE);
                this.pResult1 = new StructBuilder(4);
                this.pResult2 = new StructBuilder(4);

                this.cStructTB = new StructBuilder(8);
            }


            public byte byAddr1 {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(0, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(0, v);
                }
            }

            /// <summary>
            /// Every record-2 field sits 20 bytes after its record-1 counterpart: address 20, RW
            /// 24, buffer 28, wLen 32, result 36.
            /// </summary>
            public byte byAddr2 {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(20, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(20, v);
                }
            }

            public byte byRW1 {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(4, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(4, v);
                }
            }

            public byte byRW2 {
                get{
                    byte[] ret = new byte[1];
                    this.cStruct.Get(24, 1, ref ret);
                    return ret[0];
                }
                set{
                    byte[] v = new byte[1];
                    v[0] = value;
                    this.cStruct.Set(24, v);
                }
            }

            public byte[] pbyBuf1 {
                get{
                    byte[] ret = new byte[pBuffer1.GetSize()];

                    pBuffer1.Get(0, pBuffer1.GetSize(), ref ret);

                    return ret;
                }
                set{
                    pBuffer1.Set(0, value, Math.Min(value.Length, pBuffer1.GetSize()));
                    cStruct.SetStruct(8, pBuffer1);
                }
            }

            /// <summary>
            /// Same 512-byte cap as pbyBuf1, but this buffer is attached at offset 28.
            /// </summary>
            public byte[] pbyBuf2 {
                get{
                    byte[] ret = new byte[pBuffer2.GetSize()];

                    pBuffer2.Get(0, pBuffer2.GetSize(), ref ret);

                    return ret;
                }
                set{
                    pBuffer2.Set(0, value, Math.Min(value.Length, pBuffer2.GetSize()));
                    cStruct.SetStruct(28, pBuffer2);
                }
            }

            public uint wLen1{
                get{
                    byte[] ret = new byte[4];
                    this.cStruct.Get(12, 4, ref ret);
                    return FentetorMath.BuffToUint(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.UintToBuff(v, 0, value, true);
                    this.cStruct.Set(12, v);
                }
            }

            public uint wLen2{
                get{
                    byte[] ret = new byte[4];
                    this.cStruct.Get(32, 4, ref ret);
                    return FentetorMath.BuffToUint(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.UintToBuff(v, 0, value, true);
                    this.cStruct.Set(32, v);
                }
            }


            public int lpiResult1{
                get{
                    byte[] ret = new byte[pResult1.GetSize()];
                    pResult1.Get(0, pResult1.GetSize(), ref ret);

                    return FentetorMath.BuffToInt(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.IntToBuff(v, 0, value, true);

                    pResult1.Set(0, v, 4);

                    cStruct.SetStruct(16, pResult1);
                }
            }

            public int lpiResult2{
                get{
                    byte[] ret = new byte[pResult2.GetSize()];
                    pResult2.Get(0, pResult2.GetSize(), ref ret);

                    return FentetorMath.BuffToInt(ret, 0, true);
                }
                set{
                    byte[] v = new byte[4];
                    FentetorMath.IntToBuff(v, 0, value, true);

                    pResult2.Set(0, v, 4);

                    cStruct.SetStruct(36, pResult2);
                }
            }


            
            /// <summary>
            /// Packs each record exactly as I2C_PACKET.GetBytes does. Record 2 is shifted by 20 in
            /// the source and by 16 in the output; for example, its wLen bytes 32–33 land at 24–25.
            /// </summary>
            public byte[] GetBytes (){

                byte[] bytes = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref bytes);
                
                byte[] packed = new byte[32];
                packed[0] =  bytes[0];
                packed[1] =  bytes[4];
                packed[2] =  0;
                packed[3] =  0;
                packed[4] =  bytes[8];
                packed[5] =  bytes[9];
                packed[6] =  bytes[10];
                packed[7] =  bytes[11];
                packed[8] =  bytes[12];	
                packed[9] =  bytes[13];
                packed[10] =  0;
                packed[11] =  0;
                packed[12] =  bytes[16];
                packed[13] =  bytes[17];	
                packed[14] =  bytes[18];
                packed[15] =  bytes[19];

                packed[16] =  bytes[20];
                packed[17] =  bytes[24];
                packed[18] =  0;
                packed[19] =  0;
                packed[20] =  bytes[28];
                packed[21] =  bytes[29];
                packed[22] =  bytes[30];
                packed[23] =  bytes[31];
                packed[24] =  bytes[32];	
                packed[25] =  bytes[33];
                packed[26] =  0;
                packed[27] =  0;
                packed[28] =  bytes[36];
                packed[29] =  bytes[37];	
                packed[30] =  bytes[38];
                packed[31] =  bytes[39];
	
                // Overwrites bytes 0–31 of cStruct; bytes 32–39 still hold record 2's unpacked
                // wLen tail and result.
                cStruct.Set(0, packed, 32);
                
                cStructTB.SetStruct(0, cStruct);

                byte[] handle = new byte[4];
                // DOUBLE_HANDLE (2) at offset 4 marks a two-record block.
                FentetorMath.UintToBuff(handle, 0, (uint)IOCodes.DOUBLE_HANDLE, true);
                cStructTB.Set(4, handle, handle.Length);
                
                byte[] retval = new byte[cStructTB.GetSize()];

                cStructTB.Get(0, ref retval);

                return retval;

            }
            /// <summary>
            /// Inverse of GetBytes for both records: packed bytes 0–15 return to 0–19 and packed
            /// 16–31 return to 20–39, with padding zeroed.
            /// </summary>
            public void SetBytes(byte[] data){
                cStructTB.Set(0, data);
                
                byte[] packed = new byte[cStruct.GetSize()];
                cStruct.Get(0, ref packed);
                
                byte[] bytes = new byte[PACKET_SIZE * 2];
                
                bytes[0]= packed[0];
                bytes[1]= 0;
                bytes[2]= 0;
                bytes[3]= 0;
                bytes[4]= packed[1];
                bytes[5]= 0;
                bytes[6]= 0;
                bytes[7]= 0;
                bytes[8]= packed[4];
                bytes[9]= packed[5];
                bytes[10]= packed[6];
                bytes[11]= packed[7];
                bytes[12]= packed[8];
                bytes[13]= packed[9];
                bytes[14]= 0;
                bytes[15]= 0;
                bytes[16]= packed[12];
                bytes[17]= packed[13];
                bytes[18]= packed[14];
                bytes[19]= packed[15];
                
                bytes[20]= packed[16];
                bytes[21]= 0;
                bytes[22]= 0;
                bytes[23]= 0;
                bytes[24]= packed[17];
                bytes[25]= 0;
                bytes[26]= 0;
                bytes[27]= 0;
                bytes[28]= packed[20];
                bytes[29]= packed[21];
                bytes[30]= packed[22];
                bytes[31]= packed[23];
                bytes[32]= packed[24];
                bytes[33]= packed[25];
                bytes[34]= 0;
                bytes[35]= 0;
                bytes[36]= packed[28];
                bytes[37]= packed[29];
                bytes[38]= packed[30];
                bytes[39]= packed[31];
	
                cStruct.Set(0, bytes, bytes.Length);
            }
        }

        /// <summary>
        /// Capacity of every packet buffer. Any transfer whose count exceeds it throws before
        /// anything is sent.
        /// </summary>
        private const int I2C_TXBUFFERSIZE = 512;
        /// <summary>
        /// Size of one unpacked record in cStruct; each record is sent in a packed form of 16
        /// bytes.
        /// </summary>
        private const int PACKET_SIZE = 20;
        /// <summary>
        /// Plain carrier for one transfer's fields. Assigning it copies the fields, but pbyBuf
        /// still refers to the same array.
        /// </summary>
        struct I2CPacket
        {
            public byte byAddr;
            public byte byRW;
            public byte[] pbyBuf;
            public uint wLen;
            public int lpiResult;
        }

        /// <summary>
        /// Values 3000–3016 are function numbers fed to CTL_CODE. HANDLE and DOUBLE_HANDLE are not
        /// control functions but markers written at offset 4 of the transfer block.
        /// </summary>
        enum IOCodes : uint
        {

            SET_SLAVE_MODE  = 3000,
            SET_MASTER_MODE = 3001,
            IS_MASTER       = 3002,
            IS_SLAVE        = 3003,
            GET_CLOCK_RATE  = 3004,
            SET_CLOCK_RATE  = 3005,
            SET_FREQUENCY   = 3006,
            SET_SELF_ADDR   = 3007,
            GET_SELF_ADDR   = 3008,
            TRANSFER        = 3009,
            RESET           = 3010,
            ENABLE_SLAVE    = 3011,
            DISABLE_SLAVE   = 3012,
            SET_SLAVE_TXT   = 3013,
            GET_SLAVE_TXT   = 3014,
            SET_SLAVESIZE   = 3015,
            GET_SLAVESIZE   = 3016,
            HANDLE          = 0x1,
            DOUBLE_HANDLE   = 0x2
        }



        /// <summary>
        /// Each code is recomputed on every access by CTL_CODE. It combines the I2C device type, a
        /// function number from IOCodes, buffered transfer and any-access rights.
        /// </summary>
        private static uint I2C_IOCTL_SET_SLAVE_MODE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_SLAVE_MODE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_MASTER_MODE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_MASTER_MODE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_IS_MASTER { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.IS_MASTER, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_IS_SLAVE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.IS_SLAVE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_GET_CLOCK_RATE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.GET_CLOCK_RATE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_CLOCK_RATE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_CLOCK_RATE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_FREQUENCY { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_FREQUENCY, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_SELF_ADDR { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_SELF_ADDR, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_GET_SELF_ADDR { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.GET_SELF_ADDR, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_TRANSFER { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.TRANSFER, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_RESET { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.RESET, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_ENABLE_SLAVE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.ENABLE_SLAVE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_DISABLE_SLAVE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.DISABLE_SLAVE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_SLAVE_TXT { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_SLAVE_TXT, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_GET_SLAVE_TXT { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.GET_SLAVE_TXT, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_SET_SLAVESIZE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.SET_SLAVESIZE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }
        private static uint I2C_IOCTL_GET_SLAVESIZE { get { return WINIOCTL_H.CTL_CODE(DeviceType.I2C, (uint)IOCodes.GET_SLAVESIZE, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); } }

        /// <summary>
        /// Device handle, opened in the constructor and used by every device operation.
        /// </summary>
        private DriverIO hI2C = new DriverIO();

        /// <summary>
        /// Creates the packers first, so they exist before any transfer can serialise through them.
        /// Then it maps the port to its device name and opens the device for read and write with no
        /// sharing. An undefined port or a failed open throws.
        /// </summary>
        public I2C(I2CPort I2Cnumber)
        {

            this.I2C_P = new I2C_PACKET();
            this.I2C_P_DOUBLE = new I2C_PACKET_DOUBLE();



            string port;
            switch (I2Cnumber)
            {
                case I2CPort.I2C1:
                    port = "I2C1:";
                    break;
                case I2CPort.I2C2:
                    port = "I2C2:";
                    break;
                case I2CPort.I2C3:
                    port = "I2C3:";
                    break;
                default:
                    throw new Exception("[I2C]Invalid I2C device");

            }


            // Opens the device only while the handle is still the invalid value.
            if (hI2C.FileHandle == FileCodes.INVALID_HANDLE_VALUE)
            {
                if (!hI2C.CreateFile(port, GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE, ShareMode.NoShare, CreationDisposition.OPEN_EXISTING, FileAttrib.None))
                {
                    throw new Exception("[I2C]CreateFile failed");
                }
            }

        }




        /// <summary>
        /// Control call with no input or output. Reports failure as false rather than throwing,
        /// unlike the property setters.
        /// </summary>
        public bool SetSlaveMode()
        {
            byte[] outarg = null;

            if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_SLAVE_MODE, ref outarg, 0, ref outarg, 0)) { return false; }

            return true;
        }


        /// <summary>
        /// Same pattern as SetSlaveMode: no arguments, and false on failure.
        /// </summary>
        public bool SetMasterMode()
        {
            byte[] outarg = null;

            if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_MASTER_MODE, ref outarg, 0, ref outarg, 0)) { return false; }

            return true;
        }

        /// <summary>
        /// Reads one byte back; only the value 1 means master, and any other byte yields false. On
        /// failure it returns false and leaves ismaster unchanged.
        /// </summary>
        public bool IsMaster(ref bool ismaster)
        {
            byte[] inarg = new byte[1];
     
            if (!hI2C.DeviceIOControl(I2C_IOCTL_IS_MASTER, ref inarg, 0, ref inarg, 1)) { return false; }

            if (inarg[0] == 1) { ismaster = true; }
            else { ismaster = false; }

            return true;
        }

        /// <summary>
        /// Same one-byte scheme as IsMaster: only the value 1 means slave.
        /// </summary>
        public bool IsSlave(ref bool isslave)
        {
            byte[] inarg = new byte[1];

            if (!hI2C.DeviceIOControl(I2C_IOCTL_IS_SLAVE, ref inarg, 0, ref inarg, 1)) { return false; }

            if (inarg[0] == 1) { isslave = true; }
            else { isslave = false; }

            return true;
        }

        /// <summary>
        /// A two-byte value that passes through short, so the full ushort range survives the round
        /// trip. For example, 40000 is sent as short -25536 and read back as 40000. Both directions
        /// throw on failure.
        /// </summary>
        public ushort ClockRate {

            get
            {

                byte[] outarg = new byte[2];
       
                if (!hI2C.DeviceIOControl(I2C_IOCTL_GET_CLOCK_RATE, ref outarg, 0, ref outarg, outarg.Length))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_GET_CLOCK_RATE failed");
                }
                short rate = FentetorMath.BuffToShort(outarg, 0, true);
                return (ushort)rate;
            }
            set
            {
                byte[] inarg = new byte[2];
                FentetorMath.ShortToBuff(inarg, 0, (short)value, true);

                if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_CLOCK_RATE, ref inarg, inarg.Length, ref inarg, 0))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_CLOCK_RATE failed");
                }
            }

        }

        /// <summary>
        /// Write-only; four bytes are produced with the same true flag as the packet fields. Throws
        /// on failure.
        /// </summary>
        public uint Frequency {
            set
            {
                byte[] inarg = new byte[4];
                FentetorMath.UintToBuff(inarg, 0, value, true);

                if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_FREQUENCY, ref inarg, inarg.Length, ref inarg, 0))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_FREQUENCY failed");
                }
            }
        }

        /// <summary>
        /// One raw byte in each direction; both the getter and the setter throw on failure.
        /// </summary>
        public byte SelfAddress {
            get
            {

                byte selfaddress;
                byte[] outarg = new byte[1];

                if (!hI2C.DeviceIOControl(I2C_IOCTL_GET_SELF_ADDR, ref outarg, 0, ref outarg, outarg.Length))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_GET_SELF_ADDR failed");
                }

                selfaddress = outarg[0];
                return selfaddress;
            }
            set
            {
                byte[] inarg = new byte[1];

                inarg[0] = value;

                if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_SELF_ADDR, ref inarg, inarg.Length, ref inarg, 0))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_SELF_ADDR failed");
                }
            }
        }

        /// <summary>
        /// No-argument control call that returns false on failure.
        /// </summary>
        public bool Reset()
        {
            byte[] outarg = null;


            if (!hI2C.DeviceIOControl(I2C_IOCTL_RESET, ref outarg, 0, ref outarg, 0)) { return false; }

            return true;
        }

        /// <summary>
        /// No-argument control call that returns false on failure.
        /// </summary>
        public bool EnableSlave()
        {
            byte[] outarg = null;


            if (!hI2C.DeviceIOControl(I2C_IOCTL_ENABLE_SLAVE, ref outarg, 0, ref outarg, 0)) { return false; }

            return true;
        }


        /// <summary>
        /// No-argument control call that returns false on failure.
        /// </summary>
        public bool DisableSlave()
        {

            byte[] outarg = null;

            if (!hI2C.DeviceIOControl(I2C_IOCTL_DISABLE_SLAVE, ref outarg, 0, ref outarg, 0)) { return false; }

            return true;
        }

        /// <summary>
        /// A four-byte value in both directions, converted like Frequency. Both the getter and the
        /// setter throw on failure.
        /// </summary>
        public uint SlaveSize {
            get
            {
                uint slaveSize;
                byte[] outarg = new byte[4];

                if (!hI2C.DeviceIOControl(I2C_IOCTL_GET_SLAVESIZE, ref outarg, 0, ref outarg, outarg.Length))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_GET_SELF_ADDR failed");
                }

                slaveSize = FentetorMath.BuffToUint(outarg, 0, true);
                return slaveSize;
            }
            set
            {
                byte[] inarg = new byte[4];
                FentetorMath.UintToBuff(inarg, 0, value, true);

                if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_SLAVESIZE, ref inarg, inarg.Length, ref inarg, 0))
                {
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_SELF_ADDR failed");
                }
            }
        }


        /// <summary>
        /// Sends the whole array as input, so a null array throws on text.Length. A driver failure
        /// throws, so the method returns only true.
        /// </summary>
        public bool SetSlaveText(byte[] text)
        {


            if (!hI2C.DeviceIOControl(I2C_IOCTL_SET_SLAVE_TXT, ref text, text.Length, ref text, 0))
            {
                throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_SLAVETXT failed");
            }
            return true;
        }

        /// <summary>
        /// Offers text.Length bytes of output space and returns DeviceIOControl_BytesRead's result
        /// unchecked. A null array throws on text.Length.
        /// </summary>
        public int GetSlaveText(ref byte[] text)
        {
            return hI2C.DeviceIOControl_BytesRead(I2C_IOCTL_GET_SLAVE_TXT, ref text, 0, ref text, text.Length);
        }

        /// <summary>
        /// Sends one read packet to the address held in I2CP, then copies the returned buffer into
        /// Buffer. count must lie between 0 and 512, but Buffer's own length is never compared with
        /// count.
        /// </summary>
        public override bool Read(ref byte[] Buffer, int count)
        {
            if (count < 0) throw new Exception("[I2C]Invalid count value");

            // Starting lpiResult placed in the packet before the call. Afterwards, Result reports
            // whatever value the returned block carries.
            int lpiResultBackup = -1234567;
            
            // Struct copy, so I2CP stays untouched until the decoded packet replaces it.
            I2CPacket i2cP = I2CP;

            if (count > I2C_TXBUFFERSIZE) throw new Exception("[I2C]Buffer length bigger than 512bytes");

            i2cP.pbyBuf = Buffer;
            i2cP.wLen = (uint)count;
            i2cP.byRW = (byte)RWOperation.Read;
            i2cP.lpiResult = lpiResultBackup;

            byte[] CompleteBuffer = ConvertI2CPtoBuffer(i2cP);
            byte[] outarg = null;

            // The packet block is the input buffer and no separate output is given. CompleteBuffer
            // is decoded afterwards as the carrier of the outcome.
            if (!hI2C.DeviceIOControl(I2C_IOCTL_TRANSFER, ref CompleteBuffer, CompleteBuffer.Length, ref outarg, 0))
            {
                // Even on failure the block is decoded and copied out, so Result and Buffer
                // reflect what came back.
                i2cP = ConvertBuffertoI2CP(CompleteBuffer);
                I2CP = i2cP;

                // Copies Math.Min(Buffer.Length, 512) bytes. For example, a 4-byte Buffer receives
                // bytes 0–3 of the 512-byte decoded buffer, whatever count was.
                for (int i = 0; i < Math.Min(Buffer.Length, I2C_TXBUFFERSIZE); i++)
                {
                    Buffer[i] = I2CP.pbyBuf[i];
                }
                
                return false;
            }

            // Success path: same decoding and copy as the failure path, but returns true.
            i2cP = ConvertBuffertoI2CP(CompleteBuffer);
            I2CP = i2cP;

            for (int i = 0; i < Math.Min(Buffer.Length, I2C_TXBUFFERSIZE); i++)
            {
                Buffer[i] = I2CP.pbyBuf[i];
            }

            return true;
        }

        /// <summary>
        /// Sends one two-record block: record 1 writes WriteCount bytes from WriteBuffer, and
        /// record 2 reads ReadCount bytes into ReadBuffer, both to the address set by Addr. Each
        /// count must lie between 0 and 512. Only record 2 is decoded back, so WriteBuffer is not
        /// refreshed.
        /// </summary>
        public bool WriteRead(ref byte[] WriteBuffer, int WriteCount, ref byte[] ReadBuffer, int ReadCount)
        {
            if (WriteCount < 0) throw new Exception("[I2C]Invalid WriteCount value");
            if (ReadCount < 0) throw new Exception("[I2C]Invalid ReadCount value");

            // Starting lpiResult values for the two records; only the second is decoded and
            // exposed through Result.
            int lpiResultBackup = -1234567;
            int lpiResultBackup2 = -1234567;

            // I2CP_Aux supplies the write half and I2CP the read half. ConvertI2CPtoBuffer_DOUBLE
            // puts them in record 1 and record 2 respectively.
            I2CPacket i2cP_Aux = I2CP_Aux;
            I2CPacket i2cP = I2CP;

            if (WriteCount > I2C_TXBUFFERSIZE) throw new Exception("[I2C]WriteCount length bigger than 512bytes");
            if (ReadCount > I2C_TXBUFFERSIZE) throw new Exception("[I2C]ReadCount length bigger than 512bytes");


            i2cP_Aux.pbyBuf = WriteBuffer;
            i2cP_Aux.wLen = (uint)WriteCount;
            i2cP_Aux.byRW = (byte)RWOperation.Write;
            i2cP_Aux.lpiResult = lpiResultBackup;

            i2cP.pbyBuf = ReadBuffer;
            i2cP.wLen = (uint)ReadCount;
            i2cP.byRW = (byte)RWOperation.Read;
            i2cP.lpiResult = lpiResultBackup2;

            byte[] CompleteBuffer = ConvertI2CPtoBuffer_DOUBLE(i2cP_Aux, i2cP);
            byte[] outarg = null;

            if (!hI2C.DeviceIOControl(I2C_IOCTL_TRANSFER, ref CompleteBuffer, CompleteBuffer.Length, ref outarg, 0))
            {
                // Decodes only record 2 and stores it in I2CP, so Result afterwards holds the read
                // half's value even when the call failed.
                i2cP = ConvertBuffertoI2CP_DOUBLE(2, CompleteBuffer);
                I2CP = i2cP;

                // Copies Math.Min(ReadBuffer.Length, 512) decoded bytes, regardless of ReadCount.
                for (int i = 0; i < Math.Min(ReadBuffer.Length, I2C_TXBUFFERSIZE); i++)
                {
                    ReadBuffer[i] = I2CP.pbyBuf[i];
                }
                
                return false;
            }

            // Success path: same decoding and copy of record 2 as above, but returns true.
            i2cP = ConvertBuffertoI2CP_DOUBLE(2, CompleteBuffer);
            I2CP = i2cP;

            for (int i = 0; i < Math.Min(ReadBuffer.Length, I2C_TXBUFFERSIZE); i++)
            {
                ReadBuffer[i] = I2CP.pbyBuf[i];
            }

            return true;
        }

        /// <summary>
        /// Same flow as Read with RW set to Write. Afterwards, Buffer is overwritten with the first
        /// Math.Min(Buffer.Length, 512) bytes of the decoded buffer, on success and on failure
        /// alike.
        /// </summary>
        public override bool Write(ref byte[] Buffer, int count)
        {
            if (count < 0) throw new Exception("[I2C]Invalid count value");

            int lpiResultBackup = -1234567;

            // Struct copy of I2CP; the address set through Addr travels with it.
            I2CPacket i2cP = I2CP;

            if (count > I2C_TXBUFFERSIZE) throw new Exception("[I2C]Buffer length bigger than 512bytes");

            i2cP.pbyBuf = Buffer;
            i2cP.wLen = (uint)count;
            i2cP.byRW = (byte)RWOperation.Write;
            i2cP.lpiResult = lpiResultBackup;

            byte[] CompleteBuffer = ConvertI2CPtoBuffer(i2cP);
            byte[] outarg = null;

            // The block is sent as input only and decoded afterwards, as in Read.
            if (!hI2C.DeviceIOControl(I2C_IOCTL_TRANSFER, ref CompleteBuffer, CompleteBuffer.Length, ref outarg, 0))
            {
                // The failure path still decodes the block, updates I2CP and copies the buffer
                // back before returning false.
                i2cP = ConvertBuffertoI2CP(CompleteBuffer);
                I2CP = i2cP;

                for (int i = 0; i < Math.Min(Buffer.Length, I2C_TXBUFFERSIZE); i++)
                {
                    Buffer[i] = I2CP.pbyBuf[i];
                }

                return false;
            }

            // Success path: same decoding and copy as the failure path, but returns true.
            i2cP = ConvertBuffertoI2CP(CompleteBuffer);
            I2CP = i2cP;

            for (int i = 0; i < Math.Min(Buffer.Length, I2C_TXBUFFERSIZE); i++)
            {
                Buffer[i] = I2CP.pbyBuf[i];
            }

            return true;
        }
    }
}
