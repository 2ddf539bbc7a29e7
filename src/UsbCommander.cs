/*
 * Runs a flash-update session with a USB HID device, using Windows HID feature reports for
 * commands and, when the device has large enough input and output reports, a FileStream over the
 * device handle for bulk data. FindTheHid walks the system's HID paths and accepts the first
 * device whose report sizes fit, that answers GetDeviceInfo, and whose flash layout can be read;
 * for such devices it reopens the handle for read/write and fills MyCodeInfo through
 * GetFlashOpInfo. Feature-report commands all go through Execute, which copies MessageBuffer into
 * a report and polls until ResponseBuffer[0] holds a finished status. Two protocol families share
 * the command codes: SK51 setting-only devices stage one flash block at a time in a device-side
 * temporary buffer, while SK52 devices take an address range by command and then exchange data as
 * input or output reports. The set-address calls save the ranges that the following data calls
 * consume, so the two must be called as a pair and in that order.
 */
using GenericHid;
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static GenericHid.Hid;

namespace GenericHid
{
    /// <summary>
    /// Implements SkCommander for HID-connected devices. Base members such as MessageBuffer,
    /// ResponseBuffer, CurFwInfo, MyCodeInfo and CurResponse are the state that every method here
    /// reads or writes.
    /// </summary>
    internal class UsbCommander:SkCommander
    {
        /// <summary>
        /// Path of the accepted device, set just before the read/write reopen, which opens this
        /// same path again; CloseCommunicaiton clears it.
        /// </summary>
        public string myDevicePathName;
        /// <summary>
        /// First opened with no access rights for attribute, capability and feature-report use. It
        /// is replaced by a read/write handle when the device has input and output reports of at
        /// least 7 bytes. Execute sends feature reports through whichever handle is current.
        /// </summary>
        SafeFileHandle hidHandle = null;
        /// <summary>
        /// Usage text taken from the capabilities; it is used only to word the message shown when
        /// the read/write open fails.
        /// </summary>
        private string hidUsage;

        /// <summary>
        /// Synchronous stream over the read/write handle. It exists only after
        /// OpenStreamHandleAndGetFlashOpInfo has taken its reopen path, and it carries the SK52
        /// input and output data reports.
        /// </summary>
        FileStream fileStreamDeviceData;

        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        Hid MyHid = new Hid();
        /// <summary>
        /// Feature report length minus the report ID byte, set when a device passes the size check.
        /// SK51 chunk sizes come from it: one byte less for reads (the status byte) and two less
        /// for writes (code and length).
        /// </summary>
        private int FeaturePacketDataLen = 0;
        /// <summary>
        /// Sized to the input report length; byte 0 holds the report ID, so the payload starts at
        /// index 1.
        /// </summary>
        private byte[] inputReportBuffer = null;
        /// <summary>
        /// Byte count of the last input report read, with the report ID included.
        /// </summary>
        private int bytesReadFromInputReport = 0;
        /// <summary>
        /// Sized to the output report length, then cleared and refilled for each data report.
        /// </summary>
        private byte[] outputReportBuffer = null;

        /// <summary>
        /// Next byte address to read in SK51 mode; CmdFwuReadData advances it chunk by chunk, so
        /// consecutive calls continue where the last one stopped.
        /// </summary>
        private long FlashOpReadStartAddr = 0;
        /// <summary>
        /// Inclusive last byte address of the SK51 read; chunks are clipped so they never pass it.
        /// </summary>
        private long FlashOpReadEndAddr = 0;
        /// <summary>
        /// Next byte address to write in SK51 mode; CmdFwuData advances it as chunks go out.
        /// </summary>
        private long FlashOpWriteStartAddr = 0;
        /// <summary>
        /// Inclusive last byte address of the SK51 write.
        /// </summary>
        private long FlashOpWriteEndAddr = 0;

        /// <summary>
        /// Response status bytes at or above CMD_MIN mean "not finished" to Execute.
        /// </summary>
        public const byte CMD_MIN = 0x80;
        /// <summary>
        /// Reset has the same value as CMD_MIN. Execute does not wait for a response to it.
        /// </summary>
        public const byte CMD_RESET = 0x80;
        public const byte CMD_GET_DEVICE_INFO = 0x81;
        /// <summary>
        /// Codes 0x82 to 0x85 mean different things in SK51 and SK52. Execute and the callers tell
        /// them apart by CurFwInfo.Protocol, never by the code alone.
        /// </summary>
        public const byte SK51CMD_FLASH_BLOCK_OPERATION = 0x82;
        public const byte SK51CMD_SET_GET_TEMPBUF_WRITE_ADDRESS = 0x83;
        public const byte SK51CMD_TEMPBUF_SEQUENTIAL_WRITE = 0x84;
        public const byte SK51CMD_TEMPBUF_SEQUENTIAL_READ = 0x85;

        /// <summary>
        /// Shares 0x83 with the SK51 temporary buffer write address command; only the current
        /// protocol decides which one the device receives.
        /// </summary>
        public const byte SK52CMD_FLASHOP_SET_PASSWORD = 0x83;
        public const byte SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88;
        public const byte SK52CMD_GET_FLASH_AREA_INFO = 0x8c;
        public const byte SK52CMD_GET_FLASH_AREA_FEATURES = 0x8d;
        /// <summary>
        /// Shares 0x82 with the SK51 block operation. This is why Execute's 10 ms post-write wait
        /// checks the protocol before it looks at the code.
        /// </summary>
        public const byte SK52CMD_FLASHOP_GET_STATUS = 0x82;
        public const byte SK52CMD_FLASHOP_ERASE_PAGE = 0x84;
        public const byte SK52CMD_FLASHOP_WRITE_PAGE = 0x85;
        public const byte SK52CMD_FLASHOP_READ_PAGE = 0x86;
        public const byte SK52CMD_FLASHOP_SET_SIGNATURE = 0x87;

        /// <summary>
        /// Drops both report buffers and the device path, then closes the stream and the handle,
        /// and then runs the base cleanup. The null and validity checks let it run before any
        /// device has been opened, which FindTheHid relies on when it calls it on entry.
        /// </summary>
        public void CloseCommunicaiton()
        {
            inputReportBuffer = null;
            outputReportBuffer = null;
            myDevicePathName = null;
            if(fileStreamDeviceData!=null)
            fileStreamDeviceData.Close();
            if (hidHandle != null && !hidHandle.IsInvalid)
                hidHandle.Close();
            base.CloseCommunications();
        }

