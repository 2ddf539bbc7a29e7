/*
 * Runs firmware upgrades over a device link, leaving device lookup and each raw command to
 * subclasses and building the multi-step sequences on top of them. Read and Write move flash in
 * page-aligned pieces, and Write erases before programming. ResetToBootCode and ResetToAppCode
 * switch firmware by sending a command and then re-detecting the device, with up to 20 tries each.
 * The commands share MessageBuffer, ResponseBuffer, CurResponse, CurFwInfo and MyCodeInfo, which
 * later steps read. Read and Write divide and step by MyCodeInfo.FlashPageSize, so it must be
 * positive first.
 */
using System;

using System.Threading;

namespace GenericHid
{
	abstract class SkCommander
	{
		/// <summary>
		/// Also serves as the multiplier 256 when GetDeviceInfo joins two response bytes into a
		/// little-endian 16-bit value.
		/// </summary>
		public const Int32 MAX_PACKET_LENGTH = 256;
		public const Int32 MAX_RESPONSE_TIME = 2000; //ms

		public SkCommunicationProtocol SelectedProtocol;
		public bool myDeviceDetected;

		public Byte[] MessageBuffer;
		public Int32 MessageLength;

		/// <summary>
		/// Write and ResetToAppCode read ResponseBuffer[0] after a command as a status byte, where
		/// nonzero means refused; GetDeviceInfo parses bytes 1 to 6.
		/// </summary>
		public Byte[] ResponseBuffer;
		public Int32 ResponseLength;

		public Byte[] EventBuffer;
		public Int32 EventLength;

		/// <summary>
		/// Step of the data loop in Write; it must be positive or that loop never advances.
		/// </summary>
		public Int32 WriteDataPacketSize;
		public Byte ErrorCode;

		public const Int32 Sk51xx_SettingSizeDefault = 2560;

		public SkCommander()
		{
			MessageBuffer = new Byte[MAX_PACKET_LENGTH];
			ResponseBuffer = new Byte[MAX_PACKET_LENGTH];
			EventBuffer = new Byte[MAX_PACKET_LENGTH];
		}

        public Debugging MyDebugging = new Debugging();
        public SkFwInfo CurFwInfo = new SkFwInfo();
        public SkResponse CurResponse = new SkResponse();
        public SkCodeInfo MyCodeInfo = new SkCodeInfo();

		public abstract bool FindTheHid(bool IsInSearching = false);
		/// <summary>
		/// Only clears the detected flag and cached firmware and code info; the reset loops use
		/// myDeviceDetected to decide whether to send a command before searching again.
		/// </summary>
		public void CloseCommunications()
		{
			myDeviceDetected = false;
            CurFwInfo.Clear();
            MyCodeInfo.Clear();
		}

		public abstract bool GetFlashOpInfo();
		public abstract bool CmdGetDeviceInfo();
		public abstract bool CmdReset(SkResetTo resetTo);

		public abstract bool CmdFwuGetStatus();
		public abstract bool CmdFwuSetReadAddress(Int64 startAddr, Int64 endAddr);
		public abstract bool CmdFwuReadData(ref Int64 length, Byte[] buffer, Int64 index);
		public abstract bool CmdFwuInit();
		public abstract bool CmdFwu_EnableWrite();
		public abstract bool CmdFwuErase(Int64 startAddr, Int64 endAddr);
		public abstract bool CmdFwuSetWriteAddress(Int64 startAddr, Int64 endAddr);
		public abstract bool CmdFwuData(Int64 length, Byte[] buffer, Int64 index);
		public abstract bool CmdFwuDone(bool isSetChecksum = false);
		public abstract bool CmdFwuCalculateChecksum(SkAreaID areaID);
		public abstract bool Execute(SkCommunicationType cmdType = SkCommunicationType.FEATURE_CMD, bool isWaitEvent = false);

