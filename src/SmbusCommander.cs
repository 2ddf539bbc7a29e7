/*
 * Drives firmware update over SMBus through a serial-port adapter. Each Cmd method clears
 * MessageBuffer, puts in a command code and up to two argument bytes (or a data block), and calls
 * Execute. Execute wraps that payload in an adapter frame with I2cSlaveAddress, sends it over
 * Adapter.Comport, and reads the reply into ResponseBuffer and, when asked, an event into
 * EventBuffer. Callers judge success from EventBuffer[1] (event code) and EventBuffer[2] (status).
 * MyCodeInfo, filled by GetFlashOpInfo, supplies the AppChecksumAddr and SignatureAddr that
 * CmdFwuDone writes to. Flash addresses go to the device as word addresses, half the byte address.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace GenericHid
{
    /// <summary>
    /// SMBus variant of the serial commander. Each command builds its payload in MessageBuffer and
    /// sends it through Execute.
    /// </summary>
    internal class SmbusCommander : SerialCommander
    {
        /// <summary>
        /// Byte range given to the last CmdFwuSetReadAddress call; the device itself only receives
        /// the start.
        /// </summary>
        private long FlashOpReadStartAddr = 0;
        private long FlashOpReadEndAddr = 0;
        /// <summary>
        /// Byte range given to the last CmdFwuSetWriteAddress call; as with reads, only the start
        /// is sent.
        /// </summary>
        private long FlashOpWriteStartAddr = 0;
        private long FlashOpWriteEndAddr = 0;

        public SmbusCommander()
        {
            // Starting value only; each firmware's own protocol is chosen by SkFwInfo.PartNumber's
            // setter from its part number.
            SelectedProtocol = SkCommunicationProtocol.SMBUS_BOOT;
        }

        public override bool GetFlashOpInfo()
        {
            // Stays false for part numbers not handled below, so an unknown part fails.
            bool result = false;
            byte[] data = new byte[512];

            // Defaults of 64 bytes; the shared-upgrade case replaces FlashPageSize with the page
            // size read from the header.
            WriteDataPacketSize = 64;
            MyCodeInfo.FlashPageSize = 64;

            // SkFwInfo is a struct, so this stores a copy in the slot matching the running
            // firmware's type; later edits to CurFwInfo do not reach MyCodeInfo.
            if (CurFwInfo.AppType == SkAppType.BootCode)
                MyCodeInfo.BootFwInfo = CurFwInfo;
            else if (CurFwInfo.AppType == SkAppType.AppCode)
                MyCodeInfo.AppFwInfo = CurFwInfo;
            else
                MyCodeInfo.UpgradeFwInfo = CurFwInfo;

            switch (CurFwInfo.PartNumber)
            {
                // Parts whose layout is read from a header in flash at 0x50 instead of being
                // fixed.
                case 0x5223:
                case 0x5295:
                    WriteDataPacketSize = 64;
                    MyCodeInfo.FlashPageSize = 64;

                    MyCodeInfo.HeaderArea.StartAddr = 0x50;
                    // Reads FlashPageSize * 2 = 128 bytes, enough for any header the size check
                    // below accepts.
                    result = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.FlashPageSize * 2, data, 0);
                    // Header bytes 2 and 3 hold a word address, low byte first; doubling gives a
                    // byte address and +1 makes EndAddr the last byte of that word. Example: a
                    // word value of 0x47 gives EndAddr 0x8F, so Size is 0x8F - 0x50 + 1 = 64.
                    MyCodeInfo.HeaderArea.EndAddr = ((data[3] * MAX_PACKET_LENGTH + data[2]) * 2) + 1;

                    // Size below 128 keeps the checksum bytes at Size-2 and Size-1 inside the 128
                    // bytes just read.
                    if (result && MyCodeInfo.HeaderArea.Size < 128)
                    {
                        // The last two header bytes are the stored checksum, low byte first; with
                        // Size 64 they are data[62] and data[63], and the sum below covers
                        // data[0..61].
                        MyCodeInfo.HeaderArea.StoredChecksum = (ushort)(data[MyCodeInfo.HeaderArea.Size - 1] * MAX_PACKET_LENGTH + data[MyCodeInfo.HeaderArea.Size - 2]);
                        MyCodeInfo.HeaderArea.CalculatedChecksum = Common.CalculateChecksum(data, MyCodeInfo.HeaderArea.Size - 2, true);
                        // A header whose checksum does not match fails the whole call and no area
                        // is set.
                        result = MyCodeInfo.HeaderArea.IsValid; //if invalid, can't boot

                        if (MyCodeInfo.HeaderArea.IsValid)
                        {
                            // Each area is a pair of word addresses, low byte first: bytes 4-7
                            // boot, 8-11 setting, 12-15 app, 16-19 mfr, 20-23 upgrade. Start is
                            // word*2 and end is word*2+1, the last byte of the end word; a start
                            // word of 0x380 gives byte 0x700.
                            MyCodeInfo.BootArea.StartAddr = ((data[5] * MAX_PACKET_LENGTH + data[4]) * 2);
                            MyCodeInfo.BootArea.EndAddr = ((data[7] * MAX_PACKET_LENGTH + data[6]) * 2) + 1;

                            MyCodeInfo.SettingArea.StartAddr = ((data[9] * MAX_PACKET_LENGTH + data[8]) * 2);
                            MyCodeInfo.SettingArea.EndAddr = ((data[11] * MAX_PACKET_LENGTH + data[10]) * 2) + 1;

                            MyCodeInfo.AppArea.StartAddr = ((data[13] * MAX_PACKET_LENGTH + data[12]) * 2);
                            MyCodeInfo.AppArea.EndAddr = ((data[15] * MAX_PACKET_LENGTH + data[14]) * 2) + 1;

                            MyCodeInfo.MfrArea.StartAddr = ((data[17] * MAX_PACKET_LENGTH + data[16]) * 2);
                            MyCodeInfo.MfrArea.EndAddr = ((data[19] * MAX_PACKET_LENGTH + data[18]) * 2) + 1;

                            MyCodeInfo.UpgradeArea.StartAddr = ((data[21] * MAX_PACKET_LENGTH + data[20]) * 2);
                            MyCodeInfo.UpgradeArea.EndAddr = ((data[23] * MAX_PACKET_LENGTH + data[22]) * 2) + 1;

                            // Bytes 24-25 give the signature word address and byte 26 the page
                            // size in words, so a value of 32 gives a 64-byte page.
                            MyCodeInfo.SignatureAddr = ((data[25] * MAX_PACKET_LENGTH + data[24]) * 2);
                            MyCodeInfo.FlashPageSize = data[26] * 2;

                            // Bytes 28-32 hold part number, version and revision; setting
                            // PartNumber also sets BootFwInfo.Protocol through its setter.
                            MyCodeInfo.BootFwInfo.PartNumber = (ushort)(data[29] * MAX_PACKET_LENGTH + data[28]);
                            MyCodeInfo.BootFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(data[31] * MAX_PACKET_LENGTH + data[30]));
                            MyCodeInfo.BootFwInfo.Revision = data[32];
                            MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                            // The app and upgrade images start with a header of the same layout,
                            // so offsets 28-32 are read from their start addresses,
                            // HeaderArea.Size bytes each; a failed read leaves the later info
                            // untouched and returns false.
                            result = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, data, 0);
                            if (result)
                            {
                                MyCodeInfo.AppFwInfo.PartNumber = (ushort)(data[29] * MAX_PACKET_LENGTH + data[28]);
                                MyCodeInfo.AppFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(data[31] * MAX_PACKET_LENGTH + data[30]));
                                MyCodeInfo.AppFwInfo.Revision = data[32];
                                MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;

                                result = Read(MyCodeInfo.UpgradeArea.StartAddr, MyCodeInfo.HeaderArea.Size, data, 0);
                                if (result)
                                {
                                    MyCodeInfo.UpgradeFwInfo.PartNumber = (ushort)(data[29] * MAX_PACKET_LENGTH + data[28]);
                                    MyCodeInfo.UpgradeFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(data[31] * MAX_PACKET_LENGTH + data[30]));
                                    MyCodeInfo.UpgradeFwInfo.Revision = data[32];
                                    MyCodeInfo.UpgradeFwInfo.AppType = SkAppType.UpgradeCode;
                                }
                            }
                        }
                    }
                    break;

                // Fixed layout with no header read. If the app info is still empty it is given
                // part number 0x5220, which through the setter also sets its protocol to
                // SMBUS_BOOT.
                case 0x5291:
                    if (MyCodeInfo.AppFwInfo.PartNumber == 0)
                    {
                        MyCodeInfo.AppFwInfo.PartNumber = 0x5220;
                        MyCodeInfo.AppFwInfo.Version = 0;
                        MyCodeInfo.AppFwInfo.Revision = 0;
                        MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;
                    }

                    // Fixed map in bytes: boot 0x000-0x6FF, app 0x700-0x3FFE, settings
                    // 0x1000-0x19FF inside the app area, mfr 0x1000-0x101F at the start of
                    // settings. IsSettingInApp and IsMfrInSetting are therefore true, and
                    // AppChecksumAddr for boot part 0x5291 is 0x700 + 4 = 0x704.
                    MyCodeInfo.HeaderArea.StartAddr = 0;
                    MyCodeInfo.BootArea.StartAddr = 0;
                    MyCodeInfo.AppArea.StartAddr = 0x700;
                    MyCodeInfo.SettingArea.StartAddr = 0x1000;
                    MyCodeInfo.MfrArea.StartAddr = MyCodeInfo.SettingArea.StartAddr;

                    // HeaderArea ends at 0, so its Size is 1; no header is read for this part.
                    MyCodeInfo.HeaderArea.EndAddr = 0;
                    MyCodeInfo.BootArea.EndAddr = MyCodeInfo.AppArea.StartAddr - 1;
                    MyCodeInfo.AppArea.EndAddr = 0x3FFE;
                    MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + 0xA00 - 1;
                    MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.MfrArea.StartAddr + 32 - 1;
                    result = true;
                    break;

                // Same fixed layout when the running firmware reports 0x5220; an empty boot info
                // is filled with 0x5291 instead.
                case 0x5220:
                    if (MyCodeInfo.BootFwInfo.PartNumber == 0)
                    {
                        MyCodeInfo.BootFwInfo.PartNumber = 0x5291;
                        MyCodeInfo.BootFwInfo.Version = 0;
                        MyCodeInfo.BootFwInfo.Revision = 0;
                        MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;
                    }

                    MyCodeInfo.HeaderArea.StartAddr = 0;
                    MyCodeInfo.BootArea.StartAddr = 0;
                    MyCodeInfo.AppArea.StartAddr = 0x700;
                    MyCodeInfo.SettingArea.StartAddr = 0x1000;
                    MyCodeInfo.MfrArea.StartAddr = MyCodeInfo.SettingArea.StartAddr;

                    MyCodeInfo.HeaderArea.EndAddr = 0;
                    MyCodeInfo.BootArea.EndAddr = MyCodeInfo.AppArea.StartAddr - 1;
                    MyCodeInfo.AppArea.EndAddr = 0x3FFE;
                    MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + 0xA00 - 1;
                    MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.MfrArea.StartAddr + 32 - 1;
                    result = true;
                    break;

                // Any other part number leaves the areas untouched and returns false.
                default:
                    break;
            }

            return result;
        }

        public override bool CmdGetDeviceInfo()
        {
            // Clearing first makes unused argument bytes go out as zero.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_GET_DEV_INFO;

            // Block read with no event wait; the device info lands in ResponseBuffer for the
            // caller to parse.
            bool result = Execute(SkCommunicationType.SMBUS_BLOCK_READ, false);

            return result;
        }

        public override bool CmdReset(SkResetTo resetTo)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_RESET;

            bool result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, true);
            if (result)
            {
                // Succeeds on a reset-complete event, or on an FWU status event whose status is
                // ready-for-update; any other event, or none, fails.
                if (EventBuffer[1] != (byte)SkSmbusEvent.SMBUS_KBC_EVENT_RESET_COMPLETE && (EventBuffer[1] != (byte)SkSmbusEvent.SMBUS_KBC_EVENT_FWU_STATUS || EventBuffer[2] != (byte)SkSmbusFwuStatusCode.SMBUS_KBC_FWU_READY_FOR_UPDATE))
                    result = false;
            }
            return result;
        }

        public override bool CmdFwuGetStatus()
        {
            // No SMBus traffic: only clears the response buffer and reports success.
            Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
            return true;
        }

        public override bool CmdFwuSetReadAddress(long startAddr, long endAddr)
        {
            FlashOpReadStartAddr = startAddr;
            FlashOpReadEndAddr = endAddr;

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_SET_ADDR;
            // Example: byte address 0x1234 becomes word 0x91A, sent as 0x1A then 0x09. Only 16
            // bits of the word address are sent, so only word addresses up to 0xFFFF fit.
            MessageBuffer[1] = (byte)((startAddr / 2) & 0xFF);            //word address, low
            MessageBuffer[2] = (byte)((((startAddr / 2) & 0xFF00) >> 8)); //word address, high

            // No event wait: success only means the adapter accepted the command; endAddr is never
            // sent.
            bool result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, false);
            return result;
        }

        public override bool CmdFwuReadData(ref long length, byte[] buffer, long index)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_READ_DATA;

            // Each call fetches one block; ResponseBuffer[0] is its byte count and the data
            // follows from ResponseBuffer[1].
            bool result = Execute(SkCommunicationType.SMBUS_BLOCK_READ, false);
            if (result)
            {
                length = ResponseBuffer[0];
                // buffer needs room for length bytes from index; length is whatever count the
                // device reports.
                for (int i = 0; i < length; i++)
                {
                    buffer[index + i] = ResponseBuffer[1 + i];
                }
            }

            return result;
        }

        /// <summary>
        /// Succeeds only when the event's code (byte 1) is 6 and its status (byte 2) is 1. The
        /// status is kept in ErrorCode.
        /// </summary>
        public override bool CmdFwuInit()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_INIT;
            MessageBuffer[1] = 0x0D;
            MessageBuffer[2] = 0xC3;

            bool result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, true);
            if (result && EventBuffer[1] == (byte)SkSmbusEvent.SMBUS_KBC_EVENT_FWU_STATUS)
            {
                ErrorCode = EventBuffer[2];
                result = (EventBuffer[2] == (byte)SkSmbusFwuStatusCode.SMBUS_KBC_FWU_READY_FOR_UPDATE);
            }
            else
                result = false;

            return result;
        }

        public override bool CmdFwu_EnableWrite()
        {
            bool result = true;
            Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);

            // For parts 0x5220 and 0x5291 nothing is sent and the call succeeds.
            if (CurFwInfo.PartNumber == 0x5220 || CurFwInfo.PartNumber == 0x5291)
                return result;

            // MessageBuffer is not cleared here, but a word write sends only bytes 0-2, all set
            // below.
            MessageBuffer[0] = 0xC7;
            MessageBuffer[1] = 0x0D;
            MessageBuffer[2] = 0xC3;

            result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, false);

            return result;
        }

        public override bool CmdFwuErase(long startAddr, long endAddr)
        {
            // Erase sends nothing; it only clears ResponseBuffer and succeeds.
            Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
            return true;
        }

        public override bool CmdFwuSetWriteAddress(long startAddr, long endAddr)
        {
            // Uses the same set-address command as the read path, so the device again gets only
            // the start as a word address.
            FlashOpWriteStartAddr = startAddr;
            FlashOpWriteEndAddr = endAddr;

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_SET_ADDR;
            MessageBuffer[1] = (byte)((startAddr / 2) & 0xFF);            //word address, low
            MessageBuffer[2] = (byte)((((startAddr / 2) & 0xFF00) >> 8)); //word address, high

            bool result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, false);
            return result;
        }

        public override bool CmdFwuData(long length, byte[] buffer, long index)
        {
            bool result;

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            // Block payload is command, byte count, then the data; MessageLength counts all of
            // them, so 64 data bytes give 66, and Execute adds 3 framing bytes.
            MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_UPDATE;
            MessageBuffer[1] = (byte)length;
            // The count byte holds only the low 8 bits of length, and MessageBuffer needs length +
            // 2 bytes of room.
            for (int i = 0; i < length; i++)
                MessageBuffer[i + 2] = buffer[index + i];
            MessageLength = (int)length + 2;

            result = Execute(SkCommunicationType.SMBUS_BLOCK_WRITE, true);
            // Each block must be answered by an FWU status event reporting program-done; anything
            // else fails this block.
            if (result && (EventBuffer[1] == (byte)SkSmbusEvent.SMBUS_KBC_EVENT_FWU_STATUS) && (EventBuffer[2] == (byte)SkSmbusFwuStatusCode.SMBUS_KBC_FWU_PROGRAM_DONE))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public override bool CmdFwuDone(bool IsSetChecksum)
        {
            bool result;

            // SMBUS_BOOT firmware ends with an optional checksum write and a done command; other
            // protocols end by writing two bytes at SignatureAddr.
            if (CurFwInfo.Protocol == SkCommunicationProtocol.SMBUS_BOOT)
            {
                if (IsSetChecksum)
                {
                    // The device computes the app checksum, which is then written low byte first
                    // at AppChecksumAddr, for example at 0x704 for boot part 0x5291.
                    result = CmdFwuCalculateChecksum(SkAreaID.APP_AREA_ID);
                    if (!result) return result;

                    byte[] temp = new byte[2];
                    temp[0] = (byte)(CurResponse.Checksum & 0xFF);
                    temp[1] = (byte)(CurResponse.Checksum / MAX_PACKET_LENGTH);
                    result = Write(MyCodeInfo.AppChecksumAddr, 2, temp, 0);
                    if (!result) return result;
                }

                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_DONE;
                MessageBuffer[1] = 0x00;
                MessageBuffer[2] = 0x00;
                // Waits for the event with the 1500 ms timeout Execute gives to the done command.
                result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, true);
                if (result)
                {
                    // Anything but an FWU status of complete fails and keeps the status byte in
                    // ErrorCode.
                    if (EventBuffer[1] != (byte)SkSmbusEvent.SMBUS_KBC_EVENT_FWU_STATUS || EventBuffer[2] != (byte)SkSmbusFwuStatusCode.SMBUS_KBC_FWU_COMPLETE)
                    {
                        ErrorCode = EventBuffer[2];
                        result = false;
                    }
                }
            }
            else
            {
                // Writes two fixed bytes through Write at the SignatureAddr taken from the header
                // read in GetFlashOpInfo.
                byte[] temp = new byte[2];
                temp[0] = 0x5A;
                temp[1] = 0x00;
                result = Write(MyCodeInfo.SignatureAddr, 2, temp, 0);
            }

            return result;
        }

        public override bool CmdFwuCalculateChecksum(SkAreaID areaID)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            bool result;

            // Under SMBUS_BOOT, for an area other than app, the device is not queried: status
            // 1 and checksum 0 are reported.
            if (CurFwInfo.Protocol == SkCommunicationProtocol.SMBUS_BOOT && areaID != SkAreaID.APP_AREA_ID)
            {
                CurResponse.VerificationStatus = 0x01;
                CurResponse.Checksum = 0x0000;
                result = true;
            }
            else
            {
                // Only the command byte is set; the argument bytes stay zero from the clear above.
                MessageBuffer[0] = (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_CALC_CHECKSUM;
                result = Execute(SkCommunicationType.SMBUS_WRITE_WORD_DATA, true);
                if (result && (EventBuffer[1] == (byte)SkSmbusEvent.SMBUS_KBC_EVENT_FWU_STATUS) && (EventBuffer[2] == (byte)SkSmbusFwuStatusCode.SMBUS_KBC_FWU_CHECKSUM))
                {
                    // Event byte 3 is the verification status and bytes 4-5 the checksum, low byte
                    // first.
                    CurResponse.VerificationStatus = EventBuffer[3];
                    CurResponse.Checksum = (ushort)(EventBuffer[5] * MAX_PACKET_LENGTH + EventBuffer[4]);
                }
                else
                    result = false;
            }

            // If the event did not match, CurResponse keeps its earlier values, and those are
            // still copied into the area here, but the result is false.
            switch (areaID)
            {
                // Area IDs without a case here leave MyCodeInfo unchanged.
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

        public override bool Execute(SkCommunicationType cmdType, bool isWaitEvent)
        {
            try
            {
                // Each call starts clean: error code reset, stale serial bytes dropped and both
                // result buffers zeroed, so after a call that got no event, EventBuffer reads as
                // zeros.
                ErrorCode = 0;
                Adapter.Comport.DiscardInBuffer();
                Adapter.Comport.DiscardOutBuffer();
                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                // Adapter frame: byte 0 adapter command, byte 1 total frame length including these
                // first three bytes, byte 2 I2cSlaveAddress, then the SMBus payload; the +3 leaves
                // room for this header on a full MessageBuffer.
                byte[] buffer = new byte[MessageBuffer.Length + 3];

                switch (cmdType)
                {
                    // MessageBuffer is sent as the frame itself, so its byte 1 must hold the frame
                    // length used by the Write below.
                    case SkCommunicationType.ADAPTER_DIRECT:
                        for (int i = 0; i < MessageLength; i++)
                            buffer[i] = MessageBuffer[i];
                        break;

                    case SkCommunicationType.SMBUS_WRITE_WORD_DATA:
                        buffer[0] = (byte)Sk6100CmdCode.CMD_SMBUS_WRITE_WORD_DATA;
                        // 6 = 3 header bytes + command + two data bytes.
                        buffer[1] = 6;
                        buffer[2] = I2cSlaveAddress;
                        buffer[3] = MessageBuffer[0];
                        buffer[4] = MessageBuffer[1];
                        buffer[5] = MessageBuffer[2];
                        break;

                    case SkCommunicationType.SMBUS_READ_WORD_DATA:
                        buffer[0] = (byte)Sk6100CmdCode.CMD_SMBUS_READ_WORD_DATA;
                        buffer[1] = 4;
                        buffer[2] = I2cSlaveAddress;
                        buffer[3] = MessageBuffer[0];
                        break;

                    case SkCommunicationType.SMBUS_BLOCK_WRITE:
                        buffer[0] = (byte)Sk6100CmdCode.CMD_SMBUS_WRITE_BLOCK_DATA;
                        // MessageLength + 3; a 64-byte data block gives 66 + 3 = 69.
                        buffer[1] = (byte)(MessageLength + 3);
                        buffer[2] = I2cSlaveAddress;
                        for (int i = 0; i < MessageLength; i++)
                            buffer[3 + i] = MessageBuffer[i];
                        break;

                    case SkCommunicationType.SMBUS_BLOCK_READ:
                        buffer[0] = (byte)Sk6100CmdCode.CMD_SMBUS_READ_BLOCK_DATA;
                        buffer[1] = 4;
                        buffer[2] = I2cSlaveAddress;
                        buffer[3] = MessageBuffer[0];
                        break;

                    default:
                        // Unknown types send an empty frame.
                        buffer[1] = 0;
                        break;
                }

                // Sends buffer[1] bytes, the frame length set above.
                Adapter.Comport.Write(buffer, 0, buffer[1]);    // send SMBus command
                // The adapter must answer with a 3-byte header within 500 ms; otherwise ErrorCode
                // becomes ERR_TIMEOUT.
                bool ok = Adapter.WaitForBytes(3, 500);
                if (!ok)
                {
                    ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                    return ok;
                }
                buffer = new byte[3];
                Adapter.Comport.Read(buffer, 0, 3);     // read 3 response bytes


                ResponseLength = 0;
                // Unless the header is already an interrupt report, byte 1 is the reply's total
                // length and byte 2 a status.
                if (buffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
                {
                    if (buffer[1] > 3)                                  // if response length > 3, means returned data
                    {
                        // Example: a length of 20 means 17 data bytes follow, read into
                        // ResponseBuffer from index 0.
                        int len = buffer[1] - 3;
                        ok = Adapter.WaitForBytes(len, 500);
                        if (!ok)
                        {
                            ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                            return ok;
                        }
                        Adapter.Comport.Read(ResponseBuffer, 0, len);   // read 'len' response bytes
                        ResponseLength = len;
                    }
                    else
                    {
                        if (buffer[2] != 0)                             // if response length = 3, means error
                        {
                            ErrorCode = buffer[2];
                            return false;
                        }
                    }
                }


                if (buffer[0] != (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)  // if status not check sum
                {
                    // For event commands a second 3-byte header is read into the same buffer; if
                    // it is not an interrupt report, EventLength stays 0 and EventBuffer stays
                    // zeroed, so callers checking the event code fail.
                    if (isWaitEvent)
                    {
                        ok = Adapter.WaitForBytes(3, 500);  //wait for event
                        if (!ok)
                        {
                            ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                            return ok;
                        }
                        Adapter.Comport.Read(buffer, 0, 3);     // read 3 response bytes
                    }
                }

                EventLength = 0;
                // The interrupt report came either as the first reply, skipping the response data,
                // or after it. Its byte 1 is the total length, so len event bytes go into
                // EventBuffer from index 0, making EventBuffer[1] the event code and [2] its
                // status.
                if (buffer[0] == (byte)Sk6100CmdCode.CMD_I2C_INTERRUPT_REPORT)  // if event success
                {
                    int len = buffer[1] - 3;
                    if (len > 0)
                    {
                        // Reset and FWU-done get 1500 ms instead of 500 ms for the event data.
                        if (MessageBuffer[0] == (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_RESET || MessageBuffer[0] == (byte)SkSmbusCmdCode.SMBUS_KBC_CMD_FWU_DONE)
                            ok = Adapter.WaitForBytes(len, 1500);
                        else
                            ok = Adapter.WaitForBytes(len, 500);
                        if (!ok)
                        {
                            ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                            return ok;
                        }
                        Adapter.Comport.Read(EventBuffer, 0, len);
                        EventLength = len;
                    }
                }

                // Also reached when no event arrived; callers check EventBuffer themselves.
                return true;
            }
            catch (Exception E)
            {
                // Any exception is passed to Common.HandleException with the method name and
                // reported as failure.
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), E);
                return false;
            }
        }
    }
}
