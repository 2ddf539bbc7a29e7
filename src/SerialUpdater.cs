/*
 * Loads code, upgrade, manufacturer and matrix images from disk, writes them into a device's flash
 * areas through a protocol-specific commander, then reads those areas back to compare them or save
 * them. SetSettings chooses the commander and SetFiles stores the file names; both must run before
 * the other methods, because every device call goes through Commander. Load fills the Loaded*
 * buffers, Program writes them and then calls Verify, Verify calls Read to fill the Read* buffers,
 * and Save writes the Read* buffers to disk. Every area address, size and offset comes from
 * Commander.MyCodeInfo.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace GenericHid
{
    class SerialUpdater
    {
        /// <summary>
        /// Stored as given; this class never reads it back.
        /// </summary>
        public String ComPortName;
        /// <summary>
        /// Also copied into the selected commander by SetSettings, so it must be set through that
        /// method for the device to see it.
        /// </summary>
        public Byte I2cSlaveAddress;
        /// <summary>
        /// Decides which commander instance becomes Commander.
        /// </summary>
        public SkCommunicationProtocol Protocol;

        /// <summary>
        /// An empty string means "not set" to Load, Program and Verify; they test for exactly "",
        /// so a name of only spaces is treated as set.
        /// </summary>
        public String CodeFileName = null;
        /// <summary>
        /// Used as the key to decrypt both the code file and the upgrade file.
        /// </summary>
        public String CodeFilePassword = null;
        public String UpgradeFileName = null;
        public String MatrixDataFileName = null;
        public String MfrDataFileName = null;

        /// <summary>
        /// Each Loaded*Size is a byte count and each Loaded*Checksum is the CalculateChecksum sum
        /// of those bytes; a size of 0 marks the image as absent.
        /// </summary>
        public Int64 LoadedCodeSize;
        public Int64 LoadedCodeChecksum;
        public Int64 LoadedUpgradeSize;
        public Int64 LoadedUpgradeChecksum;
        public Int64 LoadedMfrDataSize;
        public Int64 LoadedMfrDataChecksum;
        public Int64 LoadedMatrixDataSize;
        public Int64 LoadedMatrixDataChecksum;
        /// <summary>
        /// Read*Size and Read*Checksum describe what the last Read call fetched from the device;
        /// Verify and Save use these values.
        /// </summary>
        public Int64 ReadCodeSize;
        public Int64 ReadCodeChecksum;
        public Int64 ReadUpgradeSize;
        public Int64 ReadUpgradeChecksum;
        public Int64 ReadMfrDataSize;
        public Int64 ReadMfrDataChecksum;
        public Int64 ReadMatrixDataSize;
        public Int64 ReadMatrixDataChecksum;

        /// <summary>
        /// Neither field is used by the methods of this class.
        /// </summary>
        public Int64 LoadedCombinedDataSize;
        public Int64 LoadedCombinedDataChecksum;

        /// <summary>
        /// Start as 64 KB zeroed arrays. Load replaces the code and upgrade arrays with the
        /// decrypted result, so their length then equals the decrypted size, while the mfr and
        /// matrix arrays keep their 0x10000 length.
        /// </summary>
        public Byte[] LoadedCodeBuffer = new Byte[0x10000];
        public Byte[] LoadedUpgradeBuffer = new Byte[0x10000];
        public Byte[] LoadedMfrDataBuffer = new Byte[0x10000];
        public Byte[] LoadedMatrixDataBuffer = new Byte[0x10000];
        /// <summary>
        /// Read into by Read at offset 0; they keep their fixed 0x10000 length and are cleared at
        /// the start of each Read.
        /// </summary>
        public Byte[] ReadCodeBuffer = new Byte[0x10000];
        public Byte[] ReadUpgradeBuffer = new Byte[0x10000];
        public Byte[] ReadMfrDataBuffer = new Byte[0x10000];
        public Byte[] ReadMatrixDataBuffer = new Byte[0x10000];
        /// <summary>
        /// Neither this buffer nor its size and checksum fields are read anywhere in this class.
        /// </summary>
        public Byte[] LoadedCombinedDataBuffer = new Byte[0x10000];

        /// <summary>
        /// Both commanders are created up front; SetSettings only points Commander at one of them,
        /// so each keeps its own state across protocol switches.
        /// </summary>
        public SmbusCommander SCommander = new SmbusCommander();
        public HidOverI2cCommander HCommander = new HidOverI2cCommander();

        /// <summary>
        /// Static, so it is shared by every instance; it counts Program calls that get past the
        /// empty-buffer check.
        /// </summary>
        public static int ProgramCounter = 0;

        /// <summary>
        /// The active commander used for every device call; it stays null until SetSettings selects
        /// an SMBus or HID-over-I2C boot protocol.
        /// </summary>
        public SerialCommander Commander;

        /// <summary>
        /// Starts with no loaded images, so AreFilesSelected returns false until Load succeeds.
        /// </summary>
        public SerialUpdater()
        {
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedUpgradeBuffer, 0, LoadedUpgradeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);
            LoadedCodeSize = 0;
            LoadedUpgradeSize = 0;
            LoadedMfrDataSize = 0;
            LoadedMatrixDataSize = 0;

            // Because the counter is static, building a new updater also resets the count seen by
            // all other instances.
            ProgramCounter = 0;
        }

        /// <summary>
        /// Binds the port, slave address and protocol together and pushes the slave address into
        /// the chosen commander.
        /// </summary>
        public void SetSettings(String portName, Byte i2cSlaveAddress, SkCommunicationProtocol protocol)
        {
            ComPortName = portName;
            I2cSlaveAddress = i2cSlaveAddress;
            Protocol = protocol;
            // Only the two boot protocols pick a commander; any other value leaves Commander as it
            // was, so on a first call with another value Commander is still null when the next
            // line runs.
            switch (Protocol)
            {
                case SkCommunicationProtocol.SMBUS_BOOT:
                    Commander = SCommander;
                    break;
                case SkCommunicationProtocol.HID_OVER_I2C_BOOT:
                    Commander = HCommander;
                    break;
            }
            // Set after the switch, so the commander that was just selected gets the address; the
            // commander that was not selected keeps its old value.
            Commander.I2cSlaveAddress = i2cSlaveAddress;
        }

        /// <summary>
        /// Echoes each name to the display and stores it. The strings must not be null, since Trim
        /// is called on each, and the method always returns true.
        /// </summary>
        public Boolean SetFiles(String codeFileName, String upgradeFileName, String codeFilePassword, String mfrDataFileName, String matrixDataFileName)
        {
            Boolean myReturn = true;
            // Whitespace-only names display as N/A, but they are stored untrimmed below, so a name
            // like " " still counts as set in Load.
            if (codeFileName.Trim() == "")
            {
                Common.DisplayResultNextLine("Set Code File: N/A");
            }
            else
            {
                Common.DisplayResultNextLine("Set Code File: " + codeFileName);
            }
            if (upgradeFileName.Trim() == "")
            {
                Common.DisplayResultNextLine("Set Upgrade File: N/A");
            }
            else
            {
                Common.DisplayResultNextLine("Set Upgrade File: " + upgradeFileName);
            }
            if (mfrDataFileName.Trim() == "")
            {
                Common.DisplayResultNextLine("Set Manufacturer Data File: N/A");
            }
            else
            {
                Common.DisplayResultNextLine("Set Manufacturer Data File: " + mfrDataFileName);
            }
            if (matrixDataFileName.Trim() == "")
            {
                Common.DisplayResultNextLine("Set Matrix Data File: N/A");
            }
            else
            {
                Common.DisplayResultNextLine("Set Matrix Data File: " + matrixDataFileName);
            }
            // The display step and the storing step are separate, so the stored names are exactly
            // what the caller passed.
            CodeFileName = codeFileName;
            CodeFilePassword = codeFilePassword;
            UpgradeFileName = upgradeFileName;
            MfrDataFileName = mfrDataFileName;
            MatrixDataFileName = matrixDataFileName;
            // Never false; callers learn about bad files only when Load runs.
            return myReturn;
        }

        /// <summary>
        /// Asks the commander to search for the device and reports its detection flag; Program,
        /// Verify and Read call this only when that flag is still false.
        /// </summary>
        public Boolean FindDevice()
        {
            Commander.FindTheHid(false);
            return Commander.myDeviceDetected;
        }


        /// <summary>
        /// Resets all loaded state, then loads the code, upgrade, manufacturer and matrix files in
        /// that order. It returns false at once if a code or upgrade file fails to decrypt, and
        /// otherwise returns true when at least one image has a nonzero size.
        /// </summary>
        public Boolean Load()
        {
            // Clearing first means a failed or skipped file leaves its size and checksum at 0,
            // which Program and Verify read as "absent".
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedUpgradeBuffer, 0, LoadedUpgradeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);
            LoadedCodeSize = 0;
            LoadedCodeChecksum = 0;
            LoadedUpgradeSize = 0;
            LoadedUpgradeChecksum = 0;
            LoadedMfrDataSize = 0;
            LoadedMfrDataChecksum = 0;
            LoadedMatrixDataSize = 0;
            LoadedMatrixDataChecksum = 0;

            Common.DisplayResultNextLine("Load Files: ");

            // Compared with "" exactly, matching the check in Program and Verify.
            if (CodeFileName == "")
            {
                Common.DisplayResultNextLine("Code File: not set");
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Code File: " + CodeFileName);

                // The whole file is read into memory before decryption; File.OpenRead throws if
                // the path does not exist, and that exception is not caught here.
                FileStream fs = File.OpenRead(CodeFileName);
                BinaryReader reader = new BinaryReader(fs);
                Byte[] myData = new Byte[fs.Length];
                reader.ReadBytes((Int32)fs.Length).CopyTo(myData, 0);
                fs.Close();
                try
                {
                    // Any exception from decryption is treated as a wrong password or a wrong
                    // file; the buffer is replaced by the decrypted array, so its length becomes
                    // the loaded size.
                    LoadedCodeBuffer = EncDec.Decrypt(myData, CodeFilePassword);
                    // Program later requires this size to equal the device's AppArea size exactly,
                    // so a decrypted image of any other length cannot be programmed.
                    LoadedCodeSize = LoadedCodeBuffer.Length;
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    Common.DisplayResultNextLine("Load code file suscessfully: Size = " + LoadedCodeSize.ToString() + " Checksum = 0x" + LoadedCodeChecksum.ToString("X"));
                }
                catch
                {
                    Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file.");
                    return false;
                }
            }

            Common.DisplayResultNextLine("Load Files: ");

            if (UpgradeFileName == "")
            {
                Common.DisplayResultNextLine("Upgrade File: not set");
                LoadedUpgradeSize = 0;
                LoadedUpgradeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Upgrade File: " + UpgradeFileName);

                FileStream fs = File.OpenRead(UpgradeFileName);
                BinaryReader reader = new BinaryReader(fs);
                Byte[] myData = new Byte[fs.Length];
                reader.ReadBytes((Int32)fs.Length).CopyTo(myData, 0);
                fs.Close();
                try
                {
                    // Decrypted with the same password as the code file; there is no separate
                    // upgrade password.
                    LoadedUpgradeBuffer = EncDec.Decrypt(myData, CodeFilePassword);
                    LoadedUpgradeSize = LoadedUpgradeBuffer.Length;
                    LoadedUpgradeChecksum = CalculateChecksum(LoadedUpgradeBuffer, LoadedUpgradeSize);
                    Common.DisplayResultNextLine("Load upgrade file suscessfully: Size = " + LoadedUpgradeSize.ToString() + " Checksum = 0x" + LoadedUpgradeChecksum.ToString("X"));
                }
                catch
                {
                    Common.DisplayResultNextLine("Load upgrade file failed: wrong password or wrong upgrade file.");
                    return false;
                }
            }

            // The manufacturer and matrix files are optional and independent of each other;
            // leaving one unset keeps its size at 0.
            if (MfrDataFileName == "")
            {
                Common.DisplayResultNextLine("Manufacturer File: not set");
                LoadedMfrDataSize = 0;
                LoadedMfrDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Manufacturer File: " + MfrDataFileName);

                FileStream fs = File.OpenRead(MfrDataFileName);
                BinaryReader reader = new BinaryReader(fs);
                // Manufacturer and matrix files are plain, not encrypted. They are copied into the
                // fixed 0x10000-byte buffer, so a file larger than 64 KB throws here, once the
                // file is closed.
                Byte[] myData = reader.ReadBytes((Int32)fs.Length);
                fs.Close();
                myData.CopyTo(LoadedMfrDataBuffer, 0);
                LoadedMfrDataSize = myData.Length;

                // The sum runs over exactly LoadedMfrDataSize bytes, so the zero bytes left after
                // the file's data in the 64 KB buffer do not count.
                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                Common.DisplayResultNextLine("Load Mfr data file suscessfully: Size = " + LoadedMfrDataSize.ToString() + " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"));
            }

            // Loaded the same way as the manufacturer file: read in plain form into the fixed
            // buffer, with size taken from the file length.
            if (MatrixDataFileName == "")
            {
                Common.DisplayResultNextLine("Matrix Data File: not set");
                LoadedMatrixDataSize = 0;
                LoadedMatrixDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Matrix Data File: " + MatrixDataFileName);

                FileStream fs = File.OpenRead(MatrixDataFileName);
                BinaryReader reader = new BinaryReader(fs);
                // This copies into the 0x10000 buffer in the same way as the manufacturer data, so
                // the same 64 KB limit applies.
                Byte[] myData = reader.ReadBytes((Int32)fs.Length);
                fs.Close();
                myData.CopyTo(LoadedMatrixDataBuffer, 0);
                LoadedMatrixDataSize = myData.Length;

                LoadedMatrixDataChecksum = CalculateChecksum(LoadedMatrixDataBuffer, LoadedMatrixDataSize);
                Common.DisplayResultNextLine("Load matrix data file suscessfully: Size = " + LoadedMatrixDataSize.ToString() + " Checksum = 0x" + LoadedMatrixDataChecksum.ToString("X"));
            }

            // Success means at least one image loaded. For example, if only a 512-byte matrix file
            // is set, the result is true with every other size 0.
            Boolean myReturn = false;
            if ((LoadedCodeSize != 0) || (LoadedUpgradeSize != 0) || (LoadedMfrDataSize != 0) || (LoadedMatrixDataSize != 0))
            {
                myReturn = true;
            }
            return myReturn;
        }

        /// <summary>
        /// Finds the device if needed, optionally reloads the files, switches to boot code, and
        /// writes each set image with a size check first. It then verifies and resets to the
        /// application. Every failure after the boot reset calls ResetToAppCode(false) before
        /// returning false.
        /// </summary>
        public Boolean Program(Boolean reload)
        {
            Boolean myReturn;
            // Detection is tried once here; if it still fails, the whole body is skipped.
            if (!Commander.myDeviceDetected)
            {
                FindDevice();
            }
            if (Commander.myDeviceDetected)
            {
                // Program(false) reuses whatever the last Load left in the Loaded* buffers.
                if (reload)
                {
                    myReturn = Load();
                    if (!myReturn)
                    {
                        return false;
                    }
                }
                // Stops before touching the device when nothing is loaded.
                if ((LoadedCodeSize == 0) && (LoadedUpgradeSize == 0) && (LoadedMfrDataSize == 0) && (LoadedMatrixDataSize == 0))
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.");
                    return false;
                }
                // Counted before any write, so a run that later fails still increments the
                // counter.
                ProgramCounter++;
                // A full boot reset is used only when code or upgrade areas will be written; for
                // settings-only runs the commander's "if needed" variant is used instead. The
                // result of either call is overwritten by the next write.
                if ((CodeFileName == "") && (UpgradeFileName == ""))
                    myReturn = Commander.ResetToBootCodeForSettingIfNeeded();
                else
                    myReturn = Commander.ResetToBootCode();

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and programming will not be executed.");
                }
                else
                {
                    // Requires an exact size match. For example, an AppArea of 0xC000 bytes with a
                    // 0xBFF0-byte image stops here without writing anything.
                    if (LoadedCodeSize != Commander.MyCodeInfo.AppArea.Size)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs Target Size = " + Commander.MyCodeInfo.AppArea.Size.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    // Writes LoadedCodeSize bytes from offset 0 of the buffer to the start of the
                    // application area.
                    myReturn = Commander.Write(Commander.MyCodeInfo.AppArea.StartAddr, LoadedCodeSize, LoadedCodeBuffer, 0);
                    if (myReturn)
                    {
                        Common.DisplayResultNextLine("Code file was programmed successfully.");
                    }
                    else
                    {
                        Common.DisplayResultNextLine("Code file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }

                if (UpgradeFileName == "")
                {
                    Common.DisplayResultNextLine("Upgrade File: File is not set and programming will not be executed.");
                }
                else
                {
                    if (LoadedUpgradeSize != Commander.MyCodeInfo.UpgradeArea.Size)
                    {
                        Common.DisplayResultNextLine("Upgrade File: Size is not matched. LoadedBufferSize = " + LoadedUpgradeSize.ToString() + " vs Target Size = " + Commander.MyCodeInfo.UpgradeArea.Size.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    myReturn = Commander.Write(Commander.MyCodeInfo.UpgradeArea.StartAddr, LoadedUpgradeSize, LoadedUpgradeBuffer, 0);
                    if (myReturn)
                    {
                        Common.DisplayResultNextLine("Upgrade file was programmed successfully.");
                    }
                    else
                    {
                        Common.DisplayResultNextLine("Upgrade file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }

                // Output is hidden only around this query, and the display is turned back on right
                // after it.
                Common.HideDisplay = true;
                Commander.GetFlashOpInfo();
                Common.HideDisplay = false;

                if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // The matrix image must exactly fill the setting area.
                    if (LoadedMatrixDataSize != Commander.MyCodeInfo.SettingArea.Size)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize.ToString() + " vs Target Size = " + Commander.MyCodeInfo.SettingArea.Size.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    // When the manufacturer block sits inside the setting area, it is merged into
                    // the matrix image so that one write updates both.
                    if (Commander.MyCodeInfo.IsMfrInSetting)
                    {
                        if (MfrDataFileName != "")
                        {
                            if (LoadedMfrDataSize != Commander.MyCodeInfo.MfrArea.Size)
                            {
                                Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs Target Size = " + Commander.MyCodeInfo.MfrArea.Size.ToString());
                                Commander.ResetToAppCode(false);
                                return false;
                            }
                            // This overwrites the matrix buffer in memory at
                            // MfrInSettingStartIndex. For example, with a start index of 0x40 and
                            // a 32-byte manufacturer image, bytes 0x40 to 0x5F are replaced, and
                            // that change remains for later Verify calls.
                            Array.Copy(LoadedMfrDataBuffer, 0, LoadedMatrixDataBuffer, Commander.MyCodeInfo.MfrInSettingStartIndex, LoadedMfrDataSize);
                        }
                        // One write covers the whole setting area, including the merged
                        // manufacturer bytes, so the manufacturer block below does not write again
                        // in this case.
                        myReturn = Commander.Write(Commander.MyCodeInfo.SettingArea.StartAddr, LoadedMatrixDataSize, LoadedMatrixDataBuffer, 0);
                        if (myReturn)
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                            if (MfrDataFileName != "")
                                Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                            if (MfrDataFileName != "")
                                Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                            Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                    else
                    {
                        myReturn = Commander.Write(Commander.MyCodeInfo.SettingArea.StartAddr, LoadedMatrixDataSize, LoadedMatrixDataBuffer, 0);
                        if (myReturn)
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                            Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                }

                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    if (LoadedMfrDataSize != Commander.MyCodeInfo.MfrArea.Size)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs Target Size = " + Commander.MyCodeInfo.MfrArea.Size.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    // A separate manufacturer area gets its own write; otherwise the manufacturer
                    // data was either written with the matrix above or must be patched into the
                    // setting area.
                    if (Commander.MyCodeInfo.IsMfrInSetting == false)
                    {
                        myReturn = Commander.Write(Commander.MyCodeInfo.MfrArea.StartAddr, LoadedMfrDataSize, LoadedMfrDataBuffer, 0);
                        if (myReturn)
                        {
                            Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                            Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                    else
                    {
                        // When a matrix file was also set, the manufacturer bytes already went out
                        // with it, so nothing more is written for the manufacturer data.
                        if (MatrixDataFileName == "")
                        {
                            // This is a read-modify-write of one flash page so that the matrix
                            // bytes already on the device are kept.
                            Byte[] myData = new Byte[Commander.MyCodeInfo.FlashPageSize];
                            myReturn = Commander.Read(Commander.MyCodeInfo.SettingArea.StartAddr, Commander.MyCodeInfo.FlashPageSize, myData, 0);
                            if (myReturn)
                            {
                                // The manufacturer bytes must fit within that page: Array.Copy
                                // throws if MfrInSettingStartIndex plus LoadedMfrDataSize is
                                // larger than FlashPageSize.
                                Array.Copy(LoadedMfrDataBuffer, 0, myData, Commander.MyCodeInfo.MfrInSettingStartIndex, LoadedMfrDataSize);
                                myReturn = Commander.Write(Commander.MyCodeInfo.SettingArea.StartAddr, Commander.MyCodeInfo.FlashPageSize, myData, 0);
                                if (myReturn)
                                {
                                    Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                                }
                                else
                                {
                                    Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                                    Commander.ResetToAppCode(false);
                                    return false;
                                }
                            }
                            else
                            {
                                Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                                Commander.ResetToAppCode(false);
                                return false;
                            }
                        }
                    }
                }

                // Verify runs without reloading and with bFind false, so it leaves the device in
                // boot code and this method decides which reset to use.
                if (Verify(false, false))
                {
                    Common.DisplayResultNextLine("Verification passed.");
                    // Only a verified run resets with true; every failure path uses false.
                    if (Commander.ResetToAppCode(true) == false)
                    {
                        Common.DisplayResultNextLine("Reset to AppCode failed.");
                        return false;
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Verification failed.");
                    // The result for a device that was never detected falls through to the final
                    // return below.
                    Commander.ResetToAppCode(false);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the device if needed, optionally reloads, reads the device back, and compares each
        /// set image to its loaded copy. Unlike Program, a mismatch in one image does not stop the
        /// later comparisons; myReturn only ever goes from true to false, so the result reports
        /// whether any check failed.
        /// </summary>
        public Boolean Verify(Boolean bFind, Boolean reload)
        {
            Boolean myReturn = true;
            if (!Commander.myDeviceDetected)
            {
                myReturn = FindDevice();
            }
            if (Commander.myDeviceDetected)
            {
                if (reload)
                {
                    myReturn = Load();
                    if (!myReturn)
                    {
                        return false;
                    }
                }
                if ((LoadedCodeSize == 0) && (LoadedUpgradeSize == 0) && (LoadedMfrDataSize == 0) && (LoadedMatrixDataSize == 0))
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.");
                    return false;
                }
                // Reading the device needs boot code; this result is replaced by the result of
                // Read on the next line.
                myReturn = Commander.ResetToBootCodeForSettingIfNeeded();
                // The code and upgrade areas are read back only when a code image is loaded;
                // otherwise Read sets both of their sizes to 0.
                if (LoadedCodeSize == 0)
                    myReturn = Read(bFind, false);
                else
                    myReturn = Read(bFind, true);

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and verification will not be executed.");
                }
                else
                {
                    // ReadCodeSize is the device's AppArea size, or 0 if the code area was not
                    // read. For example, if only an upgrade file loaded, LoadedCodeSize is 0, the
                    // area is not read, and a set code file name with a failed load still leads
                    // here with 0 vs 0.
                    if (LoadedCodeSize != ReadCodeSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs TargetBufferSize = " + ReadCodeSize.ToString());
                        myReturn = false;
                    }
                    else
                    {
                        // Stops at the first differing byte, and the reported "address" is the
                        // offset within the image, not the flash address.
                        for (Int64 i = 0; i < LoadedCodeSize; i++)
                        {
                            // Bytes in this range and the two checksum positions are skipped, so
                            // the embedded settings block and the stored application checksum may
                            // differ from the file without failing verification. The range runs
                            // from SettingInAppStartIndex through SettingInAppEndIndex.
                            if ((i >= Commander.MyCodeInfo.SettingInAppStartIndex && i <= Commander.MyCodeInfo.SettingInAppEndIndex) ||
                                (i == Commander.MyCodeInfo.AppChecksumInAppIndex || i == Commander.MyCodeInfo.AppChecksumInAppIndex + 1))
                            {
                                Debug.WriteLine(i);
                                continue;
                            }
                            if (LoadedCodeBuffer[i] != ReadCodeBuffer[i])
                            {
                                Common.DisplayResultNextLine("Code File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedCodeChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadCodeChecksum.ToString("X"));
                                myReturn = false;
                                break;
                            }
                        }
                    }
                }

                // The upgrade image is compared byte for byte with no skipped ranges.
                if (UpgradeFileName == "")
                {
                    Common.DisplayResultNextLine("Upgrade File: File is not set and verification will not be executed.");
                }
                else
                {
                    if (LoadedUpgradeSize != ReadUpgradeSize)
                    {
                        Common.DisplayResultNextLine("Upgrade File: Size is not matched. LoadedBufferSize = " + LoadedUpgradeSize.ToString() + " vs TargetBufferSize = " + ReadUpgradeSize.ToString());
                        myReturn = false;
                    }
                    else
                    {
                        for (Int64 i = 0; i < LoadedUpgradeSize; i++)
                        {
                            if (LoadedUpgradeBuffer[i] != ReadUpgradeBuffer[i])
                            {
                                Common.DisplayResultNextLine("Upgrade File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedUpgradeChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadUpgradeChecksum.ToString("X"));
                                myReturn = false;
                                break;
                            }
                        }
                    }
                }

                // With no matrix file, the settings block embedded in the code image stands in as
                // the expected matrix data.
                if (MatrixDataFileName == "")
                {
                    // Only a loaded code image that holds the settings area has default matrix data.
                    if (CodeFileName != "" && Commander.MyCodeInfo.IsSettingInApp && LoadedCodeSize > Commander.MyCodeInfo.SettingInAppEndIndex)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will be executed on default matrix data in code file.");
                        // Walks the whole setting area and skips the manufacturer range inside it.
                        // For example, with SettingInAppStartIndex 0x8000, offset i of the read
                        // matrix is compared with code byte 0x8000 + i.
                        for (Int64 i = 0; i < Commander.MyCodeInfo.SettingArea.Size; i++)
                        {
                            if (i >= Commander.MyCodeInfo.MfrInSettingStartIndex && i <= Commander.MyCodeInfo.MfrInSettingEndIndex)
                            {
                                continue;
                            }
                            // The loaded matrix checksum shown in this message is 0 here, because
                            // no matrix file was loaded on this path.
                            if (LoadedCodeBuffer[Commander.MyCodeInfo.SettingInAppStartIndex + i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMatrixDataChecksum.ToString("X"));
                                myReturn = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // ReadMatrixDataSize is always the setting area size after a successful Read,
                    // so this compares the file length with that area size.
                    if (LoadedMatrixDataSize != ReadMatrixDataSize)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize.ToString() + " vs TargetBufferSize = " + ReadMatrixDataSize.ToString());
                        myReturn = false;
                    }
                    else
                    {
                        for (Int64 i = 0; i < LoadedMatrixDataSize; i++)
                        {
                            // The manufacturer range is skipped even when IsMfrInSetting is false;
                            // in that case the manufacturer data is checked only in the block
                            // below.
                            if (i >= Commander.MyCodeInfo.MfrInSettingStartIndex && i <= Commander.MyCodeInfo.MfrInSettingEndIndex)
                            {
                                continue;
                            }
                            if (LoadedMatrixDataBuffer[i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMatrixDataChecksum.ToString("X"));
                                myReturn = false;
                                break;
                            }
                        }
                    }
                }

                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and verification will not be executed.");
                }
                else
                {
                    // ReadMfrDataSize is the MfrArea size, whether Read took it from the setting
                    // area or read it separately.
                    if (LoadedMfrDataSize != ReadMfrDataSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs TargetBufferSize = " + ReadMfrDataSize.ToString());
                        myReturn = false;
                    }
                    else
                    {
                        for (Int64 i = 0; i < LoadedMfrDataSize; i++)
                        {
                            if (LoadedMfrDataBuffer[i] != ReadMfrDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMfrDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                                myReturn = false;
                                break;
                            }
                        }
                    }
                }

                // Only a caller that asked for this cleanup gets the reset to the application;
                // Program passes false and resets the device itself.
                if (bFind)
                {
                    if (Commander.CurFwInfo.AppType == SkAppType.BootCode)
                        Commander.ResetToAppCode(false);
                }
            }
            return myReturn;
        }

        /// <summary>
        /// Clears all read-back state, then reads the code and upgrade areas (only if readCode is
        /// true), the matrix data and the manufacturer data. Matrix and manufacturer data are taken
        /// from already-read buffers where they are embedded, so the device is read as little as
        /// possible. The first failed read returns false and leaves later fields at 0.
        /// </summary>
        public Boolean Read(Boolean bFind, Boolean readCode)
        {
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadUpgradeBuffer, 0, ReadUpgradeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);
            ReadCodeSize = 0;
            ReadCodeChecksum = 0;
            ReadUpgradeSize = 0;
            ReadUpgradeChecksum = 0;
            ReadMfrDataSize = 0;
            ReadMfrDataChecksum = 0;
            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum = 0;
            if (!Commander.myDeviceDetected)
            {
                FindDevice();
            }
            if (Commander.myDeviceDetected)
            {
                // Returns the commander's result unchanged when it cannot enter a mode that allows
                // reading.
                Boolean myReturn = Commander.ResetToBootCodeForSettingIfNeeded();
                if (!myReturn)
                {
                    return myReturn;
                }
                // When readCode is true, ReadCodeSize becomes the AppArea size and the whole area
                // is read into offset 0 of the 64 KB buffer.
                if (readCode)
                {
                    ReadCodeSize = Commander.MyCodeInfo.AppArea.Size;
                    myReturn = Commander.Read(Commander.MyCodeInfo.AppArea.StartAddr, ReadCodeSize, ReadCodeBuffer, 0);
                    if (!myReturn)
                    {
                        return myReturn;
                    }
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize.ToString() + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));
                }
                else
                {
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                // The upgrade area follows the same flag as the code area; there is no way to read
                // one without the other.
                if (readCode)
                {
                    ReadUpgradeSize = Commander.MyCodeInfo.UpgradeArea.Size;
                    myReturn = Commander.Read(Commander.MyCodeInfo.UpgradeArea.StartAddr, ReadUpgradeSize, ReadUpgradeBuffer, 0);
                    if (!myReturn)
                    {
                        return myReturn;
                    }
                    ReadUpgradeChecksum = CalculateChecksum(ReadUpgradeBuffer, ReadUpgradeSize);
                    Common.DisplayResultNextLine("Read Upgrade file: Size = " + ReadUpgradeSize.ToString() + ", Checksum = 0x" + ReadUpgradeChecksum.ToString("X"));
                }
                else
                {
                    ReadUpgradeSize = 0;
                    ReadUpgradeChecksum = 0;
                    Array.Clear(ReadUpgradeBuffer, 0, ReadUpgradeBuffer.Length);
                }

                // When the settings live inside the application area, the matrix data is a slice
                // of the code already read, so no extra device read is needed.
                if (ReadCodeSize != 0 && Commander.MyCodeInfo.IsSettingInApp)
                {
                    ReadMatrixDataSize = Commander.MyCodeInfo.SettingArea.Size;
                    Array.Copy(ReadCodeBuffer, Commander.MyCodeInfo.SettingInAppStartIndex, ReadMatrixDataBuffer, 0, ReadMatrixDataSize);
                }
                else
                {
                    ReadMatrixDataSize = Commander.MyCodeInfo.SettingArea.Size;
                    myReturn = Commander.Read(Commander.MyCodeInfo.SettingArea.StartAddr, ReadMatrixDataSize, ReadMatrixDataBuffer, 0);
                    if (!myReturn)
                    {
                        return myReturn;
                    }
                }
                ReadMatrixDataChecksum = CalculateChecksum(ReadMatrixDataBuffer, ReadMatrixDataSize);
                Common.DisplayResultNextLine("Read matrix data file: Size = " + ReadMatrixDataSize.ToString() + ", Checksum = 0x" + ReadMatrixDataChecksum.ToString("X"));

                ReadMfrDataSize = Commander.MyCodeInfo.MfrArea.Size;
                // In the same way, the manufacturer data is sliced out of the matrix buffer when
                // it lives inside the setting area; otherwise MfrArea is read from the device.
                if (ReadMatrixDataSize != 0 && Commander.MyCodeInfo.IsMfrInSetting)
                {
                    Array.Copy(ReadMatrixDataBuffer, Commander.MyCodeInfo.MfrInSettingStartIndex, ReadMfrDataBuffer, 0, ReadMfrDataSize);
                    ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                    Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize.ToString() + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                }
                else
                {
                    myReturn = Commander.Read(Commander.MyCodeInfo.MfrArea.StartAddr, ReadMfrDataSize, ReadMfrDataBuffer, 0);
                    if (!myReturn)
                    {
                        return myReturn;
                    }
                    ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                    Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize.ToString() + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                }

                if (bFind)
                {
                    if (Commander.CurFwInfo.AppType == SkAppType.BootCode)
                    {
                        Commander.ResetToAppCode(false);
                    }
                }
            }
            return true;
        }

        public Boolean Save(String codeFileName, String upgradeFileName, String password, String mfrDataFileName, String matrixDataFileName)
        {
            // Code and upgrade files are written only when a name is given, and they are encrypted
            // with the supplied password. Their length comes from the last Read, so after a Read
            // with readCode false the byte array passed to Encrypt is empty.
            if (!String.IsNullOrEmpty(codeFileName))
            {
                FileStream saveFs = File.Create(codeFileName);
                BinaryWriter writer = new BinaryWriter(saveFs);
                // Copies exactly ReadCodeSize bytes out of the fixed 64 KB read buffer before
                // encrypting.
                Byte[] myData = new Byte[ReadCodeSize];
                Buffer.BlockCopy(ReadCodeBuffer, 0, myData, 0, (Int32)ReadCodeSize);
                // The encrypted output is what is stored, so Load can only open it with the same
                // password.
                myData = EncDec.Encrypt(myData, password);
                writer.Write(myData);
                saveFs.Close();
                Common.DisplayResultNextLine("Save code to file: " + codeFileName);
            }

            if (!String.IsNullOrEmpty(upgradeFileName))
            {
                FileStream saveFs = File.Create(upgradeFileName);
                BinaryWriter writer = new BinaryWriter(saveFs);
                Byte[] myData = new Byte[ReadUpgradeSize];
                Buffer.BlockCopy(ReadUpgradeBuffer, 0, myData, 0, (Int32)ReadUpgradeSize);
                myData = EncDec.Encrypt(myData, password);
                writer.Write(myData);
                saveFs.Close();
                Common.DisplayResultNextLine("Save upgrade to file: " + upgradeFileName);
            }

            // Manufacturer and matrix data are always written, in plain form, with exactly their
            // Read*Size bytes; an existing file is replaced by File.Create.
            FileStream saveFs2 = File.Create(mfrDataFileName);
            BinaryWriter writer2 = new BinaryWriter(saveFs2);
            writer2.Write(ReadMfrDataBuffer, 0, (Int32)ReadMfrDataSize);
            saveFs2.Close();
            Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName);

            FileStream saveFs3 = File.Create(matrixDataFileName);
            BinaryWriter writer3 = new BinaryWriter(saveFs3);
            writer3.Write(ReadMatrixDataBuffer, 0, (Int32)ReadMatrixDataSize);
            saveFs3.Close();
            Common.DisplayResultNextLine("Save matrix data to file: " + matrixDataFileName);

            return true;
        }

        /// <summary>
        /// Sums the first dataSize bytes as unsigned values with no carry wrap or folding. For
        /// example, bytes 0x01, 0xFF, 0x10 give 0x110. With a size of 0 the result is 0.
        /// </summary>
        public Int64 CalculateChecksum(Byte[] dataBuffer, Int64 dataSize)
        {
            Int64 myReturn = 0;
            for (Int64 i = 0; i < dataSize; i++)
            {
                // Each byte adds at most 255, so even a full 0x10000-byte buffer sums to at most
                // 0xFEFF01, far inside the Int64 range.
                myReturn += dataBuffer[i];
            }
            return myReturn;
        }

        /// <summary>
        /// Decides from the loaded sizes, not the stored file names, so this returns false until a
        /// Load that loaded at least one file.
        /// </summary>
        public Boolean AreFilesSelected()
        {
            Boolean myReturn = false;
            if ((LoadedCodeSize != 0) || (LoadedUpgradeSize != 0) || (LoadedMfrDataSize != 0) || (LoadedMatrixDataSize != 0))
            {
                myReturn = true;
            }
            return myReturn;
        }
    }
}
