/*
 * Drives a device's firmware-upgrade command set through one of two transports: a serial port, or
 * a HID adapter that relays each command inside a feature report. OpenComPort picks the transport
 * and keeps the open port or handle, and FindTheHid then checks the device ID and loads boot and
 * app info. Each Cmd method fills the shared MessageBuffer, MessageLength and expected
 * ResponseLength, calls Execute, and decodes ResponseBuffer into the Response_ fields; slow
 * commands then poll the upgrade status through WaitForDone. Read streams three bytes per request
 * from a start address, and Write reprograms whole flash pages through the device's temp buffer,
 * checking a checksum and retrying. Write needs the page size that GetDeviceInfo loads, and all
 * exchange state lives in instance fields, so one instance carries one command at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace GenericHid
{
    class Ps2Commander
    {
        #region Variables

        /// <summary>
        /// Serial transport: OpenComPort configures and opens it, ExecuteViaComport talks through
        /// it, and CloseCommunications closes it.
        /// </summary>
        public SerialPort comport = new SerialPort();
        /// <summary>
        /// True once OpenComPort has a transport ready, serial or HID. During the HID search it
        /// also ends the loop and decides whether the current handle stays open.
        /// CloseCommunications clears it.
        /// </summary>
        public bool myComPortDeviceDetected = false;
        /// <summary>
        /// Serial port name or HID device path of the device that OpenComPort chose.
        /// </summary>
        public string myComPortDevicePathName;
        /// <summary>
        /// Transport selector: SK6102_PID sends Execute to the serial port, and any other value,
        /// including the initial 0, sends it to HID, where this value also picks the relay command
        /// byte.
        /// </summary>
        public ushort myComPortDevicePID = 0;
        /// <summary>
        /// Set by FindTheHid only after the device ID matched and the info blocks were read. The
        /// report-request methods search again while it is false.
        /// </summary>
        public bool myDeviceDetected;

        // The form to send messages to. Usually the DeviceManagement class's form 
        private IntPtr NotifyForm;

        // A handle for unregistering the notification requests in DeviceManagement
        public IntPtr deviceNotificationHandle;

        // max length of the data bytes
        private int MaxDataLen = 0;

        // command to send to adapter
        public byte[] MessageBuffer = null;
        /// <summary>
        /// Number of leading MessageBuffer bytes that Execute sends. Each Cmd method sets it to a
        /// value from 1 to 4 before calling Execute.
        /// </summary>
        public int MessageLength = 0;

        // adapter's response
        public byte[] ResponseBuffer = null;
        /// <summary>
        /// On entry to Execute, the number of reply bytes expected. ExecuteViaHid overwrites it
        /// with the count the adapter reports, and both transports set it to 0 once they run out of
        /// retries.
        /// </summary>
        public int ResponseLength = 0;
        /// <summary>
        /// Outcome of the last exchange: ERR_OK, a code the adapter returned in HID reply byte 1,
        /// or ERR_TIMEOUT or ERR_NO_FEATURE_SUPPORT set here when polling or setup fails.
        /// </summary>
        private byte ErrorCode = 0;

        public byte[] EventBuffer = null;
        public int EventLength = 0;

        /// <summary>
        /// Destination of the stream read in RequestToGetInputReport.
        /// </summary>
        private byte[] inputReportBuffer;
        /// <summary>
        /// Bytes returned by the last input-report read, including the report ID byte.
        /// </summary>
        private int bytesReadFromInputReport = 0;
        /// <summary>
        /// Written into byte 0 of every feature and output report that is sent, and preset into
        /// byte 0 before each feature read.
        /// </summary>
        private byte ReportID = 0;
        /// <summary>
        /// Sent whole, with ReportID in byte 0, by RequestToSendOutputReport.
        /// </summary>
        private byte[] outputReportBuffer;

        /// <summary>
        /// Stream used by the input and output report methods. CloseCommunications closes it when
        /// it is set.
        /// </summary>
        private FileStream fileStreamDeviceData;
        /// <summary>
        /// Handle of the matched HID. OpenComPort keeps it open and every feature-report exchange
        /// uses it. Handles of devices that do not match are closed during the search.
        /// </summary>
        private SafeFileHandle hidHandle = null;
        private String hidUsage;

        private readonly Debugging MyDebugging = new Debugging();
        public readonly DeviceManagement MyDeviceManagement = new DeviceManagement();
        /// <summary>
        /// Holds DeviceAttributes and Capabilities of the last opened device. ExecuteViaHid sizes
        /// its reports from Capabilities.FeatureReportByteLength.
        /// </summary>
        private readonly Hid MyHid = new Hid();

        /// <summary>
        /// Threshold for byte 1 of a HID reply: a value below it is a finished result code, and a
        /// value at or above it means keep polling. It is also preset into byte 1 before each read.
        /// </summary>
        public const byte ADAPTER_CMD_MIN = 0x80;
        /// <summary>
        /// Sent as byte 4 of every relay report that ExecuteViaHid builds.
        /// </summary>
        public const byte ADAPTER_PS2_WAITING_TIME = 32;

        public const ushort SK6102_PID = 0x6102;      // S6+ series keyboard
        /// <summary>
        /// Single-byte replies that ExecuteViaComport reads after each sent byte: ACK moves to the
        /// next byte, ERROR pauses 50 ms and then moves on, and RESEND or any other value sends the
        /// same byte again.
        /// </summary>
        public const byte PS2_ACK = 0xfa;
        public const byte PS2_RESEND = 0xfe;
        public const byte PS2_ERROR = 0xfc;

        public const ushort SK5210_PID = 0x5210;      // PX put S6 series keyboard
        /// <summary>
        /// Relay command bytes go into HID report byte 1. A device whose PID equals SK5210_PID gets
        /// 0x8b, and every other HID device gets SK5126_CMD_PS2_RELAY.
        /// </summary>
        public const byte SK5210_CMD_PS2_RELAY = 0x8b;
        public const ushort SK5126_PID = 0x5210;      // S60
        public const byte SK5126_CMD_PS2_RELAY = 0x86;

        // commander command
        public const byte CMD_DISABLE = 0xf5;
        public const byte CMD_ENABLE = 0xf4;
        public const byte CMD_GET_DEVICE_ID = 0xe1;

        /// <summary>
        /// Prefix byte that is followed by a second command byte, as CmdReset sends it with
        /// EXTCMD_RESET.
        /// </summary>
        public const byte CMD_EXTENDED = 0xe2;
        /// <summary>
        /// The upgrade opcodes from here down go into MessageBuffer[0] in their matching Cmd
        /// method, followed by that method's parameter bytes.
        /// </summary>
        public const byte CMD_UPGRADE_STATUS = 0xdf;
        public const byte CMD_UPGRADE_ENTER_EXIT_BOOT = 0xde;
        public const byte CMD_UPGRADE_WRITE_TEMP_TO_FLASH = 0xdd;
        public const byte CMD_UPGRADE_CHECKSUM = 0xdc;

        public const byte CMD_UPGRADE_SET_TEMP_INDEX = 0xdb;
        public const byte CMD_UPGRADE_WRITE_DATA = 0xda;
        public const byte CMD_UPGRADE_READ_FLASH_TO_TEMP = 0xd9;
        public const byte CMD_UPGRADE_SET_READ_START_ADDR = 0xd8;
        public const byte CMD_UPGRADE_READ_DATA = 0xd7;

        public const byte CMD_UPGRADE_KEY = 0x3a;

        public const byte EXTCMD_RESET = 0x7f;

        /// <summary>
        /// Bits of the status byte that CmdGetUpgradeStatus reads: bit 7 busy, bit 6 error, bit 5
        /// checksum check failed, bit 4 boot mode. The low nibble is the current operation, and
        /// operations 0xc and 0xd carry a checksum.
        /// </summary>
        public const byte UPGRADE_STATUS_UPGRADE_IN_OP = 0x80;
        public const byte UPGRADE_STATUS_GOT_ERR = 0x40;
        public const byte UPGRADE_STATUS_CHECKSUM_VERIFIED_FAILED = 0x20;
        public const byte UPGRADE_STATUS_IN_BOOT_MODE = 0x10;
        public const byte UPGRADE_STATUS_OP_MASK = 0x0f;

        /// <summary>
        /// The low codes come back from the adapter in HID reply byte 1. ERR_TIMEOUT and
        /// ERR_NO_FEATURE_SUPPORT are also set here when a wait or the setup fails.
        /// </summary>
        public const byte ERR_OK = 0x00;
        public const byte ERR_INVALID_ADDRESS = 0x01;
        public const byte ERR_WRONG_PASSWORD = 0x02;
        public const byte ERR_INVALID_PARAMETER = 0x03;
        public const byte ERR_WRITE_ERROR = 0x04;
        public const byte ERR_READ_ERROR = 0x05;
        public const byte ERR_UNKNOWN_COMMAND = 0x06;
        public const byte ERR_PS2_COMM = 0x07;
        public const byte ERR_FLASH_IN_OPERATION = 0x08;
        public const byte ERR_PS2_BUSY = 0x09;
        public const byte ERR_TASK_IN_PROCESS = 0x0a;
        public const byte ERR_TIMEOUT = 0x30;
        public const byte ERR_NO_FEATURE_SUPPORT = 0x31;

        /// <summary>
        /// Size of MessageBuffer and ResponseBuffer. A HID reply that claims more bytes than this
        /// makes the copy throw, and ExecuteViaHid's handler then returns false.
        /// </summary>
        private const int MAX_PACKET_LENGTH = 8;
        /// <summary>
        /// Milliseconds to wait for a reply on either transport, and the pause CmdGetChecksum takes
        /// before it polls the status.
        /// </summary>
        private const int MAX_RESPONSE_TIME = 100;
        /// <summary>
        /// Size of the block buffer in Write. Only its first three bytes go out with each
        /// CmdWriteData.
        /// </summary>
        private const int BLOCK_SIZE_UNIT = 8;
        /// <summary>
        /// Decoded by CmdGetDeviceId from two little-endian reply bytes and compared by FindTheHid
        /// with Sk7106Info.DEVICE_ID.
        /// </summary>
        public ushort Response_DeviceId;
        /// <summary>
        /// Updated by CmdGetUpgradeStatus only when the operation nibble is 0xc or 0xd, and
        /// otherwise left at its previous value. Write compares it with its own page sum.
        /// </summary>
        public ushort Response_Checksum;
        public bool Response_ChecksumVerifiedFailed;
        /// <summary>
        /// Raw status byte from the last successful CmdGetUpgradeStatus. The boot-mode and busy
        /// bits drive ResetToBootCodeIfNeeded, ResetToAppCode and WaitForDone.
        /// </summary>
        public byte Response_UpgradeStatus;
        /// <summary>
        /// The three data bytes from the last successful CmdReadData. Read copies them out after
        /// each request.
        /// </summary>
        public byte[] Response_ReadData = new byte[3];
        /// <summary>
        /// Filled by GetDeviceInfo. Its FlashPageSize decides how Write splits data into pages.
        /// </summary>
        public Sk7106Info AppInfo = new Sk7106Info();
        /// <summary>
        /// Copies of either the boot or the app fields of AppInfo, chosen by GetDeviceInfo from
        /// CurAppType.
        /// </summary>
        public ushort CurFwPartNo;
        public byte CurFwVersion;
        public byte CurFwRevision;
        /// <summary>
        /// Set by every successful CmdGetUpgradeStatus from the boot-mode status bit.
        /// </summary>
        public byte CurAppType;

        /// <summary>
        /// Values of CurAppType, as CmdGetUpgradeStatus sets them.
        /// </summary>
        public static class AppTypes
        {
            public const byte AppCode = 0;
            public const byte BootCode = 1;
        }

        public ushort Protocol;
		
		#endregion

        /// <summary>
        /// The buffers are allocated once and reused. Each Cmd method clears MessageBuffer, and
        /// each Execute path clears ResponseBuffer before an exchange.
        /// </summary>
        public Ps2Commander()
        {
            // The size of MessageBuffer and ResponseBuffer should be equal to the number of bytes in each.
            MessageBuffer = new Byte[MAX_PACKET_LENGTH];
            ResponseBuffer = new Byte[MAX_PACKET_LENGTH];
        }

        /// <summary>
        /// Tries the serial device first and falls back to searching the HIDs; it returns true once
        /// either transport is open and ready for Execute.
        /// </summary>
        public bool OpenComPort()
        {
            // Releases any earlier port or handle so that the detection flags start false.
            CloseComPort();

            bool success = false;
            // Receives the HID paths. The search loop stops once memberIndex reaches this array's
            // length.
            String[] devicePathName = new String[128];
            String functionName = "";

            Guid hidGuid = System.Guid.Empty;
            int memberIndex = 0;
            bool openNewComPort = false;
            try
            {
                // Looks for serial ports by the two ID strings, and only the first match is tried.
                List<string> comports = Common.ComPortNames("3166", "6102");
                if (comports.Count > 0)
                {
                    // Found
                    try
                    {
                        // The port opens at 9600 baud with 8 data bits, no parity and one stop
                        // bit. Reads and writes time out after 1500 ms.
                        comport.BaudRate = 9600;
                        comport.DataBits = 8;
                        comport.StopBits = StopBits.One;
                        comport.Parity = System.IO.Ports.Parity.None;
                        comport.PortName = comports[0];
                        comport.WriteTimeout = 1500;
                        comport.ReadTimeout = 1500;
                        comport.Open();
                        openNewComPort = true;
                    }
                    catch (Exception)
                    {
                        // can not open comport, look for the HID devices
                        openNewComPort = false;
                    }

                    // Success ends here with the PID set to SK6102_PID, which makes Execute use
                    // ExecuteViaComport. If the open threw, the code goes on to the HID search.
                    if (openNewComPort)
                    {
                        // Open new comport
                        myComPortDeviceDetected = true;
                        myComPortDevicePathName = comports[0];
                        myComPortDevicePID = SK6102_PID;
                        return true;
                    }
                }

                myComPortDeviceDetected = false;

                // This also closes the serial port when its open failed.
                CloseCommunications();

                // Get the device's GUID
                Hid.HidD_GetHidGuid(ref hidGuid);
                functionName = "GetHidGuid";
                Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                Debug.WriteLine("  GUID for system HIDs: " + hidGuid.ToString());

                // Fill an array with the device path names of all attached HIDs
                success = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

                // If there is at least one HID, open a file stream for both reads and writes and get the capabilities
                if (success)
                {
                    // Do the operations on all devices
                    memberIndex = 0;
                    // Walks the paths until one device matches or the array ends, and skips null
                    // entries.
                    do
                    {
                        if (devicePathName[memberIndex] != null)
                        {
                            //Call CreateFile to obtain a handle to the HID
                            string path = devicePathName[memberIndex];

                            // Obtain a handle to the device object.  Test for the keyboard first.
                            hidHandle = FileIO.CreateFile((path), 0, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                            // Access 0 opens the device for attribute and feature-report calls
                            // only. If that fails and the path contains "\kbd" after its first
                            // character, the path is cut before "\kbd" and the open is tried
                            // again.
                            if (hidHandle.IsInvalid)
                            {
                                int kbdIndex = devicePathName[memberIndex].IndexOf(@"\kbd");
                                if (kbdIndex > 0)
                                {
                                    path = devicePathName[memberIndex].Substring(0,kbdIndex);
                                    hidHandle = FileIO.CreateFile((path), 0, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                                }
                            }

                            functionName = "CreateFile";
                            Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                            Debug.WriteLine("  Returned handle: " + hidHandle.ToString());

                            // If the handle is valid, try getting the attributes of the selected device.
                            if (!hidHandle.IsInvalid)
                            {
                                // Set the Size property to the number of bytes in the structure
                                MyHid.DeviceAttributes.Size = System.Runtime.InteropServices.Marshal.SizeOf(MyHid.DeviceAttributes);

                                // HidD_GetAttributes needs Size set first. It supplies the vendor
                                // and product IDs tested below.
                                success = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);
                                if (success)
                                {
                                    Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                    Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size.ToString());
                                    Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID, 16));
                                    Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID, 16));
                                    Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber, 16));

                                    // Get the Capabilities structure for the device
                                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);

                                    // GetHidUsage
                                    hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                                    //device must has one feature report in the range of 7~65 bytes
                                    if ((MyHid.Capabilities.FeatureReportByteLength >= 7 &&
                                        MyHid.Capabilities.FeatureReportByteLength <= 65) &&
                                        ((MyHid.DeviceAttributes.VendorID == 0x3166 && MyHid.DeviceAttributes.ProductID == SK5210_PID)	 ||
                                         (MyHid.DeviceAttributes.VendorID == 0x1C40 && MyHid.DeviceAttributes.ProductID == 0x04d4)
										))
                                    {
                                        // Found device
                                        MaxDataLen = MyHid.Capabilities.FeatureReportByteLength - 1;
                                        // A device is kept when its feature report is 7 to 65
                                        // bytes long and it matches one of the two vendor and
                                        // product pairs. MaxDataLen leaves out the report ID byte,
                                        // so 65 gives 64. Setting this flag keeps the handle open
                                        // and ends the loop.
                                        myComPortDeviceDetected = true;
                                        myComPortDevicePathName = path;
                                        myComPortDevicePID = MyHid.DeviceAttributes.ProductID;
                                    }

                                    // close the file to release HID resource
                                    if (!myComPortDeviceDetected)
                                    {
                                        // A valid handle to a device that did not match is closed
                                        // before the next path.
                                        hidHandle.Close();
                                    }
                                }
                                else
                                {
                                    Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                    myComPortDeviceDetected = false;

                                    // The hidHandle isn't needed anymore.
                                    hidHandle.Close();
                                }
                            } // if (!hidHandle.IsInvalid)	
                        } // if (devicePathName[memberIndex] != null)
                        memberIndex = memberIndex + 1;
                    }
                    while (!((myComPortDeviceDetected == true || memberIndex == devicePathName.Length)));
                } // if (success) 
                // Empties any queued input on the kept handle before the first command goes out.
                if (myComPortDeviceDetected)
                {
                    MyHid.FlushQueue(hidHandle);
                    return myComPortDeviceDetected;
                }
                Common.DisplayResultNextLine("Comport Device is not found.");
                return myComPortDeviceDetected;
            }
            catch (Exception ex)
            {
                // The error is logged and then thrown again, so the caller still sees it.
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// Closes both transports and clears both detection flags by way of CloseCommunications.
        /// </summary>
        public void CloseComPort()
        {
            CloseCommunications();
        }

        /// <summary>
        /// Confirms that the opened transport reaches the expected device and loads its firmware
        /// info.
        /// </summary>
        public bool FindTheHid(bool IsInSearching = false)
        {
            bool Result = false;
            myDeviceDetected = false;
            try
            {
                // Hides intermediate output so that only the final line shows. Every exit path,
                // including the exception path, turns display back on.
                Common.HideDisplay = true;
                // Each step runs only if the one before it succeeded. Any failure, or a device ID
                // other than Sk7106Info.DEVICE_ID, leaves myDeviceDetected false and prints "not
                // found".
                Result = CmdDisable();
                if (Result)
                {
                    Result = CmdGetDeviceId();
                    if (Result)
                    {
                        if (Response_DeviceId == Sk7106Info.DEVICE_ID)
                        {
                            Result = GetDeviceInfo();
                            if (Result)
                            {
                                Common.HideDisplay = false;
                                Common.DisplayResultNextLine(DeviceInfoToString());
                                myDeviceDetected = true;
                            }
                        }
                    }
                }

                Common.HideDisplay = false;
                if (!myDeviceDetected) {
                    Common.DisplayResultNextLine("Device is not found.");
                }
                
                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                Common.HideDisplay = false;
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        public void Init(IntPtr notify)
        {
            NotifyForm = notify;
        }

        /// <summary>
        /// Reads the boot and app info blocks from device memory and then picks which version to
        /// report from the current status.
        /// </summary>
        public bool GetDeviceInfo()
        {
            bool Result = true;
            byte[] Buffer = new byte[Sk7106Info.FLASH_BOOT_INFO_SIZE] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };

            // The nine-element initializer requires FLASH_BOOT_INFO_SIZE to be 9. Read fetches
            // three bytes per request, so this takes three requests.
            Result = Read(Sk7106Info.FLASH_BOOT_INFO_ADDR, Sk7106Info.FLASH_BOOT_INFO_SIZE, Buffer, 0);
            if (!Result)
            {
                Common.DisplayResultNextLine("Get device boot info failed");
                return false;
            }

            // The part number is little-endian, so bytes 0x34 and 0x12 give 0x1234. Bytes 2 to 7
            // fill the version, revision, page size and block fields.
            AppInfo.BootFwPartNo = (ushort)(Buffer[1] * 256 + Buffer[0]);
            AppInfo.BootFwVersion = Buffer[2];
            AppInfo.BootFwRevision = Buffer[3];
            AppInfo.FlashPageSize = Buffer[4];
            AppInfo.AppBlockStart = Buffer[5];
            AppInfo.SettingBlock = Buffer[6];
            AppInfo.SettingLength = Buffer[7];

            // get app code info
            Buffer = new byte[Sk7106Info.FLASH_APP_INFO_SIZE] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            Result = Read(Sk7106Info.FLASH_APP_INFO_ADDR, Sk7106Info.FLASH_APP_INFO_SIZE, Buffer, 0);
            if (!Result)
            {
                Common.DisplayResultNextLine("Get device app info failed");
                return false;
            }
            
            // The app block uses the same layout for its first four bytes.
            AppInfo.AppFwPartNo = (ushort)(Buffer[1] * 256 + Buffer[0]);
            AppInfo.AppFwVersion = Buffer[2];
            AppInfo.AppFwRevision = Buffer[3];
            
            // get device status
            Result = WaitForDone(500);
            if (!Result)
            {
                Common.DisplayResultNextLine("Get device status failed");
                return false;
            }

            // The status polls inside WaitForDone refreshed CurAppType, so the reported part
            // number and version belong to the code that is running now.
            if (CurAppType == AppTypes.AppCode) // app code
            {
                CurFwPartNo = AppInfo.AppFwPartNo;
                CurFwVersion = AppInfo.AppFwVersion;
                CurFwRevision = AppInfo.AppFwRevision;
            }
            else // boot code
            {
                CurFwPartNo = AppInfo.BootFwPartNo;
                CurFwVersion = AppInfo.BootFwVersion;
                CurFwRevision = AppInfo.BootFwRevision;
            }

            return Result;
        }

        /// <summary>
        /// Enters boot mode only when the status shows the device is not already in it. A failed
        /// status poll or a failed switch prints a message and returns false.
        /// </summary>
        public bool ResetToBootCodeIfNeeded()
        {
            bool Result = WaitForDone(500);
            if (!Result)
            {
                Common.DisplayResultNextLine("Communication failed.");
                return false;
            }

            // Bit 4 is clear, which means the application is running.
            if ((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) == 0)
            {
                Result = CmdSetBootMode(true);
                if (!Result)
                {
                    Common.DisplayResultNextLine("Enter boot mode failed.");
                    return false;
                }
            }

            return Result;
        }

        /// <summary>
        /// Mirror of ResetToBootCodeIfNeeded: it leaves boot mode only when the boot-mode bit is
        /// set.
        /// </summary>
        public bool ResetToAppCode(bool IsSetChecksum = false)
        {
            bool Result = WaitForDone(500);
            if (!Result)
            {
                Common.DisplayResultNextLine("Communication failed.");
                return false;
            }

            if ((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) != 0)
            {
                Result = CmdSetBootMode(false);
                if (!Result)
                {
                    Common.DisplayResultNextLine("Exit boot mode failed.");
                    return false;
                }
            }

            return Result;
        }

        /// <summary>
        /// Sets the device's read address once and then relies on successive CmdReadData calls to
        /// return consecutive bytes, three at a time.
        /// </summary>
        public bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            bool Result;

            Common.DisplayResultNextLine("Read");

            long endAddr = startAddr + length;
            Result = CmdSetReadDataStartAddress(startAddr);
            if (!Result)
            {
                Common.DisplayResultNextLine("Read start failed");
                return false;
            }

            // The loop counts addresses, not buffer room. For example, length 10 makes four
            // requests at offsets 0, 3, 6 and 9, and the index checks drop any bytes that fall
            // past the end of buffer.
            while (startAddr < endAddr)
            {
                Common.DisplayResultSameLine(".");
                Result = CmdReadData();
                if (Result)
                {
                    if (index < buffer.Length) buffer[index++] = Response_ReadData[0];
                    if (index < buffer.Length) buffer[index++] = Response_ReadData[1];
                    if (index < buffer.Length) buffer[index++] = Response_ReadData[2];
                    startAddr += 3;
                }
                else
                {
                    Common.DisplayResultNextLine("Read data failed.");
                    return false;
                }
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Writes length bytes from buffer[index] to flash starting at startAddr, one page per
        /// pass, and keeps the other bytes of any partly covered page.
        /// </summary>
        public bool Write(long startAddr, long length, byte[] buffer, long index)
        {

            Common.DisplayResultNextLine("Write");
            long endAddr = startAddr + length;
            bool Result;
            long pageId, pageStartAddr, endAddrInPage;

            // flash page by page
            while (startAddr < endAddr)
            {
                //  align start address with page boundary
                pageId = startAddr / AppInfo.FlashPageSize;
                // Example with FlashPageSize 64, startAddr 70 and length 100: page 1 starts at 64
                // with offset 6 and ends at 128. The next pass covers 128 to 170 because of the
                // cap below. FlashPageSize comes from GetDeviceInfo, and a zero value would make
                // this division throw.
                pageStartAddr = pageId * AppInfo.FlashPageSize;
                long addrInPage = startAddr - pageStartAddr;

                // align end address with page boundary
                endAddrInPage = ((startAddr / AppInfo.FlashPageSize) * AppInfo.FlashPageSize) + AppInfo.FlashPageSize;
                // The last page stops at endAddr, which makes it a partial page whenever the data
                // does not reach the page boundary.
                if (endAddrInPage > endAddr) endAddrInPage = endAddr;

                // prepare data buffer that will be write into one flash page
                byte[] pageBuf = new byte[AppInfo.FlashPageSize];
                // Partial pages are read first and then patched, so the untouched bytes are
                // written back unchanged. Only a page-aligned start with at least a full page
                // remaining takes the direct copy.
                if ((endAddrInPage - startAddr) < AppInfo.FlashPageSize)
                {
                    // read page data if write address is NOT align with page boundary
                    Common.HideDisplay = true;
                    // The inner Read runs with display hidden so that its progress dots do not mix
                    // with the write markers.
                    Result = Read(pageStartAddr, AppInfo.FlashPageSize, pageBuf, 0);
                    Common.HideDisplay = false;
                    if (!Result)
                    {
                        Common.DisplayResultNextLine("Read partial page data failed.");
                        return false;
                    }
                    // In the example above, 58 bytes from buffer[index] go to pageBuf offset 6,
                    // and offsets 0 to 5 keep the bytes just read.
                    Array.Copy(buffer, index, pageBuf, (addrInPage), (endAddrInPage - startAddr));
                }
                else
                {
                    // copy date into page buffer if write address is align with page boundary
                    Array.Copy(buffer, index, pageBuf, 0, AppInfo.FlashPageSize);
                }

                // retry if write data failed
                int retry;
                // Stage that failed on the last attempt: 4 set temp index, 1 data upload, 2
                // temp-to-flash, 3 checksum. The next attempt prints this digit instead of "*".
                int failedAt = 0;
                // Each of up to five attempts repeats the whole page upload, from setting the temp
                // index onward.
                for (retry = 0; retry < 5; retry++)
                {
                    Debug.WriteLine("Write flash page " + pageId);
                    if (failedAt == 0) Common.DisplayResultSameLine("*");
                    else
                    {
                        Common.DisplayResultSameLine(failedAt.ToString());
                    }
                    failedAt = 0;

                    // set temp page id 0 as buffer
                    Result = CmdSetTempIndex(0);
                    if (!Result)
                    {
                        failedAt = 4;
                        Debug.WriteLine("Set write index failed.");
                        continue;
                    }

                    // transfer data into temp buffer 
                    byte[] blockBuf = new byte[BLOCK_SIZE_UNIT];
                    int dataIdx;
                    // Three bytes go out per CmdWriteData. A 64-byte page takes 22 calls, and the
                    // last carries one data byte followed by two zeros left by Array.Clear.
                    for (dataIdx = 0; dataIdx < AppInfo.FlashPageSize;)
                    {
                        Array.Clear(blockBuf, 0, blockBuf.Length);
                        if (dataIdx < AppInfo.FlashPageSize)
                            blockBuf[0] = pageBuf[dataIdx];
                        dataIdx++;
                        if (dataIdx < AppInfo.FlashPageSize)
                            blockBuf[1] = pageBuf[dataIdx];
                        dataIdx++;
                        if (dataIdx < AppInfo.FlashPageSize)
                            blockBuf[2] = pageBuf[dataIdx];
                        dataIdx++;

                        Result = CmdWriteData(blockBuf);
                        if (!Result)
                        {
                            failedAt = 1;
                            break;
                        }
                    }

                    if (failedAt != 0)
                    {
                        Debug.WriteLine("Write data failed.");
                        continue;
                    }

                    // transfer temp buffer into flash
                    Result = CmdWriteTempToFlash((byte)(pageId));
                    // CmdWriteTempToFlash waits through WaitForDone, and those status polls are
                    // what refresh Response_Checksum for the comparison below. The page id is cast
                    // to a byte, so page 256 is sent as 0.
                    if (!Result)
                    {
                        failedAt = 2;
                        Debug.WriteLine("Write flash page failed.");
                        continue;
                    }

                    //  cross check checksum
                    ushort checksum = 0;
                    // The 16-bit sum wraps past 65535. For example, 64 bytes of 0xFF sum to
                    // 0x3FC0.
                    for (dataIdx = 0; dataIdx < AppInfo.FlashPageSize; dataIdx++)
                    {
                        checksum += pageBuf[dataIdx];
                    }

                    if (!(Response_Checksum == checksum))
                    {
                        failedAt = 3;
                        Debug.WriteLine("Write flash page checksum failed. calculated checksum = " + checksum.ToString("X") + " response checksum = " + Response_Checksum.ToString("X"));
                        continue;
                    }

                    break;
                } // for (retry = 0; retry < 5; retry++)
                // After five failed attempts the whole write stops, and any pages already written
                // stay as they are.
                if (retry >= 5)
                {
                    Common.DisplayResultSameLine(". Failed");
                    return false;
                }

                // stage1 : download data to temp page
                // stage2 : save data to flash
                // stage3 : check sum

                index = index + (endAddrInPage - startAddr);
                // index advances by the bytes this page consumed, so the next pass continues in
                // the source buffer where this one stopped.
                startAddr = endAddrInPage;
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Polls the upgrade status until the busy bit clears or the time limit passes.
        /// </summary>
        public bool WaitForDone(int timeoutInMs)
        {
            bool Result;
            DateTime t1 = DateTime.Now;
            Debug.WriteLine("Start:" + t1.ToString("ss.fff"));
            // The do-while form sends at least one status request, even with a zero limit.
            do
            {
                Result = CmdGetUpgradeStatus();
                if (Result)
                {
                    if ((Response_UpgradeStatus & UPGRADE_STATUS_UPGRADE_IN_OP) == 0)
                    {
                        Debug.WriteLine("End OK:" + DateTime.Now.ToString("ss.fff"));
                        return true;
                    }
                }

                // With 50 ms between polls, a 500 ms limit gives about ten polls, fewer when each
                // request itself takes time.
                System.Threading.Thread.Sleep(50);
            } while (((DateTime.Now - t1).TotalMilliseconds) < timeoutInMs);

            Debug.WriteLine("Timeout End:" + DateTime.Now.ToString("ss.fff"));
            // After the time limit, the result is whether the last status request went through,
            // even if the busy bit was still set then.
            return Result;
        }

        /// <summary>
        /// Every Cmd method follows this pattern: clear MessageBuffer, put the opcode and
        /// parameters in, set the send and expected reply lengths, call Execute, and decode the
        /// reply only on success.
        /// </summary>
        public bool CmdDisable()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_DISABLE;
            MessageLength = 1;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdEnable()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_ENABLE;
            MessageLength = 1;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdGetDeviceId()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_GET_DEVICE_ID;
            MessageLength = 1;
            ResponseLength = 2;
            bool result = Execute();
            if (result)
                Response_DeviceId = (ushort)((ResponseBuffer[1] << 8) + ResponseBuffer[0]);
            return result;
        }

        public bool CmdReset()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_EXTENDED;
            MessageBuffer[1] = EXTCMD_RESET;
            MessageLength = 2;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdGetUpgradeStatus()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_STATUS;
            MessageLength = 1;
            // The three reply bytes are the status, then the checksum low byte and high byte.
            ResponseLength = 3;
            bool result = Execute();
            if (result)
            {
                Response_UpgradeStatus = ResponseBuffer[0];
                CurAppType = AppTypes.AppCode;
                if ((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) != 0)
                    CurAppType = AppTypes.BootCode;

                // Example: status 0x1C has the boot-mode bit set and operation 0xC, so the
                // checksum is taken from reply bytes 1 and 2.
                if (
                    ((Response_UpgradeStatus & UPGRADE_STATUS_OP_MASK) == 0xc) ||
                    ((Response_UpgradeStatus & UPGRADE_STATUS_OP_MASK) == 0xd)
                    )
                {
                    Response_Checksum = (ushort)((ResponseBuffer[2] * 256) + ResponseBuffer[1]);
                    Response_ChecksumVerifiedFailed = ((Response_UpgradeStatus & UPGRADE_STATUS_CHECKSUM_VERIFIED_FAILED) != 0);
                }
            }
            return result;
        }

        public bool CmdSetBootMode(bool enter)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_ENTER_EXIT_BOOT;
            MessageBuffer[1] = (byte)(enter ? 1 : 0);
            MessageLength = 2;
            ResponseLength = 0;
            bool result = Execute();
            if (result)
            {
                // After the command is accepted, the device gets 200 ms to enter boot mode or 500
                // ms to leave it, then up to 1500 ms of status polling.
                if (enter)
                    System.Threading.Thread.Sleep(200);
                else
                    System.Threading.Thread.Sleep(500);
                result = WaitForDone(1500);
            }
            return result;
        }

        public bool CmdWriteTempToFlash(int block_id)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_WRITE_TEMP_TO_FLASH;
            MessageBuffer[1] = (byte)block_id; // block_id
            MessageLength = 2;
            ResponseLength = 0;
            bool result = Execute();
            if (result)
            {
                // The pause and status poll give the flash write time to finish and load the page
                // checksum into Response_Checksum.
                System.Threading.Thread.Sleep(200);
                result = WaitForDone(500);
            }
            return result;
        }

        /// <summary>
        /// No reply bytes are requested here. The checksum arrives through the status polls in
        /// WaitForDone, provided the operation nibble is 0xc or 0xd.
        /// </summary>
        public bool CmdGetChecksum(byte area, byte block_id)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_CHECKSUM;
            MessageBuffer[1] = area; // area
            MessageBuffer[2] = block_id; // block_id
            MessageLength = 3;
            ResponseLength = 0;
            bool result = Execute();
            if (result)
            {
                System.Threading.Thread.Sleep(MAX_RESPONSE_TIME);
                result = WaitForDone(500);
            }
            return result;
        }

        public bool CmdSetTempIndex(int index)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_SET_TEMP_INDEX;
            MessageBuffer[1] = (byte)(index);
            MessageLength = 2;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        /// <summary>
        /// Sends only the first three bytes of dataBuffer, so it needs at least three elements.
        /// </summary>
        public bool CmdWriteData(byte[] dataBuffer)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_WRITE_DATA;
            MessageBuffer[1] = dataBuffer[0];
            MessageBuffer[2] = dataBuffer[1];
            MessageBuffer[3] = dataBuffer[2];
            MessageLength = 4;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdReadFlashToTemp(int block_id)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);

            MessageBuffer[0] = CMD_UPGRADE_READ_FLASH_TO_TEMP;
            MessageBuffer[1] = (byte)(block_id);
            MessageLength = 2;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdSetReadDataStartAddress(long addr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_SET_READ_START_ADDR;
            // Only 16 address bits are sent, little-endian. For example, 0x12345 goes out as 0x45
            // and 0x23, and the higher bits are dropped.
            MessageBuffer[1] = (byte)(addr & 0xff);
            MessageBuffer[2] = (byte)((addr & 0xff00) >> 8);
            MessageLength = 3;
            ResponseLength = 0;
            bool result = Execute();
            return result;
        }

        public bool CmdReadData()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_READ_DATA;
            MessageLength = 1;
            ResponseLength = 3;
            bool result = Execute();
            if (result)
            {
                Response_ReadData[0] = ResponseBuffer[0];
                Response_ReadData[1] = ResponseBuffer[1];
                Response_ReadData[2] = ResponseBuffer[2];
            }
            return result;
        }

        /// <summary>
        /// Routes the prepared message by PID. Only SK6102_PID uses the serial port.
        /// </summary>
        public bool Execute()
        {
            if (myComPortDevicePID == SK6102_PID)
                return ExecuteViaComport();
            else
                return ExecuteViaHid();
        }

        /// <summary>
        /// Checks the received count every millisecond until enough bytes arrive or the time limit
        /// passes.
        /// </summary>
        public bool WaitForBytes(int numberOfBytes, int timeoutInMs)
        {
            DateTime t1 = DateTime.Now;
            while (((DateTime.Now - t1).TotalMilliseconds) < timeoutInMs &&
                    comport.BytesToRead < numberOfBytes)
            {
                System.Threading.Thread.Sleep(1);
            }
            // Asking for 0 bytes returns true at once.
            return comport.BytesToRead >= numberOfBytes;
        }

        /// <summary>
        /// Sends MessageBuffer one byte at a time with a handshake per byte, then collects
        /// ResponseLength reply bytes, repeating the whole exchange up to five times when the reply
        /// is late.
        /// </summary>
        public bool ExecuteViaComport()
        {
            bool result = false;
            int retry = 0;
            int i;
            while (retry < 5)
            {
                try
                {
                    ErrorCode = ERR_OK;
                    // Stale bytes from an earlier exchange would otherwise be read as this
                    // command's handshake or reply.
                    comport.DiscardInBuffer();
                    comport.DiscardOutBuffer();
                    Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);

                    for (i = 0; i < MessageLength; i++)
                    {
                        comport.Write(MessageBuffer, i, 1);
                        result = WaitForBytes(1, 50);
                        if (!result)
                        {
                            // A missing handshake byte only adds a pause, and the next byte is
                            // still sent.
                            ErrorCode = ERR_TIMEOUT;
                            System.Threading.Thread.Sleep(50);
                        }
                        else
                        {
                            int r = comport.ReadByte();
                            switch (r)
                            {
                                case PS2_ACK:
                                    break;
                                case PS2_ERROR:
                                    System.Threading.Thread.Sleep(50);
                                    break;
                                case PS2_RESEND:
                                default:
                                    // Decrementing i makes the loop send the same byte again.
                                    i--;
                                    break;
                            }
                        }
                    }
                    // Commands that expect no reply pass this check at once.
                    result = WaitForBytes(ResponseLength, MAX_RESPONSE_TIME);
                    if (!result)
                    {
                        ErrorCode = ERR_TIMEOUT;
                        System.Threading.Thread.Sleep(50);
                        // Only a late reply triggers a retry, and the retry resends the whole
                        // message.
                        retry++;
                        continue;
                    }
                    
                    comport.Read(ResponseBuffer, 0, ResponseLength);
					return true;
                }
                catch (Exception ex)
                {
                    // Any exception ends the exchange with false, without retrying.
                    Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                    return false;
                }
            }// while ((retry < 5)
            ResponseLength = 0;
            return false;
        }

        /// <summary>
        /// Wraps MessageBuffer in a relay feature report, sends it, and polls feature reads until
        /// the adapter posts a result code. Failed exchanges are retried up to five times.
        /// </summary>
        public bool ExecuteViaHid()
        {
            byte[] inBuffer = null;
            byte[] outBuffer = null;
            bool success = false;
            DateTime t1;
            int retry = 0;
            while (retry < 5)
            {
                try
                {
                    ErrorCode = ERR_OK;
                    Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);

                    // A device without feature reports closes the transports and fails without
                    // retrying.
                    if (MyHid.Capabilities.FeatureReportByteLength <= 0)
                    {
                        CloseCommunications();
                        ErrorCode = ERR_NO_FEATURE_SUPPORT;
                        return false;
                    }

                    // We need max length even send out less bytes command
                    outBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                    // Both reports use the full feature length, which must hold 5 + MessageLength
                    // bytes, or the copy below throws and the handler returns false.
                    inBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];

                    /////////////////////////////////////////////
                    // Create buffer to send to the adaptor.
                    /////////////////////////////////////////////

                    for (var l = 0; l < outBuffer.Length; ++l)
                    {
                        outBuffer[l] = 0;
                        inBuffer[l] = 0;
                    }

                    // Example: CmdWriteData to a device other than the SK5210 PID builds 0x00,
                    // 0x86, 4, 0, 32, 0xda, d0, d1, d2, which needs a feature report of at least
                    // nine bytes.
                    outBuffer[0] = ReportID;    // Set ReportID
                    if (myComPortDevicePID == SK5210_PID)
                        outBuffer[1] = SK5210_CMD_PS2_RELAY;
                    else
                        outBuffer[1] = SK5126_CMD_PS2_RELAY;
                    outBuffer[2] = (byte)MessageLength;
                    outBuffer[3] = (byte)ResponseLength;
                    outBuffer[4] = ADAPTER_PS2_WAITING_TIME;

                    // Move bytes from MessageBuffer to dataOut
                    for (int i = 0; i < MessageLength; i++)
                        outBuffer[5 + i] = MessageBuffer[i];

                    /////////////////////////////////////////////
                    //Clear buffer before send command
                    /////////////////////////////////////////////
                    MyHid.FlushQueue(hidHandle);

                    // Two sends are tried before a retry is counted. The continue skips the
                    // increment at the bottom of the loop.
                    success = MyHid.SendFeatureReport(hidHandle, outBuffer);
                    if (!success)
                    {
                        success = MyHid.SendFeatureReport(hidHandle, outBuffer);
                        if (!success)
                        {
                            ErrorCode = ERR_TIMEOUT;
                            retry++;
                            continue;
                        }
                    }

                    // A short pause lets the adapter start the relay before the first read.
                    System.Threading.Thread.Sleep(15);
                    /////////////////////////////////////////////
                    // Retrieve the response from the HID in the next
                    // 100 ms
                    /////////////////////////////////////////////
                    t1 = DateTime.Now;
                    // Reads are repeated for up to MAX_RESPONSE_TIME ms after the first wait, with
                    // 15 ms between reads that are not finished.
                    while (((DateTime.Now - t1).TotalMilliseconds) < MAX_RESPONSE_TIME)
                    {
                        // Byte 1 is preset to the threshold before each read.
                        inBuffer[0] = ReportID;
                        inBuffer[1] = ADAPTER_CMD_MIN;

                        success = MyHid.GetFeatureReport(hidHandle, ref inBuffer);
                        if (!success)
                        {
                            ErrorCode = ERR_TIMEOUT;
                            System.Threading.Thread.Sleep(15);
                            continue;
                        }

                        // A value below ADAPTER_CMD_MIN is a final result code, and a value at or
                        // above it means the relay is still running.
                        if (inBuffer[1] < ADAPTER_CMD_MIN) // success
                        {
                            ErrorCode = inBuffer[1];
                            if (ErrorCode == ERR_OK) // success
                            {
                                // The adapter's own count replaces the expected length. The reply
                                // data starts at report byte 3.
                                ResponseLength = inBuffer[2];
                                for (var i = 0; i < inBuffer[2]; i++)
                                {
                                    ResponseBuffer[i] = inBuffer[i + 3];
                                }
                            }
                            break;
                        }
                        else
                        {
                            ErrorCode = ERR_TIMEOUT;
                            System.Threading.Thread.Sleep(15);
                        }
                    }
                    // Failures and retried exchanges dump both reports to the debug output.
                    if ((ErrorCode != ERR_OK) || (retry > 0))
                    {
                        Debug.WriteLine("try counter: " + retry.ToString() + "ErrorCode: " + ErrorCode.ToString("X"));
                        Debug.WriteLine(Common.ByteArrayToString(outBuffer));
                        Debug.WriteLine(Common.ByteArrayToString(inBuffer));
                    }

                    // keyboard command done
                    if (ErrorCode == ERR_OK)
                        return true;

                    // get status command b4 enter boot code, ignore error
                    if (MessageBuffer[0] == CMD_UPGRADE_STATUS)
                        return (ErrorCode == ERR_OK);
                    // A failed status command returns at once, because WaitForDone repeats it in
                    // its own loop. Other commands pause 50 ms and retry.
                    System.Threading.Thread.Sleep(50);
                }
                catch (Exception ex)
                {
                    // Any exception ends the exchange with false, without retrying.
                    Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                    return false;
                }
                retry++;
            }//while ((retry < 5))
            ResponseLength = 0;
            return false;
        }

        /// <summary>
        /// Releases the serial port, the stream and the HID handle, and clears both detection
        /// flags, so the next use must open and detect again.
        /// </summary>
        public void CloseCommunications()
        {
            try
            {
                // If Close throws, the port is disposed instead.
                comport.Close();
            }
            catch
            {
                comport.Dispose();
            }

            if (fileStreamDeviceData != null)
            {
                fileStreamDeviceData.Close();
            }

            if ((hidHandle != null) && (!hidHandle.IsInvalid))
            {
                hidHandle.Close();
            }
            myComPortDeviceDetected = false;
            myDeviceDetected = false;
        }

        /// <summary>
        /// Version fields print in hex without a prefix and the revision in decimal. For example,
        /// part 0x1234, version 0x12 and revision 3 give "PartNo = 1234, Version = 12, Revision =
        /// 3, AppType = AppCode".
        /// </summary>
        public string DeviceInfoToString()
        {
            string info = "PartNo = " + CurFwPartNo.ToString("X") + ", " +
                          "Version = " + CurFwVersion.ToString("X") + ", "  +
                          "Revision = " + CurFwRevision.ToString("D");
            if (CurAppType == AppTypes.BootCode)
            {
                info += ", AppType = BootCode";
            }
            else
            {
                info += ", AppType = AppCode";
            }
            return info;
        }

        /// <summary>
        /// Same format as DeviceInfoToString, but always built from the app info block.
        /// </summary>
        public string DeviceAppCodeInfoToString()
        {
            string info = "PartNo = " + AppInfo.AppFwPartNo.ToString("X") + ", " +
                          "Version = " + AppInfo.AppFwVersion.ToString("X") + ", " +
                          "Revision = " + AppInfo.AppFwRevision.ToString("D");
            info += ", AppType = AppCode";
            return info;
        }

        /// <summary>
        /// Reads four BCD digits, so 0x1234 gives 1234. Nibbles above 9 are not rejected: 0x00AF
        /// gives 10 × 10 + 15 = 115.
        /// </summary>
        public static int BcdToInt(ushort bcd)
        {
            return (((bcd >> 12) & 0xf) * 1000 + ((bcd >> 8) & 0xf) * 100 +
                                    ((bcd >> 4) & 0xf) * 10 + (bcd & 0xf));
        }

        /// <summary>
        /// Reads one input report through the stream, running the detection sequence first if no
        /// device has been detected.
        /// </summary>
        public void RequestToGetInputReport()
        {
            // Use a FileStream object to read a HID's Input report

            try
            {
                bool success = false;

                // If the device hasn't been detected, was removed, or timed out on a previous attempt to access it,
                // look for the device.
                if (!myDeviceDetected)
                {
                    // FindTheHid sends commands over the open transport and prints its own result
                    // line.
                    myDeviceDetected = FindTheHid(false);
                }

                // If the device was detected, 

                if (myDeviceDetected)
                {
                    // If the device has an InputReport, get one
                    if (!hidHandle.IsInvalid)
                    {
                        if (MyHid.Capabilities.InputReportByteLength > 0)
                        {
                            // Read an Input report from the device using the file stream. 
                            // The number of bytes read (including the first byte, which contains the report ID) 
                            // is placed in BytesRead.
                            bytesReadFromInputReport = 0;
                            // The read fills inputReportBuffer from offset 0, and byte 0 holds the
                            // report ID.
                            bytesReadFromInputReport = fileStreamDeviceData.Read(inputReportBuffer, 0, inputReportBuffer.Length);

                            if (bytesReadFromInputReport > 0)
                            {
                                success = true;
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

                    // Limitation of the ReadFile() method:
                    // If the device doesn't have an Input report, ReadFile hangs until you 
                    // unplug the device or time-out. For a way to avoid this problem, look up 
                    // asynchronous reads in the documentation of .NET framework class FileStream.

                    if (success)
                    {
                        Debug.Print(inputReportBuffer.ToString());
                    }
                    else
                    {
                        // A failed read closes the transports and clears the flags, so the next
                        // call detects the device again.
                        CloseCommunications();
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - no data to be read");
                    }
                } // myDeviceDetected
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// Writes outputReportBuffer to the device through the stream, running detection first if
        /// no device has been detected.
        /// </summary>
        private void RequestToSendOutputReport()
        {
            //	Use a FileStream object to write an Output report to a device. 

            try
            {
                // If the device hasn't been detected, was removed, or timed out on a previous attempt 
                // to access it, look for the device.
                if (!myDeviceDetected)
                {
                    myDeviceDetected = FindTheHid(false);
                }

                if (!hidHandle.IsInvalid)
                {
                    if (MyHid.Capabilities.OutputReportByteLength > 0)
                    {
                        // Set the first byte to 0 to use interrupt report
                        outputReportBuffer[0] = ReportID;
                        // The first byte is the report ID

                        Debug.Print("interrupt");
                        // Write an Output report
                        fileStreamDeviceData.Write(outputReportBuffer, 0, outputReportBuffer.Length);
                    }
                }
                else
                {
                    // This message is printed when the handle is invalid.
                    Common.DisplayResultNextLine("The HID doesn't have an Output report.");
                }
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }
    }
}
