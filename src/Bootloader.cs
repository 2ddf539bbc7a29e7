/*
 * Moves firmware images between files and a USB HID device through `Commander`. `Load` fills the
 * `Loaded*` buffers from an encrypted code file and two plain data files, and `Program` writes
 * those buffers to the device's app, manufacturer and setting areas. `Read` fills the `Read*`
 * buffers from the same areas; `Verify` calls it and compares them with the `Loaded*` buffers, and
 * `Save` writes them to files. The expected order is `SetFiles`, then `Load` (or a call with
 * `reload` true), then `Program` or `Verify`; `Save` needs a `Read` first. Each device call first
 * runs `FindDevice` if no device is detected yet, and failures are reported through the inherited
 * `ErrCode`.
 */
using System;
using System.IO;

namespace GenericHid
{
    class Bootloader : SkProgrammer
    {
        /// <summary>
        /// Paths set by `SetFiles`. `Load`, `Program` and `Verify` treat a path exactly equal to ""
        /// as not set and skip that part.
        /// </summary>
        public string CodeFileName;
        public string CodeFilePassword;
        public string MatrixDataFileName;
        public string MfrDataFileName;
        
        /// <summary>
        /// `Load` replaces this array with the decrypted result, so after a load its length is the
        /// decrypted size rather than 65536.
        /// </summary>
        public byte[] LoadedCodeBuffer = new byte[65536];
        /// <summary>
        /// Size and checksum of the loaded code; a size of zero means no code image is loaded.
        /// </summary>
        public long LoadedCodeSize;
        public long LoadedCodeChecksum;
        /// <summary>
        /// Fixed 65536-byte buffers for the manufacturer and matrix files. A file is copied to
        /// offset 0, and the matching `Size` field holds the file length, not the buffer length.
        /// </summary>
        public byte[] LoadedMfrDataBuffer = new byte[65536];
        public long LoadedMfrDataSize;
        public long LoadedMfrDataChecksum;
        public byte[] LoadedMatrixDataBuffer = new byte[65536];
        public long LoadedMatrixDataSize;
        public long LoadedMatrixDataChecksum;

        /// <summary>
        /// Filled by `Read` from the device and consumed by `Verify` and `Save`. Each `Size` field
        /// is taken from the device's area size in `Commander.MyCodeInfo`.
        /// </summary>
        public byte[] ReadCodeBuffer = new byte[65536];
        public long ReadCodeSize;
        public long ReadCodeChecksum;
        public byte[] ReadMfrDataBuffer = new byte[65536];
        public long ReadMfrDataSize;
        public long ReadMfrDataChecksum;
        public byte[] ReadMatrixDataBuffer = new byte[65536];
        public long ReadMatrixDataSize;
        public long ReadMatrixDataChecksum;

        public byte[] LoadedCombinedDataBuffer = new byte[65536];
        public long LoadedCombinedDataSize;
        public long LoadedCombinedDataChecksum;

        /// <summary>
        /// Incremented once for each `Program` call that gets past the device and empty-buffer
        /// checks, whether or not the writes then succeed.
        /// </summary>
        public int ProgramCounter;
        /// <summary>
        /// Holds the detection flag, firmware info and flash area layout (`MyCodeInfo`) that every
        /// device operation here reads.
        /// </summary>
        public SkCommander Commander = new UsbCommander();

        public Bootloader()
        {
            // Zeroes the loaded buffers and sizes so that `AreFilesSelected` and the empty-buffer
            // checks see nothing loaded before the first `Load`.
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);

            LoadedCodeSize = 0;
            LoadedMfrDataSize = 0;
            LoadedMatrixDataSize = 0;

            ProgramCounter = 0;

            ErrCode = ExecutionErrCode.success;
        }


