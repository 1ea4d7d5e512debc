using System;
using System.Text;
using Fentetor.Common;
using Fentetor.Drivers;
using Fentetor.Imported;

namespace Fentetor.Drivers.ConnectCore_MXF
{
    /// <summary>
    /// Wraps the "HIC1:" driver. Every transfer packs a packet into the driver's layout, sends it
    /// with one IOCTL and unpacks the result.
    /// </summary>
    public class HSI2C : Fentetor.Drivers.I2C
    {
        /// <summary>
        /// Only HSI2C1 has a driver name; any other value makes the constructor throw.
        /// </summary>
        public enum HSI2CPort : uint
        {
            HSI2C1 = 1
        }

        // GPIO I2C operation type.
        public enum RWOperation : byte
        {
            /// <summary>
            /// Written as-is into byRW of the packet.
            /// </summary>
            Write=1,
            Read=2
        }

        // Error code definitions
        public enum I2CResult : int
        {
            /// <summary>
            /// Every defined failure code is negative, so zero is the only success value.
            /// </summary>
            NoError                             =  0,
            ErrorMutexCreationFailed            = -1,   //! @VAR_ENUM - Could not create Mutex object
            ErrorPhysicalVirtualMappingFailed   = -2,   //! @VAR_ENUM - Registers mapping failed
            ErrorEventCreationFailed            = -3,   //! @VAR_ENUM - Worker thread - event creation failed
            ErrorIRQSystemInterruptIDMappingFailed  = -4,    //! @VAR_ENUM - Could not map the interrupt from system interrupt
            ErrorInterruptInitializationFailed  = -5,   //! @VAR_ENUM - Could not initialize interupts
            ErrorWorkerThreadFailed             = -6,   //! @VAR_ENUM - Worker thread - failed to create
            // Error codes returned via the HSI2C_PACKET struct
            ErrorNoAcknowledgeIssued            = -7,   //! @VAR_ENUM - no acknowledge was issued when a byte was sent
            ErrorNullBuffer                     = -8,   //! @VAR_ENUM - Null buffer - in the HSI2C struct
            ErrorInvalidBufferSize              = -9,   //! @VAR_ENUM - Invalid buffer size - in the HSI2C struct
            ErrorNulllpiResultField             = -10,  //! @VAR_ENUM - NULL lpiResult Field - in the HSI2C struct
            ErrorCRMOperationFailure            = -11,  //! @VAR_ENUM - Clock reset module operatio nfailed
            ErrorI2CTimeout                     = -12,  //! @VAR_ENUM - i2c timeout - the i2c interrupt was not received

            ErrorI2CArbitrationLost             = -13,  //! @VAR_ENUM - i2c arbitration lost while in master transmit I2C_MTX or master receive I2C_MRX mode.
            ErrorI2CGotoAnUndefined             = -14,  //! @VAR_ENUM - this error should never happen.  undefined behaviour detected.

        }

        /// <summary>
        /// Static, so all HSI2C instances share this one handle. The first constructor that
        /// succeeds opens it, and this class never closes it.
        /// </summary>
        static DriverIO hHSI2C = new DriverIO();

        #region IOCTLs

        // @CONST [uint] - IOCTL - Sets the I2C operation mode to slave
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_SET_SLAVE_MODE
        { 
            get 
            {
                // In the winioctl.h CTL_CODE layout the function number sits in bits 2-13, so 3000
                // contributes 3000 << 2 = 12000. METHOD_BUFFERED and FILE_ANY_ACCESS add 0. The
                // driver must expect the same device type and number.
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3000, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            } 
        }