		/// <summary>
		/// Reads in chunks of up to eight pages, each one started by an inclusive read-address
		/// range and filled by repeated data reads into a one-page scratch buffer. With a page of
		/// 256 and a length of 3000, the chunks are 2048 and 952 bytes.
		/// </summary>
		public bool Read(Int64 startAddr, Int64 length, Byte[] buffer, Int64 index = 0)
		{
			Common.DisplayResultNextLine("Read");
			bool isOk = true;
			Int64 buf_idx;
			for (Int64 page = 0; isOk && page < length; page += buf_idx)
			{
				Common.DisplayResultSameLine(":");
				Int64 bytesPerTime = System.Math.Min(MyCodeInfo.FlashPageSize << 3, length - page);
				isOk = CmdFwuSetReadAddress(startAddr + page, startAddr + page + bytesPerTime - 1);
				if (isOk == false)
				{
					Common.DisplayResultNextLine("Set address Failed.");
					return false;
				}
				Int64 bytesReceived = 0;
				Byte[] responseBuffer = new Byte[MyCodeInfo.FlashPageSize];
				for (buf_idx = 0; buf_idx < bytesPerTime; buf_idx += bytesReceived)
				{
					// A failed read leaves isOk false, which also ends the outer loop.
					isOk = CmdFwuReadData(ref bytesReceived, responseBuffer, 0);
					if (isOk == false)
					{
						break;
					}
					// Clamps a full reply so no bytes past the requested length are copied, for
					// example 256 received with 100 left copies 100.
					bytesReceived = System.Math.Min(bytesReceived, length - page - buf_idx);
					Array.Copy(responseBuffer, 0, buffer, index, bytesReceived);
					index += bytesReceived;
					// True when this copy crossed a page boundary: index going from 200 to 456
					// with 256-byte pages gives 456 % 256 = 200 < 256, so one dot.
					if (index % MyCodeInfo.FlashPageSize < bytesReceived) Common.DisplayResultSameLine(".");
				}
			}
			if (isOk) Common.DisplayResultSameLine(". Done");
			else Common.DisplayResultNextLine("Read Failed.");
			return isOk;
		}

		/// <summary>
		/// Flash is erased in whole pages, so the range is widened to page bounds and the untouched
		/// bytes in the first and last pages are read back first. With a page of 256, start 300 and
		/// length 100, the aligned range is 256 to 511 and writeLength is 256; the new data lands
		/// at offset 44.
		/// </summary>
		public bool Write(Int64 startAddr, Int64 length, Byte[] buffer, Int64 index = 0)
		{
			if (length <= 0) return false;

			Common.DisplayResultNextLine("Write");
			bool isOk;

			Int64 endAddr = startAddr + length - 1;
			Int64 startAlignedAddr = startAddr / MyCodeInfo.FlashPageSize * MyCodeInfo.FlashPageSize;
			Int64 startLastAddr = startAlignedAddr + MyCodeInfo.FlashPageSize - 1;
			Int64 endAlignedAddr = endAddr / MyCodeInfo.FlashPageSize * MyCodeInfo.FlashPageSize;
			Int64 endLastAddr = endAlignedAddr + MyCodeInfo.FlashPageSize - 1;
			Int64 writeLength = endLastAddr - startAlignedAddr + 1;

			Byte[] writeBuffer = new Byte[writeLength];

			// Covers both an unaligned start and an aligned start whose range ends inside the
			// first page.
			if ((startAlignedAddr != startAddr) || (startLastAddr > endAddr))
			{
				Common.HideDisplay = true;
				isOk = Read(startAlignedAddr, MyCodeInfo.FlashPageSize, writeBuffer, 0);
				Common.HideDisplay = false;
				if (isOk == false) return false;
			}
			// Skipped when the last page is the first page, which the read above already filled.
			if ((endLastAddr != endAddr) && (endAlignedAddr != startAlignedAddr))
			{
				Common.HideDisplay = true;
				// The offset places the last page at the end of writeBuffer.
				isOk = Read(endAlignedAddr, MyCodeInfo.FlashPageSize, writeBuffer, endAlignedAddr - startAlignedAddr);
				Common.HideDisplay = false;
				if (isOk == false) return false;
			}
			Array.Copy(buffer, index, writeBuffer, startAddr - startAlignedAddr, length);

			// A command that succeeds but returns a nonzero status byte is still treated as
			// refusal.
			isOk = CmdFwu_EnableWrite();
			if (isOk == false || ResponseBuffer[0] != 0)
			{
				Common.DisplayResultNextLine("Enable write Failed.");
				return false;
			}

			isOk = CmdFwuErase(startAlignedAddr, endLastAddr);
			if (isOk == false || ResponseBuffer[0] != 0)
			{
				Common.DisplayResultNextLine("Erase Page Failed.");
				return false;
			}
			// Poll every 100 ms until the erase reports opcode zero; there is no retry limit, so a
			// device that keeps answering with a nonzero opcode keeps this loop running. A failed
			// status command fails the write, as the erase is then unconfirmed.
			do
			{
				Thread.Sleep(100);
				isOk = CmdFwuGetStatus();
			} while (isOk && CurResponse.OpCode != 0);
			if (isOk == false)
			{
				Common.DisplayResultNextLine("Erase Page Failed.");
				return false;
			}

			// The write address covers the same aligned range that was erased.
			isOk = CmdFwuSetWriteAddress(startAlignedAddr, endLastAddr);
			if (isOk == false)
			{
				Common.DisplayResultNextLine("Set address Failed.");
				return false;
			}

			for (Int64 idx = 0; idx < writeLength; idx += WriteDataPacketSize)
			{
				isOk = CmdFwuData(WriteDataPacketSize, writeBuffer, idx);
				if (isOk == false)
				{
					break;
				}
				// Prints a dot per page: with 256-byte pages and 64-byte packets, only idx 0, 256,
				// 512 and so on pass this test.
				if (idx % MyCodeInfo.FlashPageSize < WriteDataPacketSize) Common.DisplayResultSameLine(".");
			}
			if (isOk) Common.DisplayResultSameLine(". Done");
			else Common.DisplayResultNextLine("Write Failed.");
			return isOk;
		}