        /// <summary>
        /// Sets file paths
        /// </summary>
        public bool SetFiles(string codeFileName, string codeFilePassword,
            string mfrDataFileName, string matrixDataFileName)
        {
            // Always returns true; the method only reports and stores the paths. The trimmed check
            // affects only the message: a name of spaces shows as N/A here, but `Load` compares
            // the untrimmed name with "" and treats it as set. A null name throws at `Trim`.
            bool bResult = true;
            if (codeFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Code File: N/A");
            else
                Common.DisplayResultNextLine("Set Code File: " + codeFileName);
            if (mfrDataFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Manufacturer Data File: N/A");
            else
                Common.DisplayResultNextLine("Set Manufacturer Data File: " + mfrDataFileName);
            if (matrixDataFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Matrix Data File: N/A");
            else
                Common.DisplayResultNextLine("Set Matrix Data File: " + matrixDataFileName);

            CodeFileName = codeFileName;
            CodeFilePassword = codeFilePassword;
            MfrDataFileName = mfrDataFileName;
            MatrixDataFileName = matrixDataFileName;

            return bResult;
        }
        /// <summary>
        /// Finds device
        /// </summary>
        public bool FindDevice()
        {
            // The result is read from `Commander.myDeviceDetected` rather than from a return
            // value.
            Commander.FindTheHid(false);


            if (Commander.myDeviceDetected)
            {
                // A device speaking only the settings protocol is rejected by clearing the
                // detection flag. `Program`, `Verify` and `Read` then see no device and fail with
                // `deviceNotFound`.
                if (Commander.CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY) 
                {
                    Common.DisplayResultNextLine("SK51xx Device doesn't support code upgrade!");
                    Commander.myDeviceDetected = false;
                }
            }
            return Commander.myDeviceDetected;
        }

        public bool Load()
        {
            // `ErrCode` is reset and all three loaded buffers are cleared first, so a failed or
            // partial load never leaves data from an earlier load behind.
            ErrCode = ExecutionErrCode.success;

            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);

            LoadedCodeSize = 0;
            LoadedCodeChecksum = 0;
            LoadedMfrDataSize = 0;
            LoadedMfrDataChecksum = 0;
            LoadedMatrixDataSize = 0;
            LoadedMatrixDataChecksum = 0;

            Common.DisplayResultNextLine("Load Files: ");
            // Only an exact "" skips the code file. A null name does not match, and
            // `File.OpenRead` then throws.
            if (CodeFileName == "")
            {
                Common.DisplayResultNextLine("Code File: not set");
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {

                Common.DisplayResultNextLine("Code File: " + CodeFileName);

                // The file is opened outside the `try`, so a missing or unreadable code file
                // throws out of `Load` instead of setting `ErrCode`.
                FileStream fs = File.OpenRead(CodeFileName);
                BinaryReader binReader = new BinaryReader(fs);

                byte[] encryptArr = new byte[fs.Length];
                binReader.ReadBytes((int)fs.Length).CopyTo(encryptArr, 0);
                fs.Close();

                try
                {
                    // Any exception from decryption or checksumming is reported as a wrong
                    // password or file. `Load` returns false before the manufacturer and matrix
                    // files are read.
                    LoadedCodeBuffer = EncDec.Decrypt(encryptArr, CodeFilePassword);
                    LoadedCodeSize = LoadedCodeBuffer.Length;
                    // The checksum covers the whole decrypted image, because its size is the
                    // decrypted array length.
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    Common.DisplayResultNextLine("Load code file successfully: Size = " + LoadedCodeSize +
                        " Checksum = 0x" + LoadedCodeChecksum.ToString("X"));
                }
                catch
                {
                    Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file.");
                    ErrCode = ExecutionErrCode.wrongPassWordOrWrongCodeFile;
                    return false;
                }
            }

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
                BinaryReader binReader = new BinaryReader(fs);

                // The file is closed first, then copied into the fixed 65536-byte buffer, so a
                // larger file makes CopyTo throw with no file left open. Bytes past the file length
                // stay zero from the clear above.
                byte[] mfrData = binReader.ReadBytes((int)fs.Length);
                fs.Close();
                mfrData.CopyTo(LoadedMfrDataBuffer, 0);
                // The size is the file length, so a 16-byte file gives a size of 16, and the
                // checksum below is asked for only those 16 bytes of the 65536-byte buffer.
                LoadedMfrDataSize = mfrData.Length;
                          
                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                Common.DisplayResultNextLine("Load Mfr data file successfully: Size = " + LoadedMfrDataSize +
                    " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"));
            }

            if (MatrixDataFileName == "")
            {
                Common.DisplayResultNextLine("Matrix Data File: not set");
                LoadedMatrixDataSize = 0;
                LoadedMatrixDataChecksum = 0;
            }
            else
            {               
                Common.DisplayResultNextLine("Matrix Data File: " + MatrixDataFileName);
                
                // Same steps as the manufacturer file: the file is read whole and closed, then
                // copied to offset 0. A file over 65536 bytes throws at `CopyTo`.
                FileStream fs = File.OpenRead(MatrixDataFileName);
                BinaryReader binReader = new BinaryReader(fs);

                byte[] matrixData = binReader.ReadBytes((int)fs.Length);
                fs.Close();
                matrixData.CopyTo(LoadedMatrixDataBuffer, 0);
                LoadedMatrixDataSize = matrixData.Length;
                
                LoadedMatrixDataChecksum = CalculateChecksum(LoadedMatrixDataBuffer, LoadedMatrixDataSize);

                Common.DisplayResultNextLine("Load matrix data file successfully: Size = " + LoadedMatrixDataSize +
                    " Checksum = 0x" + LoadedMatrixDataChecksum.ToString("X"));
            }

            // Succeeds if at least one of the three parts has a nonzero size. For example, with no
            // code file, a 16-byte manufacturer file and no matrix file, this returns true. If
            // every part is unset or empty, `ErrCode` becomes `emptyFile`.
            bool bResult = false;
            if (LoadedCodeSize != 0 || (LoadedMfrDataSize != 0) || (LoadedMatrixDataSize != 0))
            {
                bResult = true;
            }
            else
            {                
                ErrCode = ExecutionErrCode.emptyFile;
            }

            return bResult;
        }
        /// <summary>
        /// Writes the code, manufacturer and matrix parts in that order, then verifies without
        /// reloading and resets the device to app code. Each write first requires the loaded size
        /// to equal the target area size exactly. Any failure returns false at once with its own
        /// `ErrCode`.
        /// </summary>
        public bool Program(bool reload)
        {
            // The device is searched for lazily, only when none was detected by an earlier call.
            if (!Commander.myDeviceDetected) FindDevice();
            if (!Commander.myDeviceDetected)
            {
                ErrCode = ExecutionErrCode.deviceNotFound;
                return false;
            }
            if (Commander.myDeviceDetected)
            {
                bool bResult;
                // With `reload` false, the buffers from the last `Load` are used as they stand.
                if (reload)
                {
                    bResult = Load();
                    if (!bResult) return false;
                }

                // Checked after the optional reload, so a `Program(false)` call with nothing
                // loaded also stops here.
                if (LoadedCodeSize == 0 && (LoadedMfrDataSize == 0) && (LoadedMatrixDataSize == 0))
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.");                    
                    ErrCode = ExecutionErrCode.emptyFile;
                    return false;
                }

                ProgramCounter++;

                // Without a code file the device is switched to boot code only when the setting
                // path needs it; with a code file it is always switched. The returned value is
                // overwritten by later steps and not checked.
                if (CodeFileName == "") bResult = Commander.ResetToBootCodeForSettingIfNeeded();
                else bResult = Commander.ResetToBootCode();

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and programming will not be executed.");
                }
                else
                {
                    // Sizes must match exactly. For example, a 7300-byte image against a 7296-byte
                    // app area is rejected before any write, and the device is returned to app
                    // code.
                    if (LoadedCodeSize != Commander.MyCodeInfo.AppArea.Size)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize +
                            " vs Target Size = " + Commander.MyCodeInfo.AppArea.Size);

                        Commander.ResetToAppCode(false);                        
                        ErrCode = ExecutionErrCode.programCodeDataSizeNotMatched;
                        return false;
                    }