        /// <summary>
        /// Fills MyCodeInfo with the flash layout: page size, addressing mode, the byte ranges of
        /// the boot, setting, application and manufacturer areas (and upgrade areas on some parts),
        /// plus firmware identity taken from stored headers. SK51 devices are asked directly. SK52
        /// parts are handled by part number, either by parsing headers fetched with Read or by
        /// asking through commands. Part numbers not listed return true and fill nothing.
        /// </summary>
        public override bool GetFlashOpInfo()
        {
            bool testResult = true;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            { testResult=Sk51CmdFlashBlockOperation(0, Sk51FlashOperation.GetInfo); }
            else
            {
                // Scratch buffer shared by every header read below, so each later Read overwrites
                // the header decoded before it.
                Byte[] bootArea = new byte[512];
                switch (CurFwInfo.PartNumber)
                {
                    case 21009:
                    case 21010:
                    case 21139:
                        {
                            MyCodeInfo.FlashPageSize = 64;
                            MyCodeInfo.IsFlashAddressInWord = true;
                            // The header sits at byte address 80. Only its first four bytes are
                            // read first, because the header's own length is stored in bytes 2 and
                            // 3.
                            MyCodeInfo.HeaderArea.StartAddr = 80;
                            testResult = Read(MyCodeInfo.HeaderArea.StartAddr, 4, bootArea, 0);
                            // Bytes 2 and 3 hold the word address of the header's last word.
                            // Multiplying by 2 turns it into a byte address, and adding 1 points
                            // at that word's second byte, so EndAddr is inclusive. For example,
                            // word 0x40 with a zero high byte gives byte 0x81.
                            MyCodeInfo.HeaderArea.EndAddr = ((ushort)bootArea[3] * MAX_PACKET_LENGTH + bootArea[2]) * 2 + 1;
                            // The second read fetches the whole header in one call, using the size
                            // implied by the EndAddr just computed.
                            testResult = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);

                            if (testResult)
                            {
                                // The last two header bytes hold the stored checksum, low byte
                                // first. The calculated checksum covers every byte before them,
                                // and the areas are decoded only when HeaderArea.IsValid holds.
                                MyCodeInfo.HeaderArea.StoredChecksum = (ushort)(bootArea[MyCodeInfo.HeaderArea.Size - 1] * MAX_PACKET_LENGTH + bootArea[MyCodeInfo.HeaderArea.Size - 2]);
                                MyCodeInfo.HeaderArea.CalculatedChecksum = Common.CalculateChecksum(bootArea, MyCodeInfo.HeaderArea.Size - 2, true);

                                if (MyCodeInfo.HeaderArea.IsValid)
                                {
                                    // Each area bound is a little-endian word address held in a
                                    // byte pair. Starts are doubled and ends are doubled plus one,
                                    // so every EndAddr is the last byte inclusive. With bytes 4
                                    // and 5 of 0x40 and 0x00, the boot area starts at byte 0x80.
                                    MyCodeInfo.BootArea.StartAddr = ((ushort)bootArea[5] * MAX_PACKET_LENGTH + bootArea[4]) * 2;
                                    MyCodeInfo.BootArea.EndAddr = ((ushort)bootArea[7] * MAX_PACKET_LENGTH + bootArea[6]) * 2 + 1;
                                    MyCodeInfo.SettingArea.StartAddr= ((ushort)bootArea[9] * MAX_PACKET_LENGTH + bootArea[8]) * 2;
                                    MyCodeInfo.SettingArea.EndAddr= ((ushort)bootArea[11] * MAX_PACKET_LENGTH + bootArea[10]) * 2 + 1;
                                    MyCodeInfo.AppArea.StartAddr= ((ushort)bootArea[13] * MAX_PACKET_LENGTH + bootArea[12]) * 2;
                                    MyCodeInfo.AppArea.EndAddr= ((ushort)bootArea[15] * MAX_PACKET_LENGTH + bootArea[14]) * 2 + 1;
                                    MyCodeInfo.MfrArea.StartAddr= ((ushort)bootArea[17] * MAX_PACKET_LENGTH + bootArea[16]) * 2;
                                    MyCodeInfo.MfrArea.EndAddr= ((ushort)bootArea[19] * MAX_PACKET_LENGTH + bootArea[18]) * 2 + 1;
                                    MyCodeInfo.SignatureAddr = ((ushort)bootArea[25] * MAX_PACKET_LENGTH + bootArea[24]) * 2;

                                    // Byte 26 gives the page size in words, and this value
                                    // replaces the 64 assumed above.
                                    MyCodeInfo.FlashPageSize = bootArea[26] *2;

                                    // Bytes 28 to 32 hold the part number, a BCD version and the
                                    // revision. BcdToInt turns the version into a plain integer.
                                    MyCodeInfo.BootFwInfo.PartNumber=(ushort)(bootArea[29] * MAX_PACKET_LENGTH + bootArea[28]);
                                    MyCodeInfo.BootFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[31] * MAX_PACKET_LENGTH + bootArea[30]));
                                    MyCodeInfo.BootFwInfo.Revision= bootArea[32];
                                    MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                                    // The application area starts with a header of the same
                                    // layout. Reading header-size bytes from its start and
                                    // decoding the same offsets therefore gives the application's
                                    // identity. If this read fails, AppFwInfo is left unset and
                                    // false is returned.
                                    testResult = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);
                                    if (testResult)
                                    {
                                        MyCodeInfo.AppFwInfo.PartNumber = (ushort)(bootArea[29] * MAX_PACKET_LENGTH + bootArea[28]);
                                        MyCodeInfo.AppFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[31] * MAX_PACKET_LENGTH + bootArea[30]));
                                        MyCodeInfo.AppFwInfo.Revision = bootArea[32];
                                        MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;
                                    }
                                }
                            }
                            break;
                        }
                    case 21138:
                        {
                            // Here the header is page 0 itself, 64 bytes from address 0, and its
                            // layout differs from the group above: the firmware identity comes
                            // first, in bytes 2 to 6.
                            MyCodeInfo.FlashPageSize = 64;
                            MyCodeInfo.IsFlashAddressInWord = true;
                            MyCodeInfo.HeaderArea.StartAddr = 0;
                            MyCodeInfo.HeaderArea.EndAddr = MyCodeInfo.FlashPageSize - 1;
                            testResult = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);


                            if (testResult)
                            {
                                    MyCodeInfo.BootFwInfo.PartNumber = (ushort)(bootArea[3] * MAX_PACKET_LENGTH + bootArea[2]);
                                    MyCodeInfo.BootFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[5] * MAX_PACKET_LENGTH + bootArea[4]));
                                    MyCodeInfo.BootFwInfo.Revision = bootArea[6];
                                    MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;
                                    MyCodeInfo.BootArea.StartAddr = 0;
                                    // Only the starts of the manufacturer and application areas
                                    // are stored. The boot area ends one byte before the
                                    // manufacturer area, the manufacturer area ends one byte
                                    // before the application area, and the application area runs
                                    // to the fixed byte 0x3FFF.
                                    MyCodeInfo.MfrArea.StartAddr = ((ushort)bootArea[35] * MAX_PACKET_LENGTH + bootArea[34]) * 2;
                                    MyCodeInfo.AppArea.StartAddr = ((ushort)bootArea[37] * MAX_PACKET_LENGTH + bootArea[36]) * 2;
                                    MyCodeInfo.BootArea.EndAddr = MyCodeInfo.MfrArea.StartAddr-1;
                                    MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.AppArea.StartAddr-1;
                                    MyCodeInfo.AppArea.EndAddr = 0x3FFF;

                                    // The page size is stored in words in bytes 38 and 39, then
                                    // doubled to bytes. The check below requires a multiple of 32.
                                    MyCodeInfo.FlashPageSize = ((ushort)bootArea[39] * MAX_PACKET_LENGTH + bootArea[38]) * 2;

                                    testResult = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);
                                    if (testResult)
                                    {
                                        MyCodeInfo.AppFwInfo.PartNumber = (ushort)(bootArea[3] * MAX_PACKET_LENGTH + bootArea[2]);
                                        MyCodeInfo.AppFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[5] * MAX_PACKET_LENGTH + bootArea[4]));
                                        MyCodeInfo.AppFwInfo.Revision = bootArea[6];
                                        MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;
                                        // The stored application checksum is in bytes 12 and 13 of
                                        // the application header, low byte first.
                                        MyCodeInfo.AppArea.StoredChecksum= (ushort)(bootArea[13] * MAX_PACKET_LENGTH + bootArea[12]);

                                        MyCodeInfo.SettingArea.StartAddr = ((ushort)bootArea[43] * MAX_PACKET_LENGTH + bootArea[42]) * 2;
                                        // The setting area's end word is exclusive here, so
                                        // doubling and subtracting 1 gives its last byte. For
                                        // example, an end word of 0x20 with a zero high byte gives
                                        // byte 0x3F.
                                        MyCodeInfo.SettingArea.EndAddr = ((ushort)bootArea[45] * MAX_PACKET_LENGTH + bootArea[44]) * 2 - 1;
                            }
                            }
                            // A page size not divisible by 32 fails the lookup even when every
                            // read succeeded. The check also runs after a failed read, when the
                            // page size is still 64.
                            if (MyCodeInfo.FlashPageSize%32 != 0)
                                testResult = false;

                            break;
                        }
                    case 21011:
                    case 21017:
                        {
                            // These parts report their layout by command: features first, then
                            // page size and ranges. The second command is skipped if the first
                            // fails.
                            testResult = CmdGetFlashAreaFeature();
                            if (testResult)
                            {
                                testResult = CmdGetFlashAreaInfo();
                            }
                            break;
                        }
                    case 21026:
                    case 21140:
                        {
                            // Fixes write packets at 8 bytes. OpenStreamHandleAndGetFlashOpInfo
                            // sets the packet size from the output report length before it calls
                            // this method, so this assignment takes precedence.
                            WriteDataPacketSize = 8;
                            MyCodeInfo.FlashPageSize = 64;
                            MyCodeInfo.IsFlashAddressInWord = true;
                            MyCodeInfo.HeaderArea.StartAddr = 80;
                            // Reads two pages (128 bytes) from byte 80 in one call instead of
                            // probing the header length first.
                            testResult = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.FlashPageSize*2, bootArea, 0);
                            MyCodeInfo.HeaderArea.EndAddr = ((ushort)bootArea[3] * MAX_PACKET_LENGTH + bootArea[2]) * 2 + 1;

                            if (testResult)
                            {
                                // The header is decoded only if its full length fits inside the
                                // 128 bytes already read; otherwise the result of the read is
                                // returned with nothing decoded.
                                if (MyCodeInfo.HeaderArea.Size < 128)

                                {
                                    MyCodeInfo.HeaderArea.StoredChecksum = (ushort)(bootArea[MyCodeInfo.HeaderArea.Size - 1] * MAX_PACKET_LENGTH + bootArea[MyCodeInfo.HeaderArea.Size - 2]);
                                    MyCodeInfo.HeaderArea.CalculatedChecksum = Common.CalculateChecksum(bootArea, MyCodeInfo.HeaderArea.Size - 2, true);
                                    // Unlike the first part group, an invalid header here makes
                                    // the method return false.
                                    testResult = MyCodeInfo.HeaderArea.IsValid;

                                    if (MyCodeInfo.HeaderArea.IsValid)
                                    {
                                        MyCodeInfo.BootArea.StartAddr = ((ushort)bootArea[5] * MAX_PACKET_LENGTH + bootArea[4]) * 2;
                                        MyCodeInfo.BootArea.EndAddr = ((ushort)bootArea[7] * MAX_PACKET_LENGTH + bootArea[6]) * 2 + 1;
                                        MyCodeInfo.SettingArea.StartAddr = ((ushort)bootArea[9] * MAX_PACKET_LENGTH + bootArea[8]) * 2;
                                        MyCodeInfo.SettingArea.EndAddr = ((ushort)bootArea[11] * MAX_PACKET_LENGTH + bootArea[10]) * 2 + 1;
                                        MyCodeInfo.AppArea.StartAddr = ((ushort)bootArea[13] * MAX_PACKET_LENGTH + bootArea[12]) * 2;
                                        MyCodeInfo.AppArea.EndAddr = ((ushort)bootArea[15] * MAX_PACKET_LENGTH + bootArea[14]) * 2 + 1;
                                        MyCodeInfo.MfrArea.StartAddr = ((ushort)bootArea[17] * MAX_PACKET_LENGTH + bootArea[16]) * 2;
                                        MyCodeInfo.MfrArea.EndAddr = ((ushort)bootArea[19] * MAX_PACKET_LENGTH + bootArea[18]) * 2 + 1;
                                        // These parts also have an upgrade area, described by
                                        // bytes 20 to 23 under the same word-address rules.
                                        MyCodeInfo.UpgradeArea.StartAddr = ((ushort)bootArea[21] * MAX_PACKET_LENGTH + bootArea[20]) * 2;
                                        MyCodeInfo.UpgradeArea.EndAddr = ((ushort)bootArea[23] * MAX_PACKET_LENGTH + bootArea[22]) * 2 + 1;
                                        MyCodeInfo.SignatureAddr = ((ushort)bootArea[25] * MAX_PACKET_LENGTH + bootArea[24]) * 2;

                                        MyCodeInfo.FlashPageSize = bootArea[26] * 2;

                                        MyCodeInfo.BootFwInfo.PartNumber = (ushort)(bootArea[29] * MAX_PACKET_LENGTH + bootArea[28]);
                                        MyCodeInfo.BootFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[31] * MAX_PACKET_LENGTH + bootArea[30]));
                                        MyCodeInfo.BootFwInfo.Revision = bootArea[32];
                                        MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                                        testResult = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);
                                        if (testResult)
                                        {
                                            MyCodeInfo.AppFwInfo.PartNumber = (ushort)(bootArea[29] * MAX_PACKET_LENGTH + bootArea[28]);
                                            MyCodeInfo.AppFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[31] * MAX_PACKET_LENGTH + bootArea[30]));
                                            MyCodeInfo.AppFwInfo.Revision = bootArea[32];
                                            MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;

                                            // The upgrade area's header has the same layout as the
                                            // boot and application headers. It is read only after
                                            // the application header read succeeds, and its result
                                            // becomes the return value.
                                            testResult = Read(MyCodeInfo.UpgradeArea.StartAddr, MyCodeInfo.HeaderArea.Size, bootArea, 0);
                                            if (testResult)
                                            {
                                                MyCodeInfo.UpgradeFwInfo.PartNumber = (ushort)(bootArea[29] * MAX_PACKET_LENGTH + bootArea[28]);
                                                MyCodeInfo.UpgradeFwInfo.Version = (ushort)SkCommander.BcdToInt((ushort)(bootArea[31] * MAX_PACKET_LENGTH + bootArea[30]));
                                                MyCodeInfo.UpgradeFwInfo.Revision = bootArea[32];
                                                MyCodeInfo.UpgradeFwInfo.AppType = SkAppType.UpgradeCode;
                                            }
                                        }
                                    }
                                }

                            }
                            break;
                        }
                    // Other part numbers leave MyCodeInfo untouched and report success.
                    default:
                        break;
                }
            }

            return testResult;
        }

        /// <summary>
        /// Asks the device for its info and leaves the reply in ResponseBuffer; this method decodes
        /// nothing itself.
        /// </summary>
        public override bool CmdGetDeviceInfo()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_GET_DEVICE_INFO;
            MessageBuffer[1] = 0;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);

            return testResult;
        }

        /// <summary>
        /// Reads the layout by command. The page size comes from bytes 1 and 2, low byte first, so
        /// 0x00 and 0x02 give 512. Bit 0 of byte 3 selects word addressing. Four ranges follow as
        /// 32-bit little-endian values from byte 17 on. Unlike the header parsing in
        /// GetFlashOpInfo, these addresses are used as given, with no doubling.
        /// </summary>
        public bool CmdGetFlashAreaInfo()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_GET_FLASH_AREA_INFO;
            MessageBuffer[1] = 0;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            if (testResult)
            {
                MyCodeInfo.FlashPageSize = (ResponseBuffer[2] << 8) + ResponseBuffer[1];
                // Cleared before the flag test, so a true value left from an earlier device cannot
                // carry over.
                MyCodeInfo.IsFlashAddressInWord = false;

                if ((ResponseBuffer[3] & 1) != 0)
                {
                    MyCodeInfo.IsFlashAddressInWord = true;
                }

                //Address is 32 bit.
                MyCodeInfo.BootArea.StartAddr = (ResponseBuffer[20] << 24) + (ResponseBuffer[19] << 16) + (ResponseBuffer[18] << 8) + ResponseBuffer[17];
                MyCodeInfo.BootArea.EndAddr = (ResponseBuffer[24] << 24) + (ResponseBuffer[23] << 16) + (ResponseBuffer[22] << 8) + ResponseBuffer[21];
                MyCodeInfo.SettingArea.StartAddr = (ResponseBuffer[28] << 24) + (ResponseBuffer[27] << 16) + (ResponseBuffer[26] << 8) + ResponseBuffer[25];
                MyCodeInfo.SettingArea.EndAddr = (ResponseBuffer[32] << 24) + (ResponseBuffer[31] << 16) + (ResponseBuffer[30] << 8) + ResponseBuffer[29];
                MyCodeInfo.AppArea.StartAddr = (ResponseBuffer[36] << 24) + (ResponseBuffer[35] << 16) + (ResponseBuffer[34] << 8) + ResponseBuffer[33];
                MyCodeInfo.AppArea.EndAddr = (ResponseBuffer[40] << 24) + (ResponseBuffer[39] << 16) + (ResponseBuffer[38] << 8) + ResponseBuffer[37];
                MyCodeInfo.MfrArea.StartAddr = (ResponseBuffer[44] << 24) + (ResponseBuffer[43] << 16) + (ResponseBuffer[42] << 8) + ResponseBuffer[41];
                MyCodeInfo.MfrArea.EndAddr = (ResponseBuffer[48] << 24) + (ResponseBuffer[47] << 16) + (ResponseBuffer[46] << 8) + ResponseBuffer[45];

            }

            return testResult;
        }

        /// <summary>
        /// Bytes 1 to 4 are feature bytes, one per area in the order boot, setting, application and
        /// manufacturer. Features.Set interprets each byte.
        /// </summary>
        public bool CmdGetFlashAreaFeature()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_GET_FLASH_AREA_FEATURES;
            MessageBuffer[1] = 0;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            if (testResult)
            {
                MyCodeInfo.BootArea.Features.Set(ResponseBuffer[1]);
                MyCodeInfo.SettingArea.Features.Set(ResponseBuffer[2]);
                MyCodeInfo.AppArea.Features.Set(ResponseBuffer[3]);
                MyCodeInfo.MfrArea.Features.Set(ResponseBuffer[4]);
            }

            return testResult;
        }

        /// <summary>
        /// The target goes in byte 1. Execute sends CMD_RESET only once, skips the status poll,
        /// closes communications and returns true, so the device has to be found again before any
        /// further command.
        /// </summary>
        public override bool CmdReset(SkResetTo resetTo)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_RESET;
            MessageBuffer[1] = (byte)resetTo;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);

            return testResult;
        }

        /// <summary>
        /// SK51 has no status command, so OpCode 0 is reported at once without contacting the
        /// device. For SK52, the start address is built from bytes 3 and 4 and the end from bytes 5
        /// and 6, and both take bytes 7 and 8 as their upper 16 bits.
        /// </summary>
        public override bool CmdFwuGetStatus()
        {
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                CurResponse.OpCode = 0;
                return true;
            }
            else
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_GET_STATUS;
                bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
                if (testResult)
                {
                    CurResponse.OpCode = ResponseBuffer[1];
                    CurResponse.CpuType = ResponseBuffer[2];
                    // In word mode the status addresses are word numbers: start doubled is its
                    // first byte, and end doubled plus one is the last byte of the end word. With
                    // bytes 3 and 4 of 0x00 and 0x08 and bytes 7 and 8 zero, start becomes 0x1000.
                    if (MyCodeInfo.IsFlashAddressInWord)
                    {
                        CurResponse.CurFlashOpStartAddr = ((ResponseBuffer[8] << 24) + (ResponseBuffer[7] << 16) + (ResponseBuffer[4] << 8) + ResponseBuffer[3])*2;
                        CurResponse.CurFlashOpEndAddr = ((ResponseBuffer[8] << 24) + (ResponseBuffer[7] << 16) + (ResponseBuffer[6] << 8) + ResponseBuffer[5])*2 + 1;
                    }
                    else
                    {
                        CurResponse.CurFlashOpStartAddr = (ResponseBuffer[8] << 24) + (ResponseBuffer[7] << 16) + (ResponseBuffer[4] << 8) + ResponseBuffer[3];
                        CurResponse.CurFlashOpEndAddr = (ResponseBuffer[8] << 24) + (ResponseBuffer[7] << 16) + (ResponseBuffer[6] << 8) + ResponseBuffer[5];
                    }
                }
                return testResult;
            }
        }

        /// <summary>
        /// Saves the range for the SK51 read loop in CmdFwuReadData and returns without a command
        /// in that mode. SK52 devices instead get a read-page command, after which CmdFwuReadData
        /// collects the data as input reports.
        /// </summary>
        public override bool CmdFwuSetReadAddress(long startAddr, long endAddr)
        {
            FlashOpReadStartAddr = startAddr;
            FlashOpReadEndAddr = endAddr;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            { return true; }
            else
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_READ_PAGE;
                // Word mode sends halved addresses. The start address goes in two bytes, so only
                // its low 16 bits reach the device, while the end address gets four. For example,
                // start 0x2000 becomes word 0x1000, sent as 0x00 then 0x10.
                if (MyCodeInfo.IsFlashAddressInWord)
                {
                    MessageBuffer[1] = (byte)(startAddr/2 & 0xFF);
                    MessageBuffer[2] = (byte)((startAddr/2 & 0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr / 2 & 0xff);
                    MessageBuffer[4] = (byte)((endAddr / 2 & 0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr / 2 & 0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr / 2 & 0xff000000) >> 24);
                }
                else
                {
                    MessageBuffer[1] = (byte)(startAddr &0xff);
                    MessageBuffer[2] = (byte)((startAddr &0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr &0xff);
                    MessageBuffer[4] = (byte)((endAddr &0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr &0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr &0xff000000) >> 24);
                }

                bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
                return testResult;
            }
        }

        /// <summary>
        /// Puts data at buffer[index] and its byte count in length, which is zeroed first. In SK51
        /// mode, the block holding the saved start address is loaded into the device's temporary
        /// buffer and read out in chunks. In SK52 mode, each call returns one input report.
        /// </summary>
        public override bool CmdFwuReadData(ref long length, byte[] buffer, long index)
        {
            length = 0;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                bool testResult;

                // The block number is the byte address divided by the page size; for example, 130
                // / 64 gives block 2.
                Byte nBlockIndex = (byte)(FlashOpReadStartAddr / MyCodeInfo.FlashPageSize);

                testResult = Sk51CmdFlashBlockOperation(nBlockIndex, Sk51FlashOperation.Read);
                if (testResult)
                {
                    // Offset within the block where reading starts; 130 % 64 gives 2.
                    byte nNextReadIndex = (byte)(FlashOpReadStartAddr % MyCodeInfo.FlashPageSize);
                    byte nReadingSize;
                    
                    bool bLastPart = false;
                    while (!bLastPart)
                    {
                        // A chunk holds at most FeaturePacketDataLen minus 1 bytes, because
                        // ResponseBuffer[0] is the status byte; the final chunk takes whatever
                        // remains of the block. With FeaturePacketDataLen 8 and a 64-byte page,
                        // 7-byte chunks start at offsets 2, 9 and so on up to 51, and the chunk at
                        // 58 takes the last 6 bytes.
                        if (MyCodeInfo.FlashPageSize - nNextReadIndex > FeaturePacketDataLen - 1)
                            nReadingSize = (byte)(FeaturePacketDataLen - 1);
                        else
                        {
                            nReadingSize = (byte)(MyCodeInfo.FlashPageSize - nNextReadIndex);
                            bLastPart = true;
                        }

                        // Clips to the inclusive end address. With start 130 and end 140, 7 bytes
                        // are read first; at 137 another 7 would overshoot, so 140 - 137 + 1 = 4
                        // bytes finish the read, for 11 in total.
                        if (FlashOpReadStartAddr + nReadingSize > FlashOpReadEndAddr)
                        {
                            nReadingSize = (byte)(FlashOpReadEndAddr - FlashOpReadStartAddr + 1);
                            bLastPart = true;
                        }

                        // A failed chunk ends the loop and returns false, with length counting
                        // only the chunks already copied.
                        testResult = Sk51CmdTempBufSequentialRead(nNextReadIndex, nReadingSize);
                        

                        if (!testResult)
                            break;

                        //Data is in ResponseBuffer buffer
                        Array.Copy(ResponseBuffer, 1, buffer, index, nReadingSize);
                        // The four counters advance together, so the next chunk continues at the
                        // right place in the temporary buffer, the caller's buffer, the flash
                        // address and the reported length.
                        nNextReadIndex+= nReadingSize;
                        index += nReadingSize;
                        FlashOpReadStartAddr += nReadingSize;
                        length += nReadingSize;


                    }
                }
                return testResult;
            }
            else
            {
                // Repeats until a read returns data. RequestToGetInputReport blocks on the stream,
                // and a read that returns nothing closes communications before the loop tries
                // again.
                do
                {
                    RequestToGetInputReport();
                }
                while (bytesReadFromInputReport <=0);

                // A null buffer discards the data but still reports its length.
                if (buffer != null)
                {
                    Array.Copy(inputReportBuffer, 1, buffer, index, bytesReadFromInputReport - 1);
                }
                // The report ID byte is left out of the count.
                length = bytesReadFromInputReport - 1;

                return true;
            }
        }

        /// <summary>
        /// Only application firmware running under the SK52 boot or shared-boot protocols has to be
        /// switched. For those, writes are unlocked first and then the device is reset into boot
        /// code. Boot code that is already running, and other protocols, succeed with no command
        /// sent.
        /// </summary>
        public override bool CmdFwuInit()
        {
            bool testResult = true;
            if (CurFwInfo.AppType != SkAppType.BootCode)
            {
                if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT
                    || CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT)
                {
                    testResult = CmdFwu_EnableWrite();

                    if (!testResult)
                    {
                        Common.DisplayResultNextLine("Enable Write failed.");
                        return false;
                    }
                    // After this reset Execute has closed the connection, so the caller has to
                    // find the device again, now in boot mode.
                    testResult = CmdReset(SkResetTo.ResetToBoot);
                }
            }
            return testResult;
        }

        /// <summary>
        /// Sends the SK52 unlock command with two fixed bytes after the code. SK51 has no unlock
        /// step and reports success.
        /// </summary>
        public override bool CmdFwu_EnableWrite()
        {
            bool testResult;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            { testResult = true; }
            else
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_SET_PASSWORD;
                MessageBuffer[1] = 0x0D;
                MessageBuffer[2] = 0xC3;

                testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            }
            return testResult;
        }

        /// <summary>
        /// SK51 erases nothing here; its writes go through a block read into the temporary buffer
        /// followed by a block write. SK52 encodes the range the same way as the read command, and
        /// Execute waits 500 ms after an erase before polling.
        /// </summary>
        public override bool CmdFwuErase(long startAddr, long endAddr)
        {
            bool testResult;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            { testResult = true; }
            else
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_ERASE_PAGE;
                if (MyCodeInfo.IsFlashAddressInWord)
                {
                    MessageBuffer[1] = (byte)(startAddr / 2 & 0xFF);
                    MessageBuffer[2] = (byte)((startAddr / 2 & 0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr / 2 & 0xff);
                    MessageBuffer[4] = (byte)((endAddr / 2 & 0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr / 2 & 0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr / 2 & 0xff000000) >> 24);
                }
                else
                {
                    MessageBuffer[1] = (byte)(startAddr & 0xff);
                    MessageBuffer[2] = (byte)((startAddr & 0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr & 0xff);
                    MessageBuffer[4] = (byte)((endAddr & 0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr & 0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr & 0xff000000) >> 24);
                }
                
                testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            }
            return testResult;
        }

        /// <summary>
        /// Saves the range for CmdFwuData. In SK51 mode, the target block is first loaded into the
        /// temporary buffer, so bytes outside the written range keep their flash contents when the
        /// block is written back; then the buffer's write pointer is set to the start offset. In
        /// SK52 mode, the write-page command carries the range, with addresses encoded as in
        /// CmdFwuSetReadAddress.
        /// </summary>
        public override bool CmdFwuSetWriteAddress(long startAddr, long endAddr)
        {
            FlashOpWriteStartAddr = startAddr;
            FlashOpWriteEndAddr = endAddr;
            bool testResult;

            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                Byte nBlockIndex = (byte)(startAddr / MyCodeInfo.FlashPageSize);
                testResult = Sk51CmdFlashBlockOperation(nBlockIndex, Sk51FlashOperation.Read);
                if (testResult)
                {
                    byte nWriteAddress = (byte)(startAddr % MyCodeInfo.FlashPageSize);
                    // The device echoes the pointer into CurResponse.BlockWriteAddr, which
                    // CmdFwuData compares after each chunk.
                    testResult = Sk51CmdSetTempBufWriteAddr(nWriteAddress);

                }
            }
            else
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_WRITE_PAGE;
                if (MyCodeInfo.IsFlashAddressInWord)
                {
                    MessageBuffer[1] = (byte)(startAddr / 2 & 0xFF);
                    MessageBuffer[2] = (byte)((startAddr / 2 & 0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr / 2 & 0xff);
                    MessageBuffer[4] = (byte)((endAddr / 2 & 0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr / 2 & 0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr / 2 & 0xff000000) >> 24);
                }
                else
                {
                    MessageBuffer[1] = (byte)(startAddr & 0xff);
                    MessageBuffer[2] = (byte)((startAddr & 0xff00) >> 8);
                    MessageBuffer[3] = (byte)(endAddr & 0xff);
                    MessageBuffer[4] = (byte)((endAddr & 0xff00) >> 8);
                    MessageBuffer[5] = (byte)((endAddr & 0xff0000) >> 16);
                    MessageBuffer[6] = (byte)((endAddr & 0xff000000) >> 24);
                }
                testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            }
            return testResult;
        }

        /// <summary>
        /// In SK51 mode, length is ignored: bytes are written from the saved start address up to
        /// the block end or the saved end address, whichever comes first. In SK52 mode, one output
        /// report holding at most the report's payload size is sent, and true is returned.
        /// </summary>
        public override bool CmdFwuData(long length, byte[] buffer, long index)
        {
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                bool testResult;

                // The block number is taken before the loop moves the start address, so the commit
                // below targets the block that was staged.
                Byte nBlockIndex = (byte)(FlashOpWriteStartAddr / MyCodeInfo.FlashPageSize);

                byte nWritingSize;
                // Writing starts at the start address's offset in the block, where
                // CmdFwuSetWriteAddress put the device's write pointer.
                Int32 nNextWriteIndexInBuffer = (Int32)(FlashOpWriteStartAddr % MyCodeInfo.FlashPageSize);
                bool bLastPart = false;
                while (!bLastPart)
                {
                    // Two bytes of each report go to the command code and the length, so with
                    // FeaturePacketDataLen 8 each chunk carries 6 data bytes.
                    if (MyCodeInfo.FlashPageSize - nNextWriteIndexInBuffer > FeaturePacketDataLen - 2)
                        nWritingSize = (byte)(FeaturePacketDataLen - 2);
                    else
                    {
                        nWritingSize = (byte)(MyCodeInfo.FlashPageSize - nNextWriteIndexInBuffer);
                        bLastPart = true;
                    }

                    // For example, start 130 and end 135 in a 64-byte page give one chunk: 130 + 6
                    // = 136 passes 135, so 135 - 130 + 1 = 6 bytes are sent and the loop stops.
                    if (FlashOpWriteStartAddr + nWritingSize > FlashOpWriteEndAddr)
                    {
                        nWritingSize = (byte)(FlashOpWriteEndAddr - FlashOpWriteStartAddr + 1);
                        bLastPart = true;
                    }
                    testResult = Sk51CmdTempBufSequentialWrite(nWritingSize, buffer, index);

                    if (!testResult)
                        return false;
                    nNextWriteIndexInBuffer += nWritingSize;
                    // The device echoes its temporary buffer write pointer after each chunk. A
                    // mismatch with the offset reached so far stops before the block is committed,
                    // so a lost or repeated chunk is never written to flash.
                    if (CurResponse.BlockWriteAddr != (nNextWriteIndexInBuffer))
                        return false;
                    index += nWritingSize;
                    FlashOpWriteStartAddr += nWritingSize;
                }
               
                    // The filled temporary buffer is committed to flash. A commit that fails or
                    // that the device refuses (non-zero status) fails the write; otherwise GetInfo
                    // is issued, and its result is what the method returns.
                    testResult = Sk51CmdFlashBlockOperation(nBlockIndex, Sk51FlashOperation.Write) && ResponseBuffer[0] == 0;
                    if (testResult)
                        testResult = Sk51CmdFlashBlockOperation(nBlockIndex, Sk51FlashOperation.GetInfo);
                return testResult;
            }
            else
            {
                // SK52 data go out as a raw output report after CmdFwuSetWriteAddress has
                // announced the range; no reply is read here.
                RequestToSendOutputReport(length, buffer, index);
                return true;

            }

        }

        /// <summary>
        /// Under the SK52 boot protocol only the application area is checksummed by the device;
        /// other areas get a pass status and checksum 0 without any command. The result is copied
        /// into the matching area's CalculatedChecksum; area IDs without a case below only update
        /// CurResponse.
        /// </summary>
        public override bool CmdFwuCalculateChecksum(SkAreaID areaID)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            bool testResult;
            if ((CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT)
                        && (areaID != SkAreaID.APP_AREA_ID))
            {
                CurResponse.VerificationStatus = 1;         // pass
                CurResponse.Checksum = 0x00;
                testResult = true;
            }
            else
            {
                // The device replies with the verification status in byte 1 and the checksum in
                // bytes 2 and 3, low byte first.
                MessageBuffer[0] = SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM;
                MessageBuffer[1] = (byte)areaID;
                testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
                if (testResult)
                {
                    CurResponse.VerificationStatus = ResponseBuffer[1];
                    CurResponse.Checksum = (UInt16)(ResponseBuffer[3] * MAX_PACKET_LENGTH + ResponseBuffer[2]);
                }
            }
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
            return testResult;
        }

        /// <summary>
        /// Finishes an update in one of two ways. SK52 boot gets the set-signature command carrying
        /// AppArea.CalculatedChecksum, so CmdFwuCalculateChecksum for the application area has to
        /// run first when isSetChecksum is true. Other protocols get two fixed bytes written at
        /// MyCodeInfo.SignatureAddr, which GetFlashOpInfo decodes from the header.
        /// </summary>
        public override bool CmdFwuDone(bool isSetChecksum = false)
        {
            bool testResult;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT)
            {
                //Message Format(in 512 byte packet):

                //Byte 0 = SK52CMD_FLASHOP_SET_SIGNATURE(0x87)

                //Byte 1 = 1 for update the application size and CRC 0 Only finish the block operation(It will clear the block flag)

                //Byte 2 - 3 = Calculated checksum for the application code.
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_SET_SIGNATURE;
                MessageBuffer[1] = (byte)(isSetChecksum ? 1 : 0);
                MessageBuffer[2] = (byte)(MyCodeInfo.AppArea.CalculatedChecksum & 0xff);
                MessageBuffer[3] = (byte)((MyCodeInfo.AppArea.CalculatedChecksum & 0xff00) >> 8);
                testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            }
            else
            {
                byte[] data = new byte[2];
                data[0] = 0x5A;
                data[1] = 0x00;
                testResult = Write(MyCodeInfo.SignatureAddr, 2, data, 0);
            }
            return testResult;
        }

        /// <summary>
        /// Sends MessageBuffer as one feature report and polls for a finished reply in
        /// ResponseBuffer, with ErrorCode set to the reply's status byte. Timeouts and missing
        /// feature support close the session and return false with an error code; exceptions return
        /// false.
        /// </summary>
        public override bool Execute(SkCommunicationType cmdType = SkCommunicationType.FEATURE_CMD, bool isWaitEvent = false)
        {
            byte[] outputData = null;
            byte[] inputData = null;


            bool testResult = false;

            /**********************************************************************************************
				Send command.
			 ***********************************************************************************************/
            try
            {
                ErrorCode = 0;
                // The feature report has to hold the report ID plus the opcode and its operands. A
                // length of 6 bytes or fewer ends the session with ERR_NO_FEATURE_SUPPORT.
                if (MyHid.Capabilities.FeatureReportByteLength <= 6)
                {
                    CloseCommunications();
                    ErrorCode = (byte)SkErrCode.ERR_NO_FEATURE_SUPPORT;
                    return false;
                }

                // Both buffers take the length the device declared, so each report matches its
                // descriptor.
                inputData = new byte[(int)MyHid.Capabilities.FeatureReportByteLength];
                outputData = new byte[(int)MyHid.Capabilities.FeatureReportByteLength];

                Array.Clear(outputData, 0, outputData.Length);
                Array.Clear(inputData, 0, inputData.Length);

                outputData[0] = MyHid.ReportID;

                // MessageBuffer is placed one byte behind the report ID and cut to fit; the rest
                // of the report stays zero.
                Array.Copy(MessageBuffer, 0, outputData, 1, Math.Min(outputData.Length - 1, MessageBuffer.Length));

                MyHid.FlushQueue(hidHandle);

                testResult = MyHid.SendFeatureReport(hidHandle, outputData);
                if (!testResult)
                {
                    // Any command except reset gets one retry. A second failure closes the session
                    // with ERR_TIMEOUT.
                    if (MessageBuffer[0] != CMD_RESET)
                    {
                        testResult = MyHid.SendFeatureReport(hidHandle, outputData);
                        if (!testResult)
                        {
                            CloseCommunications();
                            ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                            return false;
                        }
                    }
                }

                // In SK51 mode, 0x82 is the block operation and byte 5 is its operation code. Only
                // the write operation gets this 10 ms wait.
                if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY && MessageBuffer[0] == SK51CMD_FLASH_BLOCK_OPERATION &&
                    MessageBuffer[5] == (byte)Sk51FlashOperation.Write)
                {
                    System.Threading.Thread.Sleep(10);
                }
                else if (CurFwInfo.Protocol != SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY && MessageBuffer[0] == SK52CMD_FLASHOP_ERASE_PAGE)
                {
                    // An SK52 erase waits half a second before the first poll.
                    System.Threading.Thread.Sleep(500);
                }
                else if (CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_BOOT ||
                    CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_SHARED_UPGRADE_BOOT)
                {
                    // HID over I2C boot protocols wait 50 ms. A read-page command returns here
                    // without a status poll, because its data arrive as input reports that
                    // CmdFwuReadData reads.
                    System.Threading.Thread.Sleep(50);
                    if (MessageBuffer[0] == SK52CMD_FLASHOP_READ_PAGE)
                    {
                        return true;
                    }
                }
                else
                    System.Threading.Thread.Sleep(5);

                // Reset gets no status poll: the session is closed and success is returned.
                if (MessageBuffer[0] == CMD_RESET)
                {
                    CloseCommunications();
                    return true;
                }
                DateTime timeStart = DateTime.Now;
                // Seeding the status with CMD_MIN makes a failed first GetFeatureReport count as
                // "not finished" instead of reusing the previous reply.
                ResponseBuffer[0] = CMD_MIN;
                do
                {
                    inputData[0] = MyHid.ReportID;
                    testResult = MyHid.GetFeatureReport(hidHandle, ref inputData);
                    if (testResult)
                    {
                        Array.Copy(inputData, 1, ResponseBuffer, 0, inputData.Length - 1);
                        ErrorCode = ResponseBuffer[0];
                    }
                    // A status below CMD_MIN, other than 10, ends polling. Status 10 and anything
                    // from CMD_MIN up keep polling every 10 ms until MAX_RESPONSE_TIME
                    // milliseconds have passed.
                    if (ResponseBuffer[0] < CMD_MIN &&
                        ResponseBuffer[0] != 10)
                        break;
                    System.Threading.Thread.Sleep(10);
                    TimeSpan t = DateTime.Now - timeStart;
                    if (t.TotalMilliseconds >= MAX_RESPONSE_TIME)
                        break;
                }
                while (true);
                // Only a status still at or above CMD_MIN counts as a timeout. Any lower status,
                // including error codes, returns true, and callers read it from ErrorCode or
                // ResponseBuffer[0], as CmdFwuData does.
                if (ResponseBuffer[0] >= CMD_MIN)
                {
                    CloseCommunications();
                    ErrorCode = (byte)SkErrCode.ERR_TIMEOUT;
                    return false;
                }
                else
                {
                    return true;
                }
            }

            catch (Exception ex)
            {
                // Exceptions are reported and turned into false, leaving ErrorCode at its last
                // value.
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                return false;
            }
        }   //End of Execute()
        /// <summary>
        /// Finds and opens the first HID that passes the size check, answers GetDeviceInfo and
        /// yields its flash layout; it leaves the handle, stream and MyCodeInfo ready for commands.
        /// It reports the outcome unless IsInSearching suppresses the not-found message. Exceptions
        /// are reported and rethrown.
        /// </summary>
        public override bool FindTheHid(bool IsInSearching = false)
        {
            bool Result = false;
            // Room for 128 paths. Empty slots stay null and are skipped, and the loop below stops
            // after the last slot.
            string[] deviceDetected= new string[128];
            string functionString = "";
            Guid hidGuid = Guid.Empty;
            Int32 deviceIndex = 0;
            bool operationResult = false;


            try
            {
                myDeviceDetected = false;
                // Any previous session is closed first, so a search that fails leaves nothing
                // open.
                CloseCommunicaiton();

                //  ***
                //  API function: HidD_GetHidGuid
                //  Get the GUID for all system HIDs.
                //  Returns: the GUID in HidGuid.
                //  ***
                Hid.HidD_GetHidGuid(ref hidGuid);
                functionString = "GetHidGuid";
                Debug.WriteLine(MyDebugging.ResultOfAPICall(functionString));
                Debug.WriteLine("  GUID for system HIDs: " + hidGuid.ToString());

                Result = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref deviceDetected);
                if (Result)
                {
                    deviceIndex = 0;
                    do
                    {
                        if (deviceDetected[deviceIndex] != null)
                        {
                        string devicepath = deviceDetected[deviceIndex];
                        // Opened with no access rights, which is enough for attributes,
                        // capabilities and feature reports, even on devices whose input and output
                        // reports the system holds exclusively.
                        hidHandle = FileIO.CreateFile(devicepath, 0, (int)Hid.ShareMode.FileShareRead | (int)Hid.ShareMode.FileShareWrite, IntPtr.Zero, (int)Hid.CreationDisposition.OpenExisting, 0, 0);
                        if (hidHandle.IsInvalid)
                        {
                            // If the open fails and the path contains "\kbd" after its first
                            // character, the path is cut at that point and the shorter path is
                            // tried.
                            int nIndex = deviceDetected[deviceIndex].IndexOf("\\kbd");
                            if (nIndex > 0)
                            {
                                devicepath = deviceDetected[deviceIndex].Substring(0, nIndex);
                                hidHandle = FileIO.CreateFile(devicepath, 0, (int)Hid.ShareMode.FileShareRead | (int)Hid.ShareMode.FileShareWrite, IntPtr.Zero, (int)Hid.CreationDisposition.OpenExisting, 0, 0);

                            }
                        }
                        functionString = "CreateFile";
                        Debug.WriteLine(MyDebugging.ResultOfAPICall(functionString));
                        Debug.WriteLine("  Returned handle: " + hidHandle.ToString());


                        if (!hidHandle.IsInvalid)
                        {
                            MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);

                            operationResult = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                            if (operationResult)
                            {
                                Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size);
                                Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID, 16));
                                Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID, 16));
                                Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber, 16));

                                //Get the Capabilities structure for the device.
                                MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                                hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                                // Accepted sizes are a feature report of 8 or 9 bytes from any
                                // vendor, or 32 to 64 bytes only with vendor ID 12646.
                                if ((MyHid.Capabilities.FeatureReportByteLength >= 8 && MyHid.Capabilities.FeatureReportByteLength <= 9)
                                    || ((MyHid.Capabilities.FeatureReportByteLength >= 32 && MyHid.Capabilities.FeatureReportByteLength <= 64)
                                           && MyHid.DeviceAttributes.VendorID == 12646))
                                {
                                    FeaturePacketDataLen = MyHid.Capabilities.FeatureReportByteLength - 1;
                                    operationResult = GetDeviceInfo();
                                    if (operationResult)
                                    {
                                        // The path is stored first because
                                        // OpenStreamHandleAndGetFlashOpInfo reopens the device
                                        // through it.
                                        myDevicePathName = devicepath;
                                        // Display is hidden while the flash info is gathered, so
                                        // its reads print nothing, and it is turned back on
                                        // whatever the outcome.
                                        Common.HideDisplay = true;
                                        operationResult = OpenStreamHandleAndGetFlashOpInfo();
                                        Common.HideDisplay = false;
                                        if (operationResult)
                                        {
                                            myDeviceDetected = true;
                                        }
                                    }
                                }
                                // The handle of a rejected device is closed before the next path
                                // is tried.
                                if (!myDeviceDetected)
                                {
                                    hidHandle.Close();
                                }
                            }
                            else
                            {
                                Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                myDeviceDetected = false;
                                CloseCommunicaiton();

                            }
                        }
                        }
                        // The loop ends at the first accepted device, or once all 128 slots have
                        // been examined.
                        deviceIndex++;

                    }
                    while (!myDeviceDetected && deviceIndex != deviceDetected.Length);

                }
                if (myDeviceDetected)
                {
                    // Input queued during detection is discarded before the device is reported as
                    // found.
                    MyHid.FlushQueue(hidHandle);
                    Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                }
                else
                {
                    if (!IsInSearching)
                    Common.DisplayResultNextLine("Device is not found.");
                }
                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                // Unlike Execute, this method rethrows after reporting, so callers see the
                // exception.
                throw;
            }
        }

        /// <summary>
        /// Prepares the accepted device for transfers and sets WriteDataPacketSize according to
        /// protocol and report sizes. It returns false when the device cannot be used, which makes
        /// FindTheHid move on to the next path.
        /// </summary>
        private bool OpenStreamHandleAndGetFlashOpInfo()
        {

            // Devices whose input or output reports are under 7 bytes, and all SK51 devices, keep
            // the query handle and work through feature reports only.
            if (!(MyHid.Capabilities.OutputReportByteLength >= 7 &&
                MyHid.Capabilities.InputReportByteLength >= 7) || CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
                {
                    bool bCmdsSuccess = GetFlashOpInfo();
                    // SK51 write packets are one flash page, set after GetFlashOpInfo has learned
                    // the page size.
                    WriteDataPacketSize = MyCodeInfo.FlashPageSize;
                    return bCmdsSuccess;
                }
                else if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT)
                {
                    WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;
                   // The SK52 boot protocol without stream reports is accepted only while
                   // application code is running; running boot code there fails detection.
                   if (CurFwInfo.AppType == SkAppType.AppCode)
                        return true;
                   return false;
                }
                else if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT)
                {
                    WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;
                    return true;
                }
                // Any other protocol with small reports fails detection.
                return false;
            }

            // The query handle is closed before the same path is reopened with read and write
            // access.
            hidHandle.Close();

            // GENERIC_READ | GENERIC_WRITE
            hidHandle = FileIO.CreateFile(myDevicePathName, 0xC0000000u, (int)Hid.ShareMode.FileShareRead | (int)Hid.ShareMode.FileShareWrite, IntPtr.Zero, (int)Hid.CreationDisposition.OpenExisting, 0, 0);
            if (hidHandle.IsInvalid)
            {
                // A failed open is reported as a system-owned device, naming its usage.
                Common.DisplayResultNextLine("The device is a system " + hidUsage + ".");
                Common.DisplayResultNextLine("Windows 2000 and later obtain exclusive access to Input and Output reports for this devices.");
                Common.DisplayResultNextLine("Windows 8 also obtains exclusive access to Feature reports.");
                return false;
            }
            else
            {
                // Get the Capabilities structure for the device.
                MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);
                if (MyHid.Capabilities.InputReportByteLength > 0)
                    inputReportBuffer = new byte[MyHid.Capabilities.InputReportByteLength];
                if (MyHid.Capabilities.OutputReportByteLength > 0)
                    outputReportBuffer = new byte[MyHid.Capabilities.OutputReportByteLength];
                WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;
                // The input buffer cannot be null here, because the first branch already required
                // input reports of at least 7 bytes. The stream buffer equals one input report,
                // and synchronous mode matches the blocking reads in RequestToGetInputReport.
                fileStreamDeviceData = new FileStream(hidHandle, System.IO.FileAccess.ReadWrite, inputReportBuffer.Length, false);
                return GetFlashOpInfo();
            }


        }

        /// <summary>
        /// Reads one input report into inputReportBuffer and records its length in
        /// bytesReadFromInputReport. An invalid handle, a device without input reports, or a read
        /// that returns nothing closes communications. Exceptions are reported and rethrown.
        /// </summary>
        public void RequestToGetInputReport()
        {
            try
            {
                bool operationResult = false;
                if (!hidHandle.IsInvalid)
                {

                    //Windows 2000 and later obtain exclusive access to Input and Output reports for this devices.
                    //Windows 8 obtains exclusive access to Feature reports.
                    if (MyHid.Capabilities.InputReportByteLength > 0)
                    {
                        // Zeroed first so that a read which throws leaves no stale count behind.
                        bytesReadFromInputReport = 0;
                        bytesReadFromInputReport = fileStreamDeviceData.Read(inputReportBuffer, 0, inputReportBuffer.Length);
                        if (bytesReadFromInputReport > 0)
                        {
                            operationResult = true;
                            Debug.Print("bytes read (includes report ID) = " + Convert.ToString(bytesReadFromInputReport));
                        }
                    }
                    else
                    {
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - The HID doesn't have an Input report.");
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("The attempt to read an Input report has failed. - Invalid handle.");
                }
                if (operationResult)

                {
                    Debug.Print(inputReportBuffer.ToString());
                }
                else
                {
                    CloseCommunications();
                    Common.DisplayResultNextLine("The attempt to read an Input report has failed. - no data to be read");

                }
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Sends one output report with as many bytes from buffer[index] as fit, and returns the
        /// data byte count, which is 0 when nothing is sent. Exceptions are reported and rethrown.
        /// </summary>
        private long RequestToSendOutputReport(long length, byte[] buffer, long index)
        {

            try
            {

                int nDataLength = 0;

                if (!myDeviceDetected)
                {
                    // A full FindTheHid search runs first when no device is marked as detected.
                    myDeviceDetected = FindTheHid();
                }
                if (!hidHandle.IsInvalid)
                {
                    if (MyHid.Capabilities.OutputReportByteLength > 0)
                    {
                        Array.Clear(outputReportBuffer, 0, outputReportBuffer.Length);
                        outputReportBuffer[0] = MyHid.ReportID;
                        // The length is clipped to the end of the buffer. For example, a 100-byte
                        // buffer with index 90 and length 20 gives min(100, 110) - 90 = 10.
                        length = Math.Min(buffer.Length, index + length) - index;
                        // The length is then clipped to the report payload; with a 65-byte output
                        // report, at most 64 bytes go out.
                        nDataLength = (int)Math.Min(MyHid.Capabilities.OutputReportByteLength - 1, length);

                        Array.Copy(buffer, index, outputReportBuffer, 1, nDataLength);

                        // ***
                        // API call. Attempt to send an Output report to the device.
                        // ***
                        Debug.Print("interrupt");
                         // The full report length is always written; bytes after the data stay
                         // zero from the clear above.
                         fileStreamDeviceData.Write(outputReportBuffer, 0, (int)MyHid.Capabilities.OutputReportByteLength);
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("The HID doesn't have an Output report.");
                }
                return nDataLength;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod()?.ToString(), ex);
                throw;
            }
        }

        #region SK51xx

        /// <summary>
        /// Runs one SK51 block operation: load a block into the temporary buffer, write the buffer
        /// to a block, or get info. Byte 3 is the block number (0 for GetInfo), and byte 5 is the
        /// operation that Execute checks for its post-write wait. Unlike the SK52 commands,
        /// MessageBuffer is not cleared first, so bytes after byte 5 keep earlier contents.
        /// </summary>
        public bool Sk51CmdFlashBlockOperation(byte blockID, Sk51FlashOperation operation)
        {
            MessageBuffer[0] = SK51CMD_FLASH_BLOCK_OPERATION;
            MessageBuffer[1] = 0x53; //'S'
            MessageBuffer[2] = 0x6B; //'k'
            if (operation == Sk51FlashOperation.GetInfo)
                MessageBuffer[3] = 0x00;
            else
                MessageBuffer[3] = blockID;
            MessageBuffer[4] = 0;
            MessageBuffer[5] = (byte)operation;

            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            if (testResult && operation == Sk51FlashOperation.GetInfo)
            {
                // For example, byte 1 equal to 8 gives a 64-byte page.
                MyCodeInfo.FlashPageSize =ResponseBuffer[1] * 8;          //By default Flash block size / 8
                if (ResponseBuffer[2] != 107 || ResponseBuffer[3] != 0) //Is not Home block
                {
                    // Bytes 2 and 3 give the setting area's block number, so block 2 with a zero
                    // high byte and 64-byte pages starts at byte 128. Byte 4 gives the length in
                    // pages, so 1 page ends the area at byte 191, while 0 uses
                    // Sk51xx_SettingSizeDefault bytes.
                    MyCodeInfo.SettingArea.StartAddr = (ResponseBuffer[3] * MAX_PACKET_LENGTH + ResponseBuffer[2]) * MyCodeInfo.FlashPageSize;
                    if (ResponseBuffer[4] != 0)
                        MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + ResponseBuffer[4] * MyCodeInfo.FlashPageSize - 1;
                    else
                        MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + Sk51xx_SettingSizeDefault - 1;
                }
                else
                    testResult = false;
            }
            return testResult;

        }

        /// <summary>
        /// Sets where the next sequential write lands in the temporary buffer. The echoed pointer
        /// is kept so CmdFwuData can check its chunks against it.
        /// </summary>
        public bool Sk51CmdSetTempBufWriteAddr(byte writeAddress)
        {
            MessageBuffer[0] = SK51CMD_SET_GET_TEMPBUF_WRITE_ADDRESS;
            MessageBuffer[1] = writeAddress;
            MessageBuffer[2] = 0;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);

            if (testResult)
            {
                CurResponse.BlockWriteAddr = ResponseBuffer[1];
            }
            return testResult;


        }

        /// <summary>
        /// The length byte is followed by the data from MessageBuffer[2]. CmdFwuData keeps the
        /// length within FeaturePacketDataLen minus 2 so the data fit in one report. The device's
        /// echo of its advanced write pointer goes to BlockWriteAddr.
        /// </summary>
        public bool Sk51CmdTempBufSequentialWrite(byte length, byte[] buffer, long index)
        {
            MessageBuffer[0] = SK51CMD_TEMPBUF_SEQUENTIAL_WRITE;
            MessageBuffer[1] = length;
            for (int i = 0; i < length; i++)
            {
                MessageBuffer[2 + i] = buffer[index + i];
            }
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            if (testResult)
            {
                CurResponse.BlockWriteAddr = ResponseBuffer[1];
            }
            return testResult;
        }

        /// <summary>
        /// The length comes before the address here, the reverse of the write command. The data
        /// return in ResponseBuffer from index 1, and the caller copies them out before the next
        /// command overwrites the buffer.
        /// </summary>
        public bool Sk51CmdTempBufSequentialRead(byte readAddress, byte length)
        {
            MessageBuffer[0] = SK51CMD_TEMPBUF_SEQUENTIAL_READ;
            MessageBuffer[1] = length;
            MessageBuffer[2] = readAddress;
            bool testResult = Execute(SkCommunicationType.FEATURE_CMD, false);
            return testResult;
        }

        #endregion
    }
}