        // @CONST [uint] - IOCTL - Sets the I2C operation mode to master
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_SET_MASTER_MODE
        {
            get 
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3001, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Retrieves operation mode
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_IS_MASTER
        {
            get 
            { 
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3002, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Retrieves operation mode
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_IS_SLAVE
        {
            get 
            { 
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3003, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Get Clock Rate register 
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_GET_CLOCK_RATE
        {
            get
            { 
                return WINIOCTL_H.CTL_CODE(DeviceType.FILE_DEVICE_HAL, 3004, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }


        // @CONST [uint] - IOCTL - Set Clock Rate register 
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_SET_CLOCK_RATE
        { 
            get 
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3005, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Set I2C clock frequency 
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_SET_FREQUENCY
        { 
            get
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3006, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Set Own address register 
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_SET_SELF_ADDR
        { 
            get {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3007, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Get Own address register 
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_GET_SELF_ADDR
        { 
            get {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3008, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Transfer
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_TRANSFER
        { 
            get 
            {
                // Read and Write both send their packet through this one code; the direction
                // travels in byRW.
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3009, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Reset
        // @COMM    <NL>
        private static uint HSI2C_IOCTL_RESET
        { 
            get {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3010, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Enable slave
        // @COMM    not used
        private static uint HSI2C_IOCTL_ENABLE_SLAVE
        { 
            get {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3011, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Disable slave
        // @COMM    not used
        private static uint HSI2C_IOCTL_DISABLE_SLAVE
        { 
            get
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3012, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Set slave transmit data
        // @COMM    not used
        private static uint HSI2C_IOCTL_SET_SLAVE_TXT
        { 
            get 
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3013, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Get slave transmit data
        // @COMM    not used
        private static uint HSI2C_IOCTL_GET_SLAVE_TXT
        { 
            get {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3014, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Set slave size
        // @COMM    not used
        private static uint HSI2C_IOCTL_SET_SLAVESIZE
        { 
            get 
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3015, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        // @CONST [uint] - IOCTL - Get slave size
        // @COMM    not used
        private static uint HSI2C_IOCTL_GET_SLAVESIZE
        { 
            get 
            {
                return WINIOCTL_H.CTL_CODE( DeviceType.FILE_DEVICE_HAL, 3016, MethodType.METHOD_BUFFERED, AccessType.FILE_ANY_ACCESS); 
            }
        }

        #endregion

        #region Structures
        // @STRUCT - The structure used to transfer information from user mode to kernel mode
        // @MEMBER byte (byAddr)    - I2C slave address
        // @MEMBER byte (byRW)      - Read or write operation
        // @MEMBER byte (pbyBuf)    - Data Buffer
        // @MEMBER uint (wLen)      - Data length
        // @MEMBER int (lpiResult)  - Return value to user mode
        // ||||||||||||||| Class for creating HSI2C_PACKET ||||||||||||||||
        class HSI2C_PACKET
        {
            // @FIELD  StructBuilder - backend buffer for data bytes
            private StructBuilder               pBuffer;
            // @FIELD  StructBuilder - backend buffer for the result
            private StructBuilder               pResult;
            // @FIELD  StructBuilder - backend buffer for all the elements
            private StructBuilder               cStruct;
            // @FIELD  StructBuilder - final packet buffer
            private StructBuilder               cStructTB;

            /// <summary>
            /// cStruct keeps five 4-byte slots: address at 0, RW at 4, buffer at 8, length at 12
            /// and result at 16, so 5 x 4 = 20 bytes. pBuffer's 512 matches the count limit in Read
            /// and Write. cStructTB's 8 bytes hold cStruct at 0 and a 4-byte tag at 4.
            /// </summary>
            public HSI2C_PACKET()
            {
                // original packet size
                cStruct                 = new StructBuilder(20);
                // buffer data maximum length
                pBuffer                 = new StructBuilder(512);
                // result structure
                pResult                 = new StructBuilder(4);

                // final packet size when sending to alignment in version module
                cStructTB                = new StructBuilder(8 );
            }
            // @CMEMBER - set/get slave address from/into cStruct buffer
            public byte byAddr
            {
                get
                {
                    byte[] buffer = new byte[1];
                    // Only the first byte of the 4-byte slot is used.
                    cStruct.Get(0,1,ref buffer);    //address offset is 0 and 1 element
                    return buffer[0];
                }
                set
                {
                    byte[] buffer = new byte[1];
                    buffer[0]=value;
                    cStruct.Set(0,buffer); //address: 1 slot in buffer
                }
            }

            // @CMEMBER - set/get read/write operation from/into cStruct buffer
            public byte byRW
            {
                get
                {
                    byte[] buffer = new byte[1];
                    cStruct.Get(4,1,ref buffer);    // operation offset is 4 and 1 element
                    return buffer[0];
                }
                set
                {
                    byte[] buffer = new byte[1];
                    buffer[0]=value;
                    cStruct.Set(4,buffer);   // operation offset is 4 and 1 element of cStruct
                }
            }

            // @CMEMBER - set/get a (buffer) of data bytes from/into cStruct buffer
            public byte[] pbyBuf
            {
                get
                {
                    // Always returns all 512 bytes of pBuffer, not just wLen of them. Read and
                    // Write depend on this length when they copy back.
                    byte[] buffer = new byte[pBuffer.GetSize()];
                    pBuffer.Get(0,pBuffer.GetSize(),ref buffer); // buffer offset in pBuffer 0 and length of buffer
                    return buffer;
                }
                set
                {
                    // A null value throws here. At most 512 bytes are copied, and bytes past
                    // value.Length keep what the previous transfer left in pBuffer.
                    pBuffer.Set(0,value,Math.Min(value.Length,pBuffer.GetSize()));       // set 
                    cStruct.SetStruct(8,pBuffer);    // set struct, offset in cStruct beginning of data (8), and pBuffer size
                }
            }

            // @cmember - set/get data length from/into cStruct buffer
            public uint wLen
            {
                get
                {
                    byte[] buffer = new byte[4];
                    // Reads cStruct, so the value is meaningful only while cStruct is in the
                    // 20-byte layout: after SetBytes and before the next GetBytes. The same holds
                    // for byAddr and byRW.
                    cStruct.Get(12,4,ref buffer);
                    return FentetorMath.BuffToUint(buffer, 0, true);
                }
                set
                {
                    byte[] buffer = new byte[4];
                    FentetorMath.UintToBuff(buffer, 0, value, true);
                    cStruct.Set(12,buffer); 
                }
            }

            // @cmember - set/get result 
            public int lpiResult
            {
                get
                {
                    // Reads pResult, not cStruct bytes 16-19.
                    byte[] buffer = new byte[pResult.GetSize()];
                    pResult.Get(0,pResult.GetSize(),ref buffer);
                    return FentetorMath.BuffToInt(buffer, 0, true);
                }
                set
                {
                    byte[] buffer = new byte[4];
                    FentetorMath.IntToBuff(buffer, 0, value, true);
                    pResult.Set(0,buffer, 4);
                    cStruct.SetStruct(16,pResult); //address result in final buffer offset is 16
                }
            }

            // @cmember Converts to hardware dependent buffer
            // @returns  Hardware dependent byte arrangement
            // ||||||||||||||||| GetBytes |||||||||||||||||||||||||||||||||
            public byte[] GetBytes()
            {
                // Packs the 20-byte layout into 16 bytes. The address goes to 0, RW to 1, the
                // buffer slot to 4-7, two length bytes to 8-9 and the result slot to 12-15.
                byte[] buffer = new byte[cStruct.GetSize()];
                cStruct.Get(0,ref buffer);

                byte[] ncbytes = new byte[16];

                //byte AddrSource;
                ncbytes[0]=buffer[0];
                //byte->4byte alignment
                ncbytes[1]=buffer[4];
                ncbytes[2]=0;
                ncbytes[3]=0;


                //byte* pbyBuf;
                ncbytes[4]=buffer[8];
                ncbytes[5]=buffer[9];
                ncbytes[6]=buffer[10];
                ncbytes[7]=buffer[11];


                //uint wLen;
                ncbytes[8]=buffer[12];
                ncbytes[9]=buffer[13];
                // Only two of the four wLen bytes are carried and the other two are sent as zero.
                // The 512 count limit fits in two bytes.
                ncbytes[10]=0;
                ncbytes[11]=0;

                //int lpiResult;
                ncbytes[12]=buffer[16];
                ncbytes[13]=buffer[17];
                ncbytes[14]=buffer[18];
                ncbytes[15]=buffer[19];

                // From here until SetBytes, cStruct holds the packed layout rather than the one
                // byAddr, byRW and wLen read. Bytes 16-19 keep the old result slot.
                cStruct.Set(0,ncbytes,16);
                // final packet containing cStruct with IOCTL 
                cStructTB.SetStruct(0, cStruct);
                byte[] ioctl = new byte[4];
                // Tag 1 marks a single packet; I2C_PACKET_DOUBLE in I2C writes 2 for a write/read
                // pair.
                FentetorMath.UintToBuff(ioctl, 0, 1, true);
                cStructTB.Set(4,ioctl,ioctl.Length);
                byte[] btb = new byte[cStructTB.GetSize()];
                cStructTB.Get(0,ref btb);
                return btb;
            }

            // @cmember Sets packet from hardware dependent data
            // @parm byte[] data - Hardware dependent byte arrangement
            // ||||||||||||||||||||| SetBytes |||||||||||||||||||||||||||
            public void SetBytes(byte[] data)
            {
                // data is the 8-byte buffer GetBytes returned, taken after the driver call.
                cStructTB.Set(0,data);

                // Assumes cStruct is still packed as GetBytes left it. Running SetBytes twice
                // without a GetBytes in between would unpack bytes that are already unpacked.
                byte[] buffer = new byte[cStruct.GetSize()];
                cStruct.Get(0,ref buffer);

                byte[] ncbytes = new byte[20];

                //byte AddrSource;
                ncbytes[0]=buffer[0];
                // byte->4byte alignment
                ncbytes[1]=0;
                ncbytes[2]=0;
                ncbytes[3]=0;

                //byte AddrDest;
                ncbytes[4]=buffer[1];
                ncbytes[5]=0;
                ncbytes[6]=0;
                ncbytes[7]=0;

                //byte* pbyBuf;
                ncbytes[8]=buffer[4];
                ncbytes[9]=buffer[5];
                ncbytes[10]=buffer[6];
                ncbytes[11]=buffer[7];


                //uint wLen;
                ncbytes[12]=buffer[8];
                ncbytes[13]=buffer[9];
                ncbytes[14]=0;
                ncbytes[15]=0;

                //int lpiResult;
                ncbytes[16]=buffer[12];
                ncbytes[17]=buffer[13];
                ncbytes[18]=buffer[14];
                ncbytes[19]=buffer[15];

                // Restores the 20-byte layout that the byAddr, byRW and wLen getters expect.
                cStruct.Set(0, ncbytes, ncbytes.Length);

            }
        };

        /// <summary>
        /// Value type: a copy duplicates the fields, but pbyBuf still refers to the same array.
        /// </summary>
        private struct HSI2CPacket
        {
            public byte         byAddr;         //slave address of the target i2c device.
            public byte         byRW;           // 1 - write operation, 2 - read operation
            public byte[]       pbyBuf;         //Pointer to the buffer containing the data.
            public uint         wLen;           //Length of the data buffer.
            public int          lpiResult;      //Pointer to the result of the operation
                                                // An error code is returned through this parameter.
                                                // if it is zero, then no error has been detected.
                                                // if it is nonzero, then an error has been detected.
                                                // Unpon completion, this operation does not return the acknowledge status
                                                // of the reception side. This is meant to be cleared by the user through the AckCHeck
                                                // API first.

        }
        #endregion

        #region I2CClassFunctionality

        /// <summary>
        /// Holds the packet from the last transfer. Before any transfer every field is zero, so
        /// Result reads 0.
        /// </summary>
        HSI2CPacket         HSI2CP;
        /// <summary>
        /// One packet per instance, reused and overwritten by every transfer.
        /// </summary>
        HSI2C_PACKET        HSI2C_P;
        // @CTOR - Designated constructor, and only way to get a valid HSI2C object
        // @PARM unsigned - I2C port Number    
        // @COMM   <NL> Open Driver      <NL>      
        public HSI2C(HSI2CPort HSI2Cnumber)
        {
            // HSI2C Struct userspace
            HSI2C_P                 = new HSI2C_PACKET();
            string                 DriverName=null;
            switch(HSI2Cnumber)
            {
                case HSI2CPort.HSI2C1:
                    DriverName = "HIC1:";
                    break;
                default:
                    throw new Exception("[HSI2C]Invalid I2C device");
            }

            // A failed open leaves the shared handle invalid, so the next constructor tries again.
            // Once it is open, later instances reuse it without opening.
            if(hHSI2C.FileHandle == (IntPtr)Constants.INVALID_HANDLE_VALUE)
                if(!hHSI2C.CreateFile(
                    DriverName,
                    GenericAccessRights.GENERIC_READ | GenericAccessRights.GENERIC_WRITE,
                    ShareMode.NoShare,
                    CreationDisposition.OPEN_EXISTING,
                    FileAttrib.None
                    ))   
                {
                    throw new Exception("[I2C]CreateFile failed");
                }

        }

        //Convert I2C_PACKET struct to Buffer
        private byte[] ConvertI2CPtoBuffer(HSI2CPacket HSi2cP)
        {
            //Copy to class
            HSI2C_P.byAddr=HSi2cP.byAddr;
            HSI2C_P.byRW=HSi2cP.byRW;
            // A null pbyBuf throws here, before anything is sent.
            HSI2C_P.pbyBuf=HSi2cP.pbyBuf;
            HSI2C_P.wLen=HSi2cP.wLen;
            HSI2C_P.lpiResult=HSi2cP.lpiResult;

            //For Windows CE
            return HSI2C_P.GetBytes();
        }

        //Convert Buffer to I2C_PACKET struct
        private HSI2CPacket ConvertBuffertoI2CP(byte[] buffer)
        {
            HSI2CPacket HSi2cP = new HSI2CPacket();
            // Must run before the fields are read, because it unpacks cStruct back into the layout
            // the getters use.
            HSI2C_P.SetBytes(buffer);

            HSi2cP.byAddr=HSI2C_P.byAddr;
            HSi2cP.byRW=HSI2C_P.byRW;
            // Comes back as a new 512-byte copy of pBuffer.
            HSi2cP.pbyBuf=HSI2C_P.pbyBuf;
            HSi2cP.wLen=HSI2C_P.wLen;
            HSi2cP.lpiResult=HSI2C_P.lpiResult;
            return HSi2cP;
        }

        // @CMEMBER - Get and Set the 7-bit slave address 
        public byte Addr
        {
            // Read and Write start from a copy of HSI2CP, so an address set here goes into every
            // later transfer.
            get {return HSI2CP.byAddr;}
            set { HSI2CP.byAddr=value;}
        }

        // @CMEMBER - Set the read or write operation
        public RWOperation RW
        {
            get {return (RWOperation)HSI2CP.byRW;}
            // Read and Write overwrite byRW, so a value set here lasts only until the next
            // transfer.
            set {HSI2CP.byRW = (byte)value;}
        }

        // @CMEMBER - Gets or sets the data length
        public uint Length
        {
            get {return HSI2CP.wLen;}
            // Replaced by count on every transfer.
            set {HSI2CP.wLen = value;}
        }

        // @CMEMBER - Retrieves the result of the operation 
        public int Result
        {
            // Refreshed from the unpacked packet after each Read or Write, whether or not the
            // IOCTL succeeded.
            get { return HSI2CP.lpiResult; }
        }

        // @CMEMBER - Set the i2c unit to be a slave.
        //RETURNS: When the function fails.
        public bool SetSlaveMode()
        {
            // varibles / buffers needed by helper DLL
            byte[] inBuf=null;

            // No data travels either way: both buffers are null with size 0.
            if(!hHSI2C.DeviceIOControl(HSI2C_IOCTL_SET_SLAVE_MODE,
                ref inBuf,
                0,
                ref inBuf,
                0))
            {
                return false;
            }
            return true;
        }

        // @CMEMBER - Set the i2c unit to be a master.
        //RETURNS: When the function fails.
        public bool SetMasterMode()
        {
            // varibles / buffers needed by helper DLL
            byte[] inBuf=null;

            if(!hHSI2C.DeviceIOControl(HSI2C_IOCTL_SET_MASTER_MODE,
                ref inBuf,
                0,
                ref inBuf,
                0))
            {
                return false;
            }
            return true;
        }

        // @CMEMBER - Gets the current i2c operation mode.
        // @COMM    It returns true if the mode is Master.
        //RETURNS: When the function fails.
        public bool IsMaster(ref bool ismaster)
        {
            // varibles / buffers needed by helper DLL
            byte[] OutBuf=new byte[1];

            // InSize 0, so nothing is sent; the driver writes one byte back into the same array.
            if(!hHSI2C.DeviceIOControl(HSI2C_IOCTL_IS_MASTER,
                ref OutBuf,
                0,
                ref OutBuf,
                1))
            {
                return false;
            }

            // Only the byte value 1 counts as master; any other value reads as false.
            if(OutBuf[0] == 1)
                ismaster = true;
            else
                ismaster = false;
            return true;
        }

        // @CMEMBER - Gets the current i2c operation mode.
        // @COMM    It returns true if the mode is Slave.
        // RETURNS: When the function fails.
        public bool IsSlave(ref bool isslave)
        {
            // varibles / buffers needed by helper DLL
           byte[] OutBuf=new byte[1];

            if(!hHSI2C.DeviceIOControl(HSI2C_IOCTL_IS_SLAVE,
                ref OutBuf,
                0,
                ref OutBuf,
                1))
            {
                return false;
            }

            // Only 1 counts as slave.
            if(OutBuf[0] == 1)
                isslave = true;
            else
                isslave = false;
            return true;
        }

        // @CMEMBER - Sets the clock rate register
        public ushort ClockRate
        {
            get
            {
                short serialspeed;
                byte[] OutBuf=new byte[2];

                if( !hHSI2C.DeviceIOControl(HSI2C_IOCTL_GET_CLOCK_RATE, 
                    ref OutBuf, 
                    0, 
                    ref OutBuf,
                    OutBuf.Length)
                    )
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_GET_CLOCK_RATE failed");

                serialspeed = FentetorMath.BuffToShort(OutBuf, 0, true);
                // The cast keeps the 16 bits. A stored 40000 arrives as short -25536 and is cast
                // back to 40000.
                return (ushort)serialspeed;
            }
            set
            {
                byte[] InBuf=new byte[2];
                // (short)value keeps the bit pattern, so values above 32767 still go through.
                FentetorMath.ShortToBuff(InBuf, 0, (short)(value), true);

                if( !hHSI2C.DeviceIOControl(HSI2C_IOCTL_SET_CLOCK_RATE, 
                    ref InBuf, 
                    InBuf.Length, 
                    ref InBuf,
                    0)
                    )
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_CLOCK_RATE failed");
            }
        }

        // @CMEMBER - Sets the I2C clock frequency
        public uint Frequency
        {
            // Write-only; the value is sent as four bytes.
            set
            {
                byte[] InBuf=new byte[4];
                FentetorMath.UintToBuff(InBuf, 0, value, true);

                if( !hHSI2C.DeviceIOControl(HSI2C_IOCTL_SET_FREQUENCY, 
                    ref InBuf, 
                    InBuf.Length, 
                    ref InBuf, 
                    0)
                    )
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_FREQUENCY failed");
            }
        }

        // @CMEMBER - Gets or Sets the own address of the I2C device
        public byte SelfAddress
        {
            get
            {
                byte ownaddr;
                byte[] OutBuf=new byte[1];

                if( !hHSI2C.DeviceIOControl(HSI2C_IOCTL_GET_SELF_ADDR, 
                    ref OutBuf, 
                    0, 
                    ref OutBuf,
                    OutBuf.Length)
                    )
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_GET_SELF_ADDR failed");

                ownaddr = OutBuf[0];

                return ownaddr;
            }
            set
            {
                byte[] InBuf=new byte[1];
                InBuf[0]=value;

                // One byte is sent with no reply expected.
                if( !hHSI2C.DeviceIOControl(HSI2C_IOCTL_SET_SELF_ADDR, 
                    ref InBuf, 
                    InBuf.Length, 
                    ref InBuf, 
                    0)
                    )
                    throw new Exception("[I2C]DeviceIOControl I2C_IOCTL_SET_SELF_ADDR failed");
            }
        }

        // @CMEMBER - Resets the relevant I2C unit.
        // RETURNS: When the function fails.
        public bool Reset()
        {
            // varibles / buffers needed by helper DLL
            byte[] inBuf=null;
            // No data either way.
            if(!hHSI2C.DeviceIOControl(HSI2C_IOCTL_RESET,
                ref inBuf,
                0,
                ref inBuf, 
                0))
            {
                return false;
            }
            return true;
        }

        /// <summary>Read from I2C slave/device</summary>
        /// <param name="Buffer">buffer to read the bytes into.</param>
        /// <param name="count">NuOf bytes to transmit</param>
        /// <returns>bool</returns>
        public override bool Read(ref byte[] Buffer,int count) 
        {
            //create a temp buffer in order to detect where the msg is truncated.
            int                 temp            = -1234567;
            // Copies the struct, so the changes below stay local until HSI2CP is reassigned after
            // the call.
            HSI2CPacket         HSi2cP=HSI2CP;

            // Keeps wLen within the 512-byte pBuffer. count is never compared with Buffer.Length:
            // wLen takes count, while the bytes copied in are min(Buffer.Length, 512).
            if (count > 512)
                throw new Exception("[I2C]Buffer length bigger than 512bytes");

            HSi2cP.pbyBuf = Buffer;
            HSi2cP.wLen = (uint)count;
            HSi2cP.byRW=(byte)RWOperation.Read;
            // If lpiResult comes back unchanged, Result reports this same value.
            HSi2cP.lpiResult = temp;

            // convert structure to userspace.
            byte[] buffer=ConvertI2CPtoBuffer(HSi2cP);

            //receive buffers IOCTL
            byte[] OutBuf = null; 

            // One 8-byte packet goes in with no output buffer; the results are read back from the
            // same buffer.
            if (!hHSI2C.DeviceIOControl(HSI2C_IOCTL_TRANSFER, 
                ref buffer, 
                buffer.Length, 
                ref OutBuf, 
                0))
            {
                //Convert Result
                HSi2cP=ConvertBuffertoI2CP(buffer);
                // Stored on failure as well, so Result and Addr reflect this attempt.
                HSI2CP=HSi2cP;

                // OutBuf - returned from helper - contains data.
                for(int i =0; i < Math.Min(Buffer.Length,512); i++)
                    Buffer[i] = HSI2CP.pbyBuf[i];
                // Buffer has already been refilled from pBuffer before this false is returned.
                return false;
            }

            //Convert Result
            HSi2cP=ConvertBuffertoI2CP(buffer);
            HSI2CP=HSi2cP;

            // OutBuf - returned from helper - contains data.
            for(int i = 0; i < Math.Min(Buffer.Length,512); i++)
                Buffer[i] = HSI2CP.pbyBuf[i];

            // Buffer now holds the first min(Buffer.Length, 512) bytes of pBuffer. The pbyBuf copy
            // is 512 bytes long, so the index never runs past it.
            return true;
        }

        /// <summary>Write to I2C slave/device</summary>
        /// <param name="Buffer">buffer to write to slave/device.</param>
        /// <param name="count">NuOf bytes to transmit</param>
        /// <returns>bool.</returns>
        public override bool Write(ref byte[] Buffer,int count) 
        {
            //create a temp buffer in order to detect where the mssage gets truncated.
            int                 temp            = -1234567;
            // Struct copy, as in Read.
            HSI2CPacket         HSi2cP=HSI2CP;

            // Same 512 limit as Read; count sets wLen only.
            if (count > 512)
                throw new Exception("[I2C]Buffer length bigger than 512bytes");

            HSi2cP.pbyBuf = Buffer;
            HSi2cP.wLen = (uint)count;
            HSi2cP.byRW=(byte)RWOperation.Write;
            // If lpiResult comes back unchanged, Result reports this same value.
            HSi2cP.lpiResult = temp;

            // convert structure to userspace.
            byte[] buffer=ConvertI2CPtoBuffer(HSi2cP);

            //receive buffers IOCTL
            byte[] OutBuf = null; 

            // Same TRANSFER code as Read; byRW = 1 selects the write.
            if (!hHSI2C.DeviceIOControl(HSI2C_IOCTL_TRANSFER, 
                ref buffer, 
                buffer.Length, 
                ref OutBuf, 
                0))
            {
                //Convert Result
                HSi2cP=ConvertBuffertoI2CP(buffer);
                // Stored on failure too, so Result reflects this attempt.
                HSI2CP=HSi2cP;

                // OutBuf - returned from helper - contains data.
                for(int i = 0; i < Math.Min(Buffer.Length,512); i++)
                    Buffer[i] = HSI2CP.pbyBuf[i];

                // After a write, Buffer is still overwritten with pBuffer's contents, so it does
                // not stay as the caller passed it.
                return false;
            }

            //Convert Result
            HSi2cP=ConvertBuffertoI2CP(buffer);
            HSI2CP=HSi2cP;

            // OutBuf - returned from helper - contains data.
            for(int i = 0; i < Math.Min(Buffer.Length,512); i++)
                Buffer[i] = HSI2CP.pbyBuf[i];

            // Buffer holds pBuffer's first min(Buffer.Length, 512) bytes here as well.
            return true;
        }

        #endregion
    }
}