                    // Writes the whole loaded image to the start of the app area, from buffer
                    // offset 0.
                    bResult = Commander.Write(Commander.MyCodeInfo.AppArea.StartAddr, LoadedCodeSize, LoadedCodeBuffer, 0);
                    if (bResult) Common.DisplayResultNextLine("Code file was programmed successfully.");
                    else
                    {
                        // On a code write failure, this branch returns without calling
                        // `ResetToAppCode`, unlike the manufacturer and matrix failure branches.
                        Common.DisplayResultNextLine("Code file was programmed with failure.");                        
                        ErrCode = ExecutionErrCode.programWriteCodeFileFailed;
                        return false;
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
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize +
                            " vs Target Size = " + Commander.MyCodeInfo.MfrArea.Size);
                        Commander.ResetToAppCode(false);
                        ErrCode = ExecutionErrCode.programMfrDataSizeNotMatched;
                        return false;
                    }
               
                    bResult = Commander.Write(Commander.MyCodeInfo.MfrArea.StartAddr, LoadedMfrDataSize, LoadedMfrDataBuffer, 0);
                    if (bResult) Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                        Commander.ResetToAppCode(false);               
                        ErrCode = ExecutionErrCode.programWriteMfrFileFailed;                         
                        return false;
                    }
                }
                // `HideDisplay` suppresses output while `GetFlashOpInfo` runs. The matrix size
                // check below reads `SettingArea` only after this call.
                Common.HideDisplay = true;
                Commander.GetFlashOpInfo();
                Common.HideDisplay = false;

                if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // Matrix data must match the setting area size exactly, the same rule as for
                    // the code and manufacturer parts.
                    if (LoadedMatrixDataSize != Commander.MyCodeInfo.SettingArea.Size)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize +
                           " vs Target Size = " + Commander.MyCodeInfo.SettingArea.Size);
                        Commander.ResetToAppCode(false);
                        ErrCode = ExecutionErrCode.programMatrixDataSizeNotMatched;
                        return false;
                    }

                    bResult = Commander.Write(Commander.MyCodeInfo.SettingArea.StartAddr, LoadedMatrixDataSize, LoadedMatrixDataBuffer, 0);

                    if (bResult) Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        ErrCode = ExecutionErrCode.programWriteMatrixFileFailed;
                        return false;
                    }
                }

                // Verifies against the buffers already loaded, so no file is reread. `bFind` is
                // false, so `Verify` leaves the device state alone and this method handles the
                // reset itself.
                if (Verify(false, false))
                {
                    Common.DisplayResultNextLine("Verification passed.");
                    if (!Commander.ResetToAppCode(true))
                    {
                        Common.DisplayResultNextLine("Reset to AppCode failed.");
                        ErrCode = ExecutionErrCode.resetToAppCodeFailed;
                        return false;
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Verification failed");
                    // On a failed verification, `ErrCode` keeps the value `Verify` set, and the
                    // device is sent back to app code.
                    Commander.ResetToAppCode(false);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the device back and compares each part whose file is set with its loaded buffer.
        /// After a mismatch it goes on to check the remaining parts, so `bResult` stays false and
        /// `ErrCode` holds the last failure found. With `bFind` true, a device left in boot code is
        /// reset to app code at the end.
        /// </summary>
        public bool Verify(bool bFind, bool reload)
        {
            ErrCode = ExecutionErrCode.success;
            bool bResult = true;
            if (!Commander.myDeviceDetected) bResult = FindDevice();

            if (!Commander.myDeviceDetected)
            {
                ErrCode = ExecutionErrCode.deviceNotFound;
                return false;
            }
            if (Commander.myDeviceDetected) 
            {
                if (reload)
                {
                    bResult = Load();
                    if (!bResult) return false;
                }

                if (LoadedCodeSize == 0 && (LoadedMfrDataSize == 0) && (LoadedMatrixDataSize == 0))
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.");                    
                    ErrCode = ExecutionErrCode.emptyFile;
                    return false;
                }

                Commander.ResetToBootCodeForSettingIfNeeded();

                // With no code loaded, the app area is not read, and `Read` fetches the setting
                // area directly. With code loaded, the whole app area is read, and the matrix data
                // may be sliced from it.
                if (LoadedCodeSize == 0) bResult = Read(false,false);
                else bResult = Read(false,true);
                // A failed `Read` returns here, and its `ErrCode` is kept; the `ErrCode` reset at
                // the top of this method happens before the `Read` call.
                if (!bResult) return false;

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and verification will not be executed.");
                }
                else
                {
                    // The read size is the device's app area size, so a code image of any other
                    // length fails here without a byte comparison.
                    if (LoadedCodeSize != ReadCodeSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize +
                            " vs TargetBufferSize = " + ReadCodeSize);                        
                        ErrCode = ExecutionErrCode.verifyCodeDataSizeNotMatch;
                        bResult = false;
                    }
                    else
                    {
                        for (long i = 0; i < (LoadedCodeSize); i++)
                        {
                            // Bytes in the setting range, when it lies inside the app image, are
                            // skipped because the matrix check covers them. Both bounds are
                            // inclusive.
                            if (Commander.MyCodeInfo.IsSettingInApp)
                            {
                                if ((i >= Commander.MyCodeInfo.SettingInAppStartIndex) &&
                                    (i <= Commander.MyCodeInfo.SettingInAppEndIndex)) { continue; }
                            }
                            // The two checksum bytes are also skipped. For example, with an index
                            // of 6, bytes 6 and 7 are never compared.
                            if ((i == Commander.MyCodeInfo.AppChecksumInAppIndex) ||
                                (i == (Commander.MyCodeInfo.AppChecksumInAppIndex + 1))) { continue; }
                            // Stops at the first differing byte. The reported value is the offset
                            // within the buffer, not a device address.
                            if (LoadedCodeBuffer[i] != ReadCodeBuffer[i])
                            {
                                Common.DisplayResultNextLine("Code File: not matched at address 0x" + i.ToString("X") +
                                " and LoadedBufferChecksum = 0x" + LoadedCodeChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" +
                                ReadCodeChecksum.ToString("X"));                                
                                ErrCode = ExecutionErrCode.verifyCodeDataBufferNotMatch;
                                bResult = false;
                                break;
                            }
                        }
                    }
                }
                if (MatrixDataFileName == "")
                {
                    // With no matrix file, the default settings inside the code image are compared
                    // instead, when a loaded code image reaches past them.
                    if (Commander.MyCodeInfo.IsSettingInApp && LoadedCodeSize > Commander.MyCodeInfo.SettingInAppEndIndex)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will be executed on default matrix data in code file.");
                        // Compares each byte of the setting area taken from the loaded code image
                        // at `SettingInAppStartIndex` with the matrix bytes read back. The printed
                        // loaded checksum is `LoadedMatrixDataChecksum`, which is zero here
                        // because no matrix file was loaded.
                        for (long i = 0; i < Commander.MyCodeInfo.SettingArea.Size; i++)
                        {
                            if (LoadedCodeBuffer[Commander.MyCodeInfo.SettingInAppStartIndex + i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") +
                                    " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" +
                                    ReadMatrixDataChecksum.ToString("X"));
                                ErrCode = ExecutionErrCode.verifyMatrixDataBufferNotMatch;
                                bResult = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // The read size comes from the setting area, so the matrix file must be
                    // exactly that long to be compared byte by byte.
                    if (LoadedMatrixDataSize != ReadMatrixDataSize)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize +
                            " vs TargetBufferSize = " + ReadMatrixDataSize);
                        ErrCode = ExecutionErrCode.verifyMatrixDataSizeNotMatch;
                        bResult = false;
                    }
                    else
                    {
                        for (long i = 0; i < (LoadedMatrixDataSize); i++)
                        {
                            if (LoadedMatrixDataBuffer[i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") +
                                    " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" +
                                    ReadMatrixDataChecksum.ToString("X"));
                                ErrCode = ExecutionErrCode.verifyMatrixDataBufferNotMatch;
                                bResult = false;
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
                    // The read size comes from the manufacturer area, so the file must be exactly
                    // that long.
                    if (LoadedMfrDataSize != ReadMfrDataSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize +
                            " vs TargetBufferSize = " + ReadMfrDataSize);
                        ErrCode = ExecutionErrCode.verifyMfrDataSizeNotMatch;
                        bResult = false;
                    }
                    else
                    {
                        for (long i = 0; i < (LoadedMfrDataSize); i++)
                        {
                            if (LoadedMfrDataBuffer[i] != ReadMfrDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + i.ToString("X") +
                                    " and LoadedBufferChecksum = 0x" + LoadedMfrDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" +
                                    ReadMfrDataChecksum.ToString("X"));
                                ErrCode = ExecutionErrCode.verifyMfrDataBufferNotMatch;
                                bResult = false;
                                break;
                            }
                        }
                    }
                }

                // Verify calls made from `Program` pass false here, so the device stays in boot
                // code until `Program` resets it.
                if (bFind)
                {                  
                    if (Commander.CurFwInfo.AppType == SkAppType.BootCode) Commander.ResetToAppCode(false);
                }

            }
            return bResult;
        }
        /// <summary>
        /// Clears and zeroes every read buffer and size first, so parts that are not read this time
        /// are left empty rather than stale. With `readCode` false, the app area is skipped, and
        /// the setting area is read on its own. The manufacturer area is always read.
        /// </summary>
        public bool Read(bool bFind, bool readCode)
        {
            ErrCode = ExecutionErrCode.success;
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);

            ReadCodeSize = 0;
            ReadCodeChecksum = 0;
            ReadMfrDataSize = 0;
            ReadMfrDataChecksum = 0;
            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum = 0;


            if (!Commander.myDeviceDetected) FindDevice();
            if (!Commander.myDeviceDetected)
            {
                ErrCode = ExecutionErrCode.deviceNotFound;
                return false;
            }
            if (Commander.myDeviceDetected)
            {
                // The result of this switch is not checked; the reads that follow report any
                // failure.
                Commander.ResetToBootCodeForSettingIfNeeded();
                bool bResult = false;

                if (readCode)
                {
                    ReadCodeSize = Commander.MyCodeInfo.AppArea.Size;
                    bResult = Commander.Read(Commander.MyCodeInfo.AppArea.StartAddr, ReadCodeSize, ReadCodeBuffer, 0);
                    if (!bResult)
                    {
                        // A failed code read returns false with `ErrCode` still at `success`.
                        return bResult;
                    }                    
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize + ", Checksum = 0x" +
                        ReadCodeChecksum.ToString("X"));
                }
                else
                {
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                // When the settings sit inside the app area and the code was just read, the matrix
                // bytes are copied out of the code buffer instead of being read from the device a
                // second time.
                if (readCode && Commander.MyCodeInfo.IsSettingInApp)
                {
                    ReadMatrixDataSize = Commander.MyCodeInfo.SettingArea.Size;
                    Array.Copy(ReadCodeBuffer, Commander.MyCodeInfo.SettingInAppStartIndex, ReadMatrixDataBuffer, 0, ReadMatrixDataSize);
                }
                else
                {
                    ReadMatrixDataSize = Commander.MyCodeInfo.SettingArea.Size;
                    bResult = Commander.Read(Commander.MyCodeInfo.SettingArea.StartAddr, ReadMatrixDataSize, ReadMatrixDataBuffer, 0);
                    if (!bResult)
                    {
                        ErrCode = ExecutionErrCode.readMatrixFileFailed;
                        return bResult;
                    }
                    // This branch also recomputes and prints the code checksum. When `readCode` is
                    // false, this is done over a size of zero.
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize + ", Checksum = 0x" +
                       ReadCodeChecksum.ToString("X"));
                }

                ReadMatrixDataChecksum = CalculateChecksum(ReadMatrixDataBuffer, ReadMatrixDataSize);
                Common.DisplayResultNextLine("Read matrix data file: Size = " + ReadMatrixDataSize + ", Checksum = 0x" +
                   ReadMatrixDataChecksum.ToString("X"));
                
                // The manufacturer area is read in every case, after the matrix data.
                ReadMfrDataSize = Commander.MyCodeInfo.MfrArea.Size;
                bResult = Commander.Read(Commander.MyCodeInfo.MfrArea.StartAddr, ReadMfrDataSize, ReadMfrDataBuffer, 0);
                if (!bResult)
                {
                    ErrCode = ExecutionErrCode.readMfrFileFailed;
                    return bResult;
                }

                ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize + ", Checksum = 0x" +
                   ReadMfrDataChecksum.ToString("X"));
                
                // With `bFind` true, a device left in boot code by the reads above is returned to
                // app code.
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
        /// <summary>
        /// Writes the buffers filled by the last `Read`. The code file is written only when a name
        /// is given, and it is encrypted with `password`. The manufacturer and matrix files are
        /// always attempted. A failure creating or writing either of them sets its own `ErrCode`
        /// and returns false; the code-file step has no `try`, so its exceptions propagate.
        /// </summary>
        public bool Save(string codeFileName, string password, string mfrDataFileName, string matrixDataFileName)
        {
            ErrCode = ExecutionErrCode.success;
            FileStream f;
            BinaryWriter bw;
            if (!string.IsNullOrEmpty(codeFileName))
            {
                f = File.Create(codeFileName);
                bw = new BinaryWriter(f);
                // Exactly `ReadCodeSize` bytes are copied, so only the device image, without the
                // rest of the 65536-byte buffer, is encrypted and written. Before any `Read`, the
                // size is zero.
                byte[] codeBuffer = new byte[ReadCodeSize];
                System.Buffer.BlockCopy(ReadCodeBuffer, 0, codeBuffer, 0, (int)ReadCodeSize);
                codeBuffer = EncDec.Encrypt(codeBuffer, password);
                bw.Write(codeBuffer);
                f.Close();
                Common.DisplayResultNextLine("Save code to file: " + codeFileName);
            }              
            try
            {
                // An empty or null name makes `File.Create` throw, which is caught and reported as
                // `saveMfrFileFailed`. A later matrix failure does not remove a manufacturer file
                // that was already written.
                f = File.Create(mfrDataFileName);
                bw = new BinaryWriter(f);
                // Writes only `ReadMfrDataSize` bytes, so the file length equals the device's
                // manufacturer area size from the last `Read`.
                bw.Write(ReadMfrDataBuffer, 0, (int)(ReadMfrDataSize));
                f.Close();
                Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName);
            }
            catch (Exception)
            {
                ErrCode = ExecutionErrCode.saveMfrFileFailed;
                return false;
            }

            try
            {
                f = File.Create(matrixDataFileName);
                bw = new BinaryWriter(f);
                bw.Write(ReadMatrixDataBuffer, 0, (int)(ReadMatrixDataSize));
                f.Close();
                Common.DisplayResultNextLine("Save matrix data to file: " + matrixDataFileName);
            }
            catch (Exception)
            {
                ErrCode = ExecutionErrCode.saveMatrixFileFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides from the loaded sizes, not the file names, so this is true only after a `Load`
        /// that brought in at least one non-empty part.
        /// </summary>
        public bool AreFilesSelected()
        {
            bool bCode = false;
            if (LoadedCodeSize != 0 || (LoadedMfrDataSize != 0) || (LoadedMatrixDataSize != 0)) bCode = true;
            return bCode;
        }
    }
}