		/// <summary>
		/// The listed shared-boot and setting-only protocols, and USB_EXTENDED with an in-app
		/// upgradable setting area, stay in their current mode and return true; everything else
		/// goes through ResetToBootCode.
		/// </summary>
		public bool ResetToBootCodeForSettingIfNeeded()
		{
			if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY || 
				CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT || 
				CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_SHARED_UPGRADE_BOOT ||
				CurFwInfo.Protocol == SkCommunicationProtocol.SMBUS_SHARED_UPGRADE_BOOT) 
				return true;
			if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_EXTENDED && MyCodeInfo.SettingArea.Features.UpgradeMethod == SkAreaUpgradeMethod.DATA_IN_APP_UPGRADABLE) return true;

			return ResetToBootCode();
		}

		public bool ResetToBootCode()
		{
			bool isOk = true;
			// With no boot-area data on USB_EXTENDED, there is no boot mode to enter.
			if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_EXTENDED && !MyCodeInfo.BootArea.Features.HasData)
			{
				return true;
			}
			if (CurFwInfo.AppType != SkAppType.BootCode)
			{
				Common.DisplayResultNextLine("Reset the Device to Boot Mode.");
				isOk = false;
				// Up to 20 tries of 250 or 500 ms each; the init result is not checked, and
				// success is judged only by finding the device again in BootCode.
				for (Int32 k = 0; k < 20; k++)
				{
					Common.DisplayResultSameLine(".", true);
					if (myDeviceDetected == true)
					{
						CmdFwuInit();
						Thread.Sleep(250);
					}
					Thread.Sleep(250);
					FindTheHid(true);
					if (myDeviceDetected == true && CurFwInfo.AppType == SkAppType.BootCode)
					{
						isOk = true; 
						break;
					}
				}
			}
			return isOk;
		}

		/// <summary>
		/// From boot code, enables write, computes the setting checksum and then the app checksum,
		/// and marks the upgrade done before resetting; from other modes it only resets.
		/// </summary>
		public bool ResetToAppCode(bool isSetChecksum = false)
		{
			bool isOk = true;

			if (CurFwInfo.AppType == SkAppType.BootCode)
			{
				isOk = CmdFwu_EnableWrite();
				if (isOk == false || ResponseBuffer[0] != 0)
				{
					Common.DisplayResultNextLine("Enable write Failed.");
					return false;
				}
				// With isSetChecksum, the verification status is not checked and CmdFwuDone is
				// told to set the checksum.
				if (isSetChecksum == true)
				{
					isOk = CmdFwuCalculateChecksum(SkAreaID.SETTING_AREA_ID);
					if (isOk == false)
					{
						Common.DisplayResultNextLine("Calculate Setting Checksum Failed.");
						return false;
					}
					isOk = CmdFwuCalculateChecksum(SkAreaID.APP_AREA_ID);
					if (isOk == false)
					{
						Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
						return false;
					}
					isOk = CmdFwuDone(true);
				}
				else
				{
					isOk = CmdFwuCalculateChecksum(SkAreaID.SETTING_AREA_ID);
					if (isOk == false)
					{
						Common.DisplayResultNextLine("Calculate Setting Checksum Failed.");
						return false;
					}
					// A zero VerificationStatus after a checksum command means the area did not
					// verify.
					if (CurResponse.VerificationStatus == 0)
					{
						Common.DisplayResultNextLine("Setting checksum verification failed.");
						return false;
					}
					isOk = CmdFwuCalculateChecksum(SkAreaID.APP_AREA_ID);
					if (isOk == false)
					{
						Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
						return false;
					}
					if (CurResponse.VerificationStatus == 0)
					{
						Common.DisplayResultNextLine("AppCode Checksum verification failed.");
						return false;
					}
					isOk = CmdFwuDone();
				}
				if (isOk == false)
				{
					Common.DisplayResultNextLine("Setting signature failed.");
					return false;
				}
			}

			Common.DisplayResultNextLine("Reset the Device.");
			isOk = false;
			// A failed reset command waits and retries without searching; success needs the device
			// back as AppCode or UpgradeCode within 20 tries.
			for (Int32 k = 0; k < 20; k++)
			{
				Common.DisplayResultSameLine(".", true);
				if (myDeviceDetected == true)
				{
					if (CmdReset(SkResetTo.PowerOnReset) == false)
					{
						Thread.Sleep(250);
						continue;
					}
				}
				Thread.Sleep(250);
				FindTheHid(true);
				if (myDeviceDetected == true && (CurFwInfo.AppType == SkAppType.AppCode || CurFwInfo.AppType == SkAppType.UpgradeCode))
				{
					isOk = true;
					break;
				}
			}
			return isOk;
		}

        public string DeviceInfoToString()
        {
			// Version is stored times 100, so 105 prints as 1.05; the part number prints in hex.
			string info = "PartNo = " + CurFwInfo.PartNumber.ToString("X") + ", Version = " + (CurFwInfo.Version / 100.0f).ToString("F") + ", Revision = " + CurFwInfo.Revision.ToString("D");

            switch (CurFwInfo.AppType)
            {
                case SkAppType.BootCode:
					info += ", AppType = BootCode";
                    break;
                case SkAppType.AppCode:
                    info += ", AppType = AppCode";
                    break;
                case SkAppType.UpgradeCode:
                // Any unlisted AppType is reported as UpgradeCode.
                default:
                    info += ", AppType = UpgradeCode";
                    break;
            }

            return info;
        }

        /// <summary>
        /// Uses the cached application info, so it is labeled AppCode whatever mode the device is
        /// in.
        /// </summary>
        public string DeviceAppCodeInfoToString()
        {
			string info = "PartNo = " + MyCodeInfo.AppFwInfo.PartNumber.ToString("X") + ", Version = " + (MyCodeInfo.AppFwInfo.Version / 100.0f).ToString("F") + ", Revision = " + MyCodeInfo.AppFwInfo.Revision.ToString("D");

			info += ", AppType = AppCode";

			return info;
        }

		/// <summary>
		/// Reads each nibble as one decimal digit: 0x0123 gives 123. Nibbles above 9 are not
		/// rejected.
		/// </summary>
		public static Int32 BcdToInt(UInt16 bcd)
		{
			return ((bcd & 0xF000) >> 12) * 1000 + ((bcd & 0xF00) >> 8) * 100 + ((bcd & 0xF0) >> 4) * 10 + (bcd & 0xF);
		}

		public bool GetDeviceInfo()
		{
            bool isOk = CmdGetDeviceInfo();
			if (isOk )
			{
				// The part number is stored before the range check, so a rejected reply still
				// overwrites it.
				CurFwInfo.PartNumber = (UInt16)(ResponseBuffer[2] * MAX_PACKET_LENGTH + ResponseBuffer[1]);
				if (CurFwInfo.PartNumber < 0x1000)
				{
					return false; // error Part No.
				}
				// A high part-number byte of 0x52 selects the long format: BCD version in bytes 3
				// and 4, revision in byte 5, and mode bits in byte 6.
				if (ResponseBuffer[2] == 0x52)
				{
					CurFwInfo.Version = BcdToInt((UInt16)(ResponseBuffer[4] * MAX_PACKET_LENGTH + ResponseBuffer[3]));
					CurFwInfo.Revision = ResponseBuffer[5];
					// Only bits 7 and 0 matter: 0x00 is AppCode, 0x01 is BootCode, and 0x80 or
					// 0x81 is UpgradeCode.
					switch (ResponseBuffer[6] & 0x81)
					{
						case 0x00:
							CurFwInfo.AppType = SkAppType.AppCode;
							break;
						case 0x01:
							CurFwInfo.AppType = SkAppType.BootCode;
							break;
						case 0x80:
						default:
							CurFwInfo.AppType = SkAppType.UpgradeCode;
							break;
					}
				}
				else
				{
					// Short format: raw version and revision bytes, and the mode is always
					// AppCode.
					CurFwInfo.Version = ResponseBuffer[3];
					CurFwInfo.Revision = ResponseBuffer[4];
					CurFwInfo.AppType = SkAppType.AppCode;
				}

				// Stores the parsed info in the slot for the mode just detected, so boot, app and
				// upgrade info can each be kept.
				if (CurFwInfo.AppType == SkAppType.BootCode) MyCodeInfo.BootFwInfo = CurFwInfo;
				else if (CurFwInfo.AppType == SkAppType.AppCode) MyCodeInfo.AppFwInfo = CurFwInfo;
				else MyCodeInfo.UpgradeFwInfo = CurFwInfo;
			}
			return isOk;
		}
	}
}
