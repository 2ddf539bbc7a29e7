/*
 * Sends commands to a device through a serial-attached USB-to-I2C adapter and reads back its
 * replies. Every reply begins with a 3-byte header: a code, a total length that includes the
 * header, and a status. Any bytes after the header go to ResponseBuffer, or to EventBuffer when
 * the code marks an interrupt report. Sk6100UsbToI2cAdapter owns the serial port and does the
 * direct adapter exchanges. SerialCommander wraps one adapter and configures it when the port
 * opens. HidOverI2cCommander puts a command into MessageBuffer, and Execute then frames it as I2C
 * block writes and reads; the Cmd methods decode the buffers afterwards. Flash addresses are byte
 * addresses on this side and are halved into 16-bit word addresses on the wire.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace GenericHid
{
    /// <summary>
    /// Contract for an adapter: open and close a port, set one control parameter, run one framed
    /// command exchange, and wait until enough input bytes are buffered.
    /// </summary>
    abstract class SkAdapter
    {
        public abstract void OpenComPort(string portName);
        public abstract void CloseComPort();
        public abstract bool CmdSetControlParameter(byte parameterIndex, byte parameterValue);
        /// <summary>
        /// When isWaitEvent is true, the implementation also waits for a following report header
        /// after the normal reply has been read.
        /// </summary>
        public abstract bool AdapterExecute(SkCommunicationType cmdType, bool isWaitEvent);
        public abstract bool WaitForBytes(int numberOfBytes, int timeoutInMs);
    }

    /// <summary>
    /// Adapter that talks to the serial port directly. Each exchange clears the response and event
    /// buffers before writing, so data from an earlier exchange is not mixed into the new result.
    /// </summary>
    class Sk6100UsbToI2cAdapter : SkAdapter
    {
        public SerialPort Comport;
        public byte I2cSlaveAddress;

        /// <summary>
        /// Size of the three working buffers. The length byte of a reply header cannot exceed 255,
        /// so a payload always fits.
        /// </summary>
        const int MAX_PACKET_LENGTH = 256;
        byte[] MessageBuffer = new byte[MAX_PACKET_LENGTH];
        int MessageLength;
        byte[] ResponseBuffer = new byte[MAX_PACKET_LENGTH];
        int ResponseLength;
        byte[] EventBuffer = new byte[MAX_PACKET_LENGTH];
        int EventLength;

        /// <summary>
        /// Reset to ERR_OK at the start of every AdapterExecute. On failure it holds ERR_TIMEOUT or
        /// the status byte the adapter reported.
        /// </summary>
        public Sk6100ErrCode ErrorCode;

        public Sk6100UsbToI2cAdapter()
        {
            Comport = new SerialPort();
        }
        ~Sk6100UsbToI2cAdapter()
        {
            if (Comport != null) CloseComPort();
            Comport.Dispose();
        }
        /// <summary>
        /// The port is closed first if it is already open, because SerialPort does not allow
        /// PortName to be changed while the port is open. The settings are always 9600 baud, 8 data
        /// bits, one stop bit and no parity.
        /// </summary>
        public override void OpenComPort(string portName)
        {
            if (Comport.IsOpen)
            {
                CloseComPort();
            }
            Comport.BaudRate = 9600;
            Comport.DataBits = 8;
            Comport.StopBits = StopBits.One;
            Comport.Parity = Parity.None;
            Comport.PortName = portName;
            Comport.Open();
        }
        /// <summary>
        /// Any exception from Close is swallowed and the port is disposed instead, so closing never
        /// throws to the caller.
        /// </summary>
        public override void CloseComPort()
        {
            try
            {
                Comport.Close();
            }
            catch
            {
                Comport.Dispose();
            }
        }

        /// <summary>
        /// The address is stored locally before control parameter 0 is sent, so the field keeps the
        /// new value even when the adapter rejects the command.
        /// </summary>
        public bool SetI2cAddress(byte i2cSlaveAddress)
        {
            I2cSlaveAddress = i2cSlaveAddress;
            return CmdSetControlParameter(0, i2cSlaveAddress);
        }

        /// <summary>
        /// SPI and UPDI_SPI send value 1 to parameter 255. Every other protocol, including
        /// HID_OVER_I2C_BOOT, sends value 0.
        /// </summary>
        public bool SetProtocol(SkCommunicationProtocol protocol)
        {
            switch (protocol)
            {
                case SkCommunicationProtocol.SPI:
                case SkCommunicationProtocol.UPDI_SPI:
                    return CmdSetControlParameter(255, 1);
                default:
                    return CmdSetControlParameter(255, 0);
            }
        }

        /// <summary>
        /// Builds the frame [command, frame length, index, value]. Byte 1 is the frame length, and
        /// AdapterExecute uses it as the number of bytes to write, so exactly 4 bytes go out.
        /// </summary>
        public override bool CmdSetControlParameter(byte parameterIndex, byte parameterValue)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)Sk6100CmdCode.CMD_SET_CONTROL_PARAMETER;
            MessageBuffer[1] = 4; // msg len.
            MessageBuffer[2] = parameterIndex;
            MessageBuffer[3] = parameterValue;

            MessageLength = 4;

            return AdapterExecute(SkCommunicationType.ADAPTER_DIRECT);
        }

        /// <summary>
        /// Writes MessageBuffer and parses the reply header. If the header length is above 3, the
        /// payload is read into ResponseBuffer. If it is 3 or less, the status byte decides
        /// success. Example: a header of [code, 7, status] means 4 payload bytes, and
        /// ResponseLength becomes 4. An interrupt-report header is treated as the event itself, and
        /// its payload goes to EventBuffer instead. Each wait allows 500 ms.
        /// </summary>
        public override bool AdapterExecute(SkCommunicationType cmdType = SkCommunicationType.ADAPTER_DIRECT, bool isWaitEvent = false)
        {
            try
            {
                ErrorCode = Sk6100ErrCode.ERR_OK;

                // Clears stale input and output first, so leftover bytes or unsolicited reports
                // from earlier traffic are not taken as the reply to this command.
                Comport.DiscardInBuffer();
                Comport.DiscardOutBuffer();

                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                // The byte count comes from MessageBuffer[1], so every caller must put the full
                // frame length there.
                Comport.Write(MessageBuffer, 0, MessageBuffer[1]);

                if (!WaitForBytes(3, 500))
                {
                    ErrorCode = Sk6100ErrCode.ERR_TIMEOUT;
                    return false;
                }

                byte[] tempBuffer = new byte[3];

                Comport.Read(tempBuffer, 0, 3);
                ResponseLength = 0;
                // When the first header is an interrupt report, response parsing and the extra
                // event wait are both skipped, and the report's payload is read further down.
                if (tempBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    // When a payload is present, the status byte is not examined.
                    if (tempBuffer[1] > 3)
                    {
                        int length = tempBuffer[1] - 3;
                        if (!WaitForBytes(length, 500))
                        {
                            ErrorCode = Sk6100ErrCode.ERR_TIMEOUT;
                            return false;
                        }
                        Comport.Read(ResponseBuffer, 0, length);
                        ResponseLength = length;
                    }
                    else
                    {
                        if (tempBuffer[2] != (byte)Sk6100ErrCode.ERR_OK)
                        {
                            ErrorCode = (Sk6100ErrCode)tempBuffer[2];
                            return false;
                        }
                    }
                }


                // With isWaitEvent, the next header overwrites tempBuffer. If that header is not
                // an interrupt report, no event payload is read, EventLength stays 0, and the call
                // still returns true.
                if (tempBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    if (isWaitEvent)
                    {
                        if (!WaitForBytes(3, 500))
                        {
                            ErrorCode = Sk6100ErrCode.ERR_TIMEOUT;
                            return false;
                        }
                        Comport.Read(tempBuffer, 0, 3);
                    }
                }

                EventLength = 0;
                if (tempBuffer[0] == (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    // Example: a header of [interrupt report, 10, x] gives 7 event bytes in
                    // EventBuffer.
                    int length = tempBuffer[1] - 3;
                    if (length > 0)
                    {
                        if (!WaitForBytes(length, 500))
                        {
                            ErrorCode = Sk6100ErrCode.ERR_TIMEOUT;
                            return false;
                        }
                        Comport.Read(EventBuffer, 0, length);
                        EventLength = length;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the port, such as I/O errors or a closed port, are passed to
                // Common.HandleException with this method's name and reported to the caller as
                // false.
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }

        /// <summary>
        /// Polls every 10 ms against the wall clock until the count is reached or the timeout
        /// passes. It checks once more after the loop, so bytes that arrive during the last sleep
        /// still count. No bytes are consumed.
        /// </summary>
        public override bool WaitForBytes(int numberOfBytes, int timeoutInMs)
        {
            DateTime sTime = DateTime.Now;
            while ((DateTime.Now - sTime).TotalMilliseconds < timeoutInMs)
            {
                if (Comport.BytesToRead >= numberOfBytes)
                {
                    break;
                }
                Thread.Sleep(10);
            }

            return Comport.BytesToRead >= numberOfBytes;
        }
    }

    /// <summary>
    /// Base for commanders that reach the device through one adapter. Its own I2cSlaveAddress is
    /// copied into the adapter when the port opens.
    /// </summary>
    abstract class SerialCommander : SkCommander
    {
        public Sk6100UsbToI2cAdapter Adapter;
        /// <summary>
        /// Must be set before OpenComPort is called, because that call sends it to the adapter.
        /// </summary>
        public byte I2cSlaveAddress;

        public SerialCommander()
        {
            Adapter = new Sk6100UsbToI2cAdapter();
        }

        ~SerialCommander()
        {
            Adapter.CloseComPort();
        }

        /// <summary>
        /// The port is opened first because both settings are sent through AdapterExecute over it.
        /// SelectedProtocol and I2cSlaveAddress must already hold their final values. A failed
        /// setting does not stop the method, and nothing is reported.
        /// </summary>
        public void OpenComPort(string portName)
        {
            Adapter.OpenComPort(portName);
            Adapter.SetProtocol(SelectedProtocol);
            Adapter.SetI2cAddress(I2cSlaveAddress);
        }

        public void CloseComPort()
        {
            Adapter.CloseComPort();
        }

        /// <summary>
        /// Detection succeeds only when GetDeviceInfo and then GetFlashOpInfo both return true.
        /// Display output is hidden while the flash layout is read. With IsInSearching, a miss
        /// prints "..." on the same line, so repeated polling does not fill the output.
        /// </summary>
        public override bool FindTheHid(bool IsInSearching = false)
        {
            bool result = false;

            try
            {
                // Cleared first so that a detection from an earlier call does not survive a failed
                // attempt.
                myDeviceDetected = false;

                result = GetDeviceInfo();
                if (result)
                {
                    Common.HideDisplay = true;
                    result = GetFlashOpInfo();
                    Common.HideDisplay = false;
                    if (result)
                    {
                        myDeviceDetected = true;
                    }
                }

                if (myDeviceDetected)
                {
                    Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                }
                else
                {
                    if (IsInSearching)
                        Common.DisplayResultSameLine("...");
                    else
                        Common.DisplayResultNextLine("Device is not found.");
                }
                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                // HideDisplay is restored here so that an exception from GetFlashOpInfo does not
                // leave output hidden. The exception is then rethrown, unlike the Execute-style
                // methods, which return false.
                Common.HideDisplay = false;
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        //Get Event Report from a device.
        public bool GetEventReport()
        {
            // Reads one pending report without sending anything, with a 500 ms wait for each part.
            // A header that is not an interrupt report is consumed and dropped, leaving
            // EventLength at 0 and returning true. EventBuffer is not cleared here, so only its
            // first EventLength bytes are current.
            try
            {
                ErrorCode = (byte)Sk6100ErrCode.ERR_OK;

                if (!Adapter.WaitForBytes(3, 500))
                {
                    ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                    return false;
                }

                byte[] tempBuffer = new byte[3];
                Adapter.Comport.Read(tempBuffer, 0, 3);

                EventLength = 0;
                if (tempBuffer[0] == (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    int length = tempBuffer[1] - 3;
                    if (length > 0)
                    {
                        if (!Adapter.WaitForBytes(length, 500))
                        {
                            ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                            return false;
                        }

                        Adapter.Comport.Read(EventBuffer, 0, length);
                        EventLength = length;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }

    }
    /// <summary>
    /// Commander for HID over I2C. The constructor selects HID_OVER_I2C_BOOT, so OpenComPort sends
    /// control value 0 for parameter 255.
    /// </summary>
    class HidOverI2cCommander : SerialCommander
    {
        /// <summary>
        /// These four fields record the byte ranges last passed to the read and write set-address
        /// commands.
        /// </summary>
        long FlashOpReadStartAddr;
        long FlashOpReadEndAddr;
        long FlashOpWriteStartAddr;
        long FlashOpWriteEndAddr;

        public HidOverI2cCommander()
        {
            SelectedProtocol = SkCommunicationProtocol.HID_OVER_I2C_BOOT;
        }

        /// <summary>
        /// Fills MyCodeInfo with the flash layout for the part in CurFwInfo, so device info must be
        /// read first. Each known part number has its own path, and an unknown one returns false.
        /// Exceptions are rethrown, and FindTheHid handles them.
        /// </summary>
        public override bool GetFlashOpInfo()
        {
            bool ret = false;
            byte[] buff = new byte[512];
            try
            {
                switch (CurFwInfo.PartNumber)
                {
                    case 0x5222:
                    case 0x5294:
                        // Writes on these parts go out in 8-byte data packets. The header is read
                        // as 128 bytes, twice the page size, starting at byte address 0x50.
                        WriteDataPacketSize = 8;
                        MyCodeInfo.FlashPageSize = 64;
                        MyCodeInfo.HeaderArea.StartAddr = 0x50;
                        ret = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.FlashPageSize * 2, buff);
                        // Bytes 2 and 3 hold the header's end word, little-endian. Example:
                        // buff[2]=0x3F and buff[3]=0x00 give (0*256+63)*2+1 = 127, the last byte
                        // of word 63.
                        MyCodeInfo.HeaderArea.EndAddr = (buff[3] * MAX_PACKET_LENGTH + buff[2]) * 2 + 1;
                        // A header size under 128 keeps the checksum offsets, Size-1 and Size-2,
                        // inside the bytes just read.
                        if (ret && MyCodeInfo.HeaderArea.Size < 128)
                        {
                            // The stored checksum sits little-endian in the header's last two
                            // bytes. The calculated checksum covers every header byte before it.
                            MyCodeInfo.HeaderArea.StoredChecksum = (UInt16)(buff[MyCodeInfo.HeaderArea.Size - 1] * MAX_PACKET_LENGTH + buff[MyCodeInfo.HeaderArea.Size - 2]);
                            MyCodeInfo.HeaderArea.CalculatedChecksum = Common.CalculateChecksum(buff, MyCodeInfo.HeaderArea.Size - 2, true);
                            ret = MyCodeInfo.HeaderArea.IsValid;
                            // The area map is parsed only from a header that passes validation.
                            // Otherwise ret is false and the areas keep their previous values.
                            if (MyCodeInfo.HeaderArea.IsValid)
                            {

                                // Each area is given as two little-endian word addresses. The
                                // start is doubled, and the end is doubled plus 1, so it names the
                                // last byte of the final word. Example: bytes 4 and 5 = 0x00,0x04
                                // give a start of (4*256)*2 = 0x800.
                                MyCodeInfo.BootArea.StartAddr = (buff[5] * MAX_PACKET_LENGTH + buff[4]) * 2;
                                MyCodeInfo.BootArea.EndAddr = (buff[7] * MAX_PACKET_LENGTH + buff[6]) * 2 + 1;
                                MyCodeInfo.SettingArea.StartAddr = (buff[9] * MAX_PACKET_LENGTH + buff[8]) * 2;
                                MyCodeInfo.SettingArea.EndAddr = (buff[11] * MAX_PACKET_LENGTH + buff[10]) * 2 + 1;
                                MyCodeInfo.AppArea.StartAddr = (buff[13] * MAX_PACKET_LENGTH + buff[12]) * 2;
                                MyCodeInfo.AppArea.EndAddr = (buff[15] * MAX_PACKET_LENGTH + buff[14]) * 2 + 1;
                                MyCodeInfo.MfrArea.StartAddr = (buff[17] * MAX_PACKET_LENGTH + buff[16]) * 2;
                                MyCodeInfo.MfrArea.EndAddr = (buff[19] * MAX_PACKET_LENGTH + buff[18]) * 2 + 1;
                                MyCodeInfo.UpgradeArea.StartAddr = (buff[21] * MAX_PACKET_LENGTH + buff[20]) * 2;
                                MyCodeInfo.UpgradeArea.EndAddr = (buff[23] * MAX_PACKET_LENGTH + buff[22]) * 2 + 1;
                                MyCodeInfo.SignatureAddr = (buff[25] * MAX_PACKET_LENGTH + buff[24]) * 2;
                                // Byte 26 holds the page size in words, so the read-time value of
                                // 64 is replaced by twice this byte.
                                MyCodeInfo.FlashPageSize = buff[26] * 2;

                                // Part number, BCD version and revision sit at offsets 28 to 32 of
                                // the boot header.
                                MyCodeInfo.BootFwInfo.PartNumber = (ushort)(buff[29] * MAX_PACKET_LENGTH + buff[28]);
                                MyCodeInfo.BootFwInfo.Version = (ushort)BcdToInt((ushort)(buff[31] * MAX_PACKET_LENGTH + buff[30]));
                                MyCodeInfo.BootFwInfo.Revision = buff[32];
                                MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                                //Read App info
                                ret = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, buff);

                                // The app and upgrade areas are each read with the header's size
                                // from their start address and decoded at the same offsets 28 to
                                // 32. The upgrade area is read only if the app read succeeded.
                                if (ret)
                                {
                                    MyCodeInfo.AppFwInfo.PartNumber = (ushort)(buff[29] * MAX_PACKET_LENGTH + buff[28]);
                                    MyCodeInfo.AppFwInfo.Version = (ushort)BcdToInt((ushort)(buff[31] * MAX_PACKET_LENGTH + buff[30]));
                                    MyCodeInfo.AppFwInfo.Revision = buff[32];
                                    MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;

                                    //Read Upgrade info
                                    ret = Read(MyCodeInfo.UpgradeArea.StartAddr, MyCodeInfo.HeaderArea.Size, buff);
                                    if (ret)
                                    {
                                        MyCodeInfo.UpgradeFwInfo.PartNumber = (ushort)(buff[29] * MAX_PACKET_LENGTH + buff[28]);
                                        MyCodeInfo.UpgradeFwInfo.Version = (ushort)BcdToInt((ushort)(buff[31] * MAX_PACKET_LENGTH + buff[30]));
                                        MyCodeInfo.UpgradeFwInfo.Revision = buff[32];
                                        MyCodeInfo.UpgradeFwInfo.AppType = SkAppType.UpgradeCode;
                                    }
                                }
                            }
                        }
                        break;
                    case 0x5221:
                        // This part reports success without filling in any layout fields.
                        ret = true;
                        break;
                    case 0x5290:
                        // Writes on this part go out in 64-byte data packets. A fixed default map
                        // is set first: boot 0 to 0x6FF, manufacturer 0x700 to 0x77F, app 0x780 to
                        // 0x3FFF, and setting 0x1200 to 0x1BFF (0x1200+0xA00-1). The header is the
                        // first 64-byte page of the app area, 0x780 to 0x7BF.
                        WriteDataPacketSize = 64;
                        MyCodeInfo.FlashPageSize = 64;

                        MyCodeInfo.BootFwInfo = CurFwInfo;
                        MyCodeInfo.BootArea.StartAddr = 0;
                        MyCodeInfo.MfrArea.StartAddr = 0x700;
                        MyCodeInfo.AppArea.StartAddr = 0x780;
                        MyCodeInfo.BootArea.EndAddr = MyCodeInfo.MfrArea.StartAddr - 1;
                        MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.AppArea.StartAddr - 1;
                        MyCodeInfo.AppArea.EndAddr = 0x3fff;
                        MyCodeInfo.SettingArea.StartAddr = 0x1200;
                        MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + 0xa00 - 1;
                        MyCodeInfo.HeaderArea.StartAddr = MyCodeInfo.AppArea.StartAddr;
                        MyCodeInfo.HeaderArea.EndAddr = MyCodeInfo.HeaderArea.StartAddr + MyCodeInfo.FlashPageSize - 1;

                        //Read App info
                        ret = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.HeaderArea.Size, buff);
                        // This header has its own layout: part number in bytes 2 and 3, BCD
                        // version in 4 and 5, revision in 6, and the stored app checksum in 12 and
                        // 13.
                        if (ret)
                        {
                            MyCodeInfo.AppFwInfo.PartNumber = (ushort)(buff[3] * MAX_PACKET_LENGTH + buff[2]);
                            MyCodeInfo.AppFwInfo.Version = (ushort)BcdToInt((ushort)(buff[5] * MAX_PACKET_LENGTH + buff[4]));
                            MyCodeInfo.AppFwInfo.Revision = buff[6];
                            MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;

                            MyCodeInfo.AppArea.StoredChecksum = (ushort)(buff[13] * MAX_PACKET_LENGTH + buff[12]);

                            // These values from the header replace the defaults, and the
                            // manufacturer end is recomputed from the new app start. The boot end
                            // and the app end keep their default values.
                            MyCodeInfo.MfrArea.StartAddr = (buff[35] * MAX_PACKET_LENGTH + buff[34]) * 2;
                            MyCodeInfo.AppArea.StartAddr = (buff[37] * MAX_PACKET_LENGTH + buff[36]) * 2;
                            MyCodeInfo.FlashPageSize = (ushort)(buff[39] * MAX_PACKET_LENGTH + buff[38]) * 2;
                            MyCodeInfo.SettingArea.StartAddr = (buff[43] * MAX_PACKET_LENGTH + buff[42]) * 2;
                            // Here the end word is exclusive, so it becomes byte address times 2
                            // minus 1. Example: bytes 44 and 45 = 0x00,0x0E give 0x1C00-1 =
                            // 0x1BFF.
                            MyCodeInfo.SettingArea.EndAddr = (buff[45] * MAX_PACKET_LENGTH + buff[44]) * 2 - 1;

                            MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.AppArea.StartAddr - 1;
                        }
                        else break;

                        // Reached only after a successful header read. A page size of 64 passes,
                        // while 48 fails the multiple-of-32 check and makes the result false.
                        if (MyCodeInfo.FlashPageSize % 32 != 0) ret = false;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Common.HandleException("GetFlashOpInfo:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Sends only the opcode. Execute's read-back phase leaves the device's answer in
        /// ResponseBuffer for the caller to decode.
        /// </summary>
        public override bool CmdGetDeviceInfo()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_GET_DEV_INFO;

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return result;
        }

        /// <summary>
        /// Execute skips its read-back phase for CMD_RESET, so the answer can come only as an
        /// interrupt event. The reset succeeds only if the transport succeeds and the first two
        /// event bytes are both zero.
        /// </summary>
        public override bool CmdReset(SkResetTo resetTo)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_RESET;
            MessageBuffer[1] = (byte)resetTo;

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD, true);

            if (result)
            {
                if (EventBuffer[0] != 0 || EventBuffer[1] != 0)
                    result = false;
            }

            return result;
        }

        //Get Firmware update status
        public override bool CmdFwuGetStatus()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_GET_STATUS;

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            if (result)
            {
                // ResponseBuffer[0] is skipped. The current range arrives as word addresses and is
                // turned into a byte range. Example: bytes 3 to 6 = 0x40,0x00,0x7F,0x00 give 0x80
                // to 0xFF.
                CurResponse.OpCode = ResponseBuffer[1];
                CurResponse.CpuType = ResponseBuffer[2];
                CurResponse.CurFlashOpStartAddr = (ResponseBuffer[4] * MAX_PACKET_LENGTH + ResponseBuffer[3]) * 2;
                CurResponse.CurFlashOpEndAddr = (ResponseBuffer[6] * MAX_PACKET_LENGTH + ResponseBuffer[5]) * 2 + 1;
            }

            return result;
        }

        //Set read address
        public override bool CmdFwuSetReadAddress(long startAddr, long endAddr)
        {
            FlashOpReadStartAddr = startAddr;
            FlashOpReadEndAddr = endAddr;

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_READ_PAGE;
            // Each byte address is halved into a word address and split into low and high bytes.
            // Only 16 bits of the word address are kept, so byte addresses from 0x20000 up wrap
            // around. Example: 0x1000 becomes word 0x800, sent as 0x00,0x08.
            MessageBuffer[1] = (byte)((startAddr / 2) & 0xff);
            MessageBuffer[2] = (byte)(((startAddr / 2) & 0xff00) >> 8);
            MessageBuffer[3] = (byte)((endAddr / 2) & 0xff);
            MessageBuffer[4] = (byte)(((endAddr / 2) & 0xff00) >> 8);

            // Execute skips its read-back phase for CMD_FLASHOP_READ_PAGE. The page data arrives
            // later as interrupt reports, which CmdFwuReadData collects one at a time.
            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return result;
        }

        //Read flash
        public override bool CmdFwuReadData(ref long length, byte[] buffer, long index)
        {
            // Nothing is sent here. Each call consumes the next pending report, so calls must
            // follow CmdFwuSetReadAddress and repeat until the range is covered. The buffer needs
            // room at index for EventLength-3 bytes.
            bool result = GetEventReport();

            length = 0;
            if (result && buffer != null && EventLength > 3)
            {
                // The first three event payload bytes are skipped and only the data after them is
                // copied; length receives the copied count, which is 0 when the read fails,
                // buffer is null or the event carries no data.
                Array.Copy(EventBuffer, 3, buffer, index, EventLength - 3);
                length = EventLength - 3;
            }

            return result;
        }

        public override bool CmdFwuInit()
        {
            // Writing must be enabled before the reset to boot. If enabling fails, a message is
            // shown and the reset is skipped.
            bool ret = CmdFwu_EnableWrite();
            if (!ret)
            {
                Common.DisplayResultNextLine("Enable Write failed.");
                return false; //Failed
            }
            ret = CmdReset(SkResetTo.ResetToBoot);

            return ret;
        }

        public override bool CmdFwu_EnableWrite()
        {
            // Sends three fixed bytes through the feature path. The result reflects only Execute's
            // exchange; no reply content is examined.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 131;
            MessageBuffer[1] = 13;
            MessageBuffer[2] = 195;

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return result;
        }

        //Erase flash
        public override bool CmdFwuErase(long startAddr, long endAddr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_ERASE_PAGE;
            // Uses the same halved, little-endian 16-bit address encoding as the read command.
            // Example: byte range 0x780 to 0x7BF is sent as words 0x3C0 to 0x3DF.
            MessageBuffer[1] = (byte)((startAddr / 2) & 0xff);
            MessageBuffer[2] = (byte)(((startAddr / 2) & 0xff00) >> 8);
            MessageBuffer[3] = (byte)((endAddr / 2) & 0xff);
            MessageBuffer[4] = (byte)(((endAddr / 2) & 0xff00) >> 8);

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return result;
        }

        //Set write address
        public override bool CmdFwuSetWriteAddress(long startAddr, long endAddr)
        {
            FlashOpWriteStartAddr = startAddr;
            FlashOpWriteEndAddr = endAddr;

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            // Sets the target range for the CmdFwuData packets that follow. The encoding matches
            // the read and erase commands.
            MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_WRITE_PAGE;
            MessageBuffer[1] = (byte)((startAddr / 2) & 0xff);
            MessageBuffer[2] = (byte)(((startAddr / 2) & 0xff00) >> 8);
            MessageBuffer[3] = (byte)((endAddr / 2) & 0xff);
            MessageBuffer[4] = (byte)(((endAddr / 2) & 0xff00) >> 8);

            bool result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return result;
        }

        //Write flash
        public override bool CmdFwuData(long length, byte[] buffer, long index)
        {
            // The number of bytes sent is WriteDataPacketSize, set by GetFlashOpInfo, not length.
            // The caller moves index forward by that size for each packet.
            bool result = SendOutputReport(buffer, index);

            return result;
        }

        //Calculate checksum
        public override bool CmdFwuCalculateChecksum(SkAreaID areaID)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            bool result;
            // In the boot protocol only the app area is checksummed by the device. Any other area
            // gets status 1 and checksum 0 without contacting the device.
            if (CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_BOOT && areaID != SkAreaID.APP_AREA_ID)
            {
                CurResponse.VerificationStatus = 1;
                CurResponse.Checksum = 0;
                result = true;
            }
            else
            {
                MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_CALC_APPCODE_CHECKSUM;
                MessageBuffer[1] = (byte)areaID;

                result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);

                if (result)
                {
                    // Byte 1 of the response is the verification status, and bytes 2 and 3 hold
                    // the checksum, low byte first.
                    CurResponse.VerificationStatus = ResponseBuffer[1];
                    CurResponse.Checksum = (ushort)(ResponseBuffer[3] * MAX_PACKET_LENGTH + ResponseBuffer[2]);
                }
            }

            // The checksum is stored in the matching area's CalculatedChecksum. An area not listed
            // here keeps only CurResponse.Checksum.
            switch (areaID)
            {
                case SkAreaID.APP_AREA_ID:
                    MyCodeInfo.AppArea.CalculatedChecksum = CurResponse.Checksum;
                    break;
                case SkAreaID.SETTING_AREA_ID:
                    MyCodeInfo.SettingArea.CalculatedChecksum = CurResponse.Checksum;
                    break;
                case SkAreaID.HEADER_AREA_ID:
                    MyCodeInfo.HeaderArea.CalculatedChecksum = CurResponse.Checksum;
                    break;
                case SkAreaID.BOOT_AREA_ID:
                    MyCodeInfo.BootArea.CalculatedChecksum = CurResponse.Checksum;
                    break;
                case SkAreaID.MFR_AREA_ID:
                    MyCodeInfo.MfrArea.CalculatedChecksum = CurResponse.Checksum;
                    break;
            }
            return result;
        }

        //Complete firmware update
        public override bool CmdFwuDone(bool isSetChecksum = false)
        {
            bool result;

            // In the boot protocol the signature command carries the app area's calculated
            // checksum, low byte first, so CmdFwuCalculateChecksum for APP_AREA_ID must run first.
            // Otherwise two fixed bytes are written at SignatureAddr through Write.
            if (CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_BOOT)
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_SET_SIGNATURE;
                MessageBuffer[1] = (byte)(isSetChecksum ? 1 : 0);
                MessageBuffer[2] = (byte)((MyCodeInfo.AppArea.CalculatedChecksum & 0xff));
                MessageBuffer[3] = (byte)((MyCodeInfo.AppArea.CalculatedChecksum & 0xff00) >> 8);

                result = Execute(SkCommunicationType.HID_OVER_I2C_FEATURE_CMD);
            }
            else
            {
                byte[] buffer = new byte[2];
                buffer[0] = 0x5a;
                buffer[1] = 0x00;
                result = Write(MyCodeInfo.SignatureAddr, 2, buffer);
            }

            return result;
        }

        /// <summary>
        /// Sends one data packet as a block-write frame: 8 prefix bytes, then WriteDataPacketSize
        /// bytes copied from outputDataBuffer at outputDataIndex. Example: a packet size of 8 gives
        /// a 16-byte frame, and 64 gives 72. If the source is too short, Array.Copy throws, and the
        /// call returns false through the catch. An interrupt-report header returns true without
        /// its payload being read.
        /// </summary>
        public bool SendOutputReport(byte[] outputDataBuffer, long outputDataIndex)
        {
            try
            {
                ErrorCode = (byte)Sk6100ErrCode.ERR_OK;

                Adapter.Comport.DiscardInBuffer();
                Adapter.Comport.DiscardOutBuffer();

                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                byte[] localOutputDataBuffer = new byte[128];
                localOutputDataBuffer[0] = (byte)Sk6100CmdCode.CMD_I2C_BLOCK_WRITE;
                // Byte 1 is the whole frame length that Write uses. Byte 5 grows by the same
                // packet size.
                localOutputDataBuffer[1] = (byte)(8 + WriteDataPacketSize);
                localOutputDataBuffer[2] = I2cSlaveAddress;
                localOutputDataBuffer[3] = 4;
                localOutputDataBuffer[4] = 0;
                localOutputDataBuffer[5] = (byte)(3 + WriteDataPacketSize);
                localOutputDataBuffer[6] = 0;
                localOutputDataBuffer[7] = 8;

                Array.Copy(outputDataBuffer, outputDataIndex, localOutputDataBuffer, 8, WriteDataPacketSize);

                Adapter.Comport.Write(localOutputDataBuffer, 0, localOutputDataBuffer[1]);

                if (!Adapter.WaitForBytes(3, 500))
                {
                    ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                    return false;
                }

                localOutputDataBuffer = new byte[3];
                Adapter.Comport.Read(localOutputDataBuffer, 0, 3);

                if (localOutputDataBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    if (localOutputDataBuffer[1] > 3)
                    {
                        int length = localOutputDataBuffer[1] - 3;
                        if (length > 0)
                        {
                            if (!Adapter.WaitForBytes(length, 500))
                            {
                                ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                                return false;
                            }
                            Adapter.Comport.Read(ResponseBuffer, 0, length);
                            ResponseLength = length;
                        }
                    }
                    else
                    {
                        if (localOutputDataBuffer[2] != (byte)Sk6100ErrCode.ERR_OK)
                        {
                            ErrorCode = localOutputDataBuffer[2];
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }


        // Send message to device.
        public override bool Execute(SkCommunicationType cmdType = SkCommunicationType.HID_OVER_I2C_FEATURE_CMD,
                                     bool isWaitEvent = false)
        {
            // Sends the command in two phases. First a 20-byte block-write frame is sent: a fixed
            // 12-byte prefix followed by the first 8 bytes of MessageBuffer, so a command can
            // carry at most 8 bytes. Then, for every command except reset and read page, a 10-byte
            // block-write-read frame fetches the reply into ResponseBuffer. Finally an interrupt
            // event may be collected. Every wait allows 500 ms.
            try
            {
                ErrorCode = (byte)Sk6100ErrCode.ERR_OK;
                Adapter.Comport.DiscardInBuffer();
                Adapter.Comport.DiscardOutBuffer();

                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                byte[] localOutputDataBuffer = new byte[20];
                localOutputDataBuffer[0] = (byte)Sk6100CmdCode.CMD_I2C_BLOCK_WRITE; // OP ID.
                localOutputDataBuffer[1] = 20; // Length msg length
                localOutputDataBuffer[2] = I2cSlaveAddress;
                localOutputDataBuffer[3] = 5;
                localOutputDataBuffer[4] = 0;
                localOutputDataBuffer[5] = 56;
                localOutputDataBuffer[6] = 3;
                localOutputDataBuffer[7] = 6;
                localOutputDataBuffer[8] = 0;
                localOutputDataBuffer[9] = 11;
                localOutputDataBuffer[10] = 0;
                localOutputDataBuffer[11] = 8;
                Array.Copy(MessageBuffer, 0, localOutputDataBuffer, 12, 8);

                Adapter.Comport.Write(localOutputDataBuffer, 0, localOutputDataBuffer[1]);

                if (!Adapter.WaitForBytes(3, 500))
                {
                    ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                    return false;
                }

                localOutputDataBuffer = new byte[3];
                Adapter.Comport.Read(localOutputDataBuffer, 0, 3);
                ResponseLength = 0;
                // The first phase's reply is parsed like AdapterExecute's. A payload goes to
                // ResponseBuffer, and a bare header must carry status ERR_OK.
                if (localOutputDataBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    if (localOutputDataBuffer[1] > 3)
                    {
                        int length = localOutputDataBuffer[1] - 3;
                        if (length > 0)
                        {
                            if (!Adapter.WaitForBytes(length, 500))
                            {
                                ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                                return false;
                            }
                            Adapter.Comport.Read(ResponseBuffer, 0, length);
                            ResponseLength = length;
                        }
                    }
                    else
                    {
                        if (localOutputDataBuffer[2] != (byte)Sk6100ErrCode.ERR_OK)
                        {
                            ErrorCode = localOutputDataBuffer[2];
                            return false;
                        }
                    }
                }


                // Reset and read page get no read-back. Their results come only as interrupt
                // reports.
                if (MessageBuffer[0] != (byte)SkHidOverI2cCmdCode.CMD_RESET &&
                    MessageBuffer[0] != (byte)SkHidOverI2cCmdCode.CMD_FLASHOP_READ_PAGE)
                {
                    localOutputDataBuffer = new byte[10];
                    localOutputDataBuffer[0] = (byte)Sk6100CmdCode.CMD_I2C_BLOCK_WRITE_READ; // OP ID.
                    localOutputDataBuffer[1] = 10; // Length msg length
                    localOutputDataBuffer[2] = I2cSlaveAddress;
                    localOutputDataBuffer[3] = 11;
                    localOutputDataBuffer[4] = 5;
                    localOutputDataBuffer[5] = 0;
                    localOutputDataBuffer[6] = 56;
                    localOutputDataBuffer[7] = 2;
                    localOutputDataBuffer[8] = 6;
                    localOutputDataBuffer[9] = 0;

                    Adapter.Comport.Write(localOutputDataBuffer, 0, localOutputDataBuffer[1]);

                    if (!Adapter.WaitForBytes(3, 500))
                    {
                        ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                        return false;
                    }

                    localOutputDataBuffer = new byte[3];
                    Adapter.Comport.Read(localOutputDataBuffer, 0, 3);
                    ResponseLength = 0;
                    if (localOutputDataBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                    {
                        if (localOutputDataBuffer[1] > 3)
                        {
                            int length = localOutputDataBuffer[1] - 3;
                            if (length > 0)
                            {
                                if (!Adapter.WaitForBytes(length, 500))
                                {
                                    ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                                    return false;
                                }
                                // The second Read overwrites the first, so the first 3 payload
                                // bytes are dropped. Example: a header length of 12 gives 9
                                // payload bytes, and ResponseBuffer[0..5] receives the last 6, so
                                // ResponseLength is 6.
                                Adapter.Comport.Read(ResponseBuffer, 0, 3);
                                Adapter.Comport.Read(ResponseBuffer, 0, length - 3);
                                ResponseLength = length - 3;
                            }
                        }
                        else
                        {
                            if (localOutputDataBuffer[2] != (byte)Sk6100ErrCode.ERR_OK)
                            {
                                ErrorCode = localOutputDataBuffer[2];
                                return false;
                            }
                        }
                    }
                }

                // This tests whichever header was read last: phase two's if it ran, otherwise
                // phase one's. An interrupt report seen there is used directly as the event, with
                // no further wait.
                if (localOutputDataBuffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    if (isWaitEvent)
                    {
                        if (!Adapter.WaitForBytes(3, 500))
                        {
                            ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                            return false;
                        }

                        Adapter.Comport.Read(localOutputDataBuffer, 0, 3);
                    }
                }

                EventLength = 0;
                if (localOutputDataBuffer[0] == (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    int length = localOutputDataBuffer[1] - 3;
                    if (length > 0)
                    {
                        // If the event payload does not arrive in time, a further pending header
                        // is tried. Its payload is used only if it is an interrupt report with
                        // data that arrives within 500 ms. Otherwise EventLength stays 0 and the
                        // call fails with ERR_TIMEOUT.
                        if (!Adapter.WaitForBytes(length, 500))
                        {
                            if (Adapter.Comport.BytesToRead >= 3)
                            {
                                Adapter.Comport.Read(localOutputDataBuffer, 0, 3);
                                if (localOutputDataBuffer[0] == (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                                {
                                    length = localOutputDataBuffer[1] - 3;
                                    if (length > 0)
                                    {
                                        if (Adapter.WaitForBytes(length, 500))
                                        {
                                            Adapter.Comport.Read(EventBuffer, 0, length);
                                            EventLength = length;
                                        }
                                    }
                                }
                            }
                            if (EventLength == 0)
                            {
                                ErrorCode = (byte)Sk6100ErrCode.ERR_TIMEOUT;
                                return false;
                            }
                        }
                        else
                        {
                            Adapter.Comport.Read(EventBuffer, 0, length);
                            EventLength = length;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Port exceptions are passed to Common.HandleException and reported as false. They
                // are not rethrown, unlike in FindTheHid and GetFlashOpInfo.
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }



    }
}
