/*
 * Loads a code image and a manufacturer-data image from disk into fixed 64 KB buffers and checks
 * each against a 16-bit checksum stored little-endian in its last two bytes. It then writes them
 * to the device through a Ps2Commander and verifies the result. Program uses the Loaded* fields
 * filled by Load, or calls Load itself when asked to reload, writes through Commander, then calls
 * Verify. Verify calls Read, which fills the Read* fields that Save later writes back to files.
 * All of these methods share the buffer and size fields, so their results depend on which of them
 * ran last.
 */
using System;
using System.IO;

namespace GenericHid
{
    class Ps2Updater
    {
        /// <summary>
        /// File paths and password recorded by SetFiles and read by Load, Program and Verify; an
        /// empty string means that part is skipped.
        /// </summary>
        public string CodeFileName;
        public string CodeFilePassword;
        public string MatrixDataFileName;
        public string MfrDataFileName;

        /// <summary>
        /// Size and checksum of the image as loaded from file; a size of zero means nothing of that
        /// kind is loaded.
        /// </summary>
        public long LoadedCodeSize;
        public UInt16 LoadedCodeChecksum;

        public long LoadedMfrDataSize;
        public UInt16 LoadedMfrDataChecksum;

        public long LoadedMatrixDataSize;
        public UInt16 LoadedMatrixDataChecksum;

        /// <summary>
        /// Size and checksum of what was last read from the device by Read; Save writes out exactly
        /// ReadCodeSize and ReadMfrDataSize bytes.
        /// </summary>
        public long ReadCodeSize;
        public UInt16 ReadCodeChecksum;

        public long ReadMfrDataSize;
        public UInt16 ReadMfrDataChecksum;

        public long ReadMatrixDataSize;
        public UInt16 ReadMatrixDataChecksum;

        public long LoadedCombinedDataSize;
        public UInt16 LoadedCombinedDataChecksum;

        /// <summary>
        /// Fixed 64 KB buffers, so an unencrypted file longer than 65536 bytes cannot be copied in.
        /// </summary>
        public Byte[] LoadedCodeBuffer = new Byte[1024 * 64];
        public Byte[] LoadedMfrDataBuffer = new Byte[1024 * 64];
        public Byte[] LoadedMatrixDataBuffer = new Byte[1024 * 64];

        public Byte[] ReadCodeBuffer = new Byte[1024 * 64];
        public Byte[] ReadMfrDataBuffer= new Byte[1024 * 64];
        public Byte[] ReadMatrixDataBuffer = new Byte[1024 * 64];

        public Byte[] LoadedCombinedDataBuffer = new Byte[1024 * 64];

        /// <summary>
        /// Owns the device connection; its myDeviceDetected flag is checked so that the device
        /// search is done only when needed.
        /// </summary>
        public Ps2Commander Commander = new Ps2Commander();

        /// <summary>
        /// Incremented once per Program call that gets past the empty-buffer check, whether or not
        /// the write then succeeds.
        /// </summary>
        public int ProgramCounter = 0;

        /// <summary>
        /// The Read buffers start zeroed from allocation; only the Loaded state is reset here.
        /// </summary>
        public Ps2Updater()
        {
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);

            LoadedCodeSize = 0;
            LoadedMfrDataSize = 0;
            LoadedMatrixDataSize = 0;

            ProgramCounter = 0;
        }

        /// <summary>
        /// Only records the names; no file is opened until Load. Calling Trim on a null code or
        /// manufacturer name throws, and the result is always true.
        /// </summary>
        public bool SetFiles(string codeFileName, string codeFilePassword, string mfrDataFileName, string matrixDataFileName)
        {
            bool bReturn = true;

            if(codeFileName.Trim() != "") Common.DisplayResultNextLine("Set Code File: " + codeFileName, false);
            if (mfrDataFileName.Trim() != "") Common.DisplayResultNextLine("Set Manufacturer Data File: " + mfrDataFileName, false);


            CodeFileName = codeFileName;
            CodeFilePassword = codeFilePassword;

            MfrDataFileName = mfrDataFileName;
            MatrixDataFileName = matrixDataFileName;

            return bReturn;
        }

        /// <summary>
        /// Runs the search through Commander and reports its cached detection flag.
        /// </summary>
        public bool FindDevice()
        {
            Commander.FindTheHid(false);

            return Commander.myDeviceDetected;
        }

        /// <summary>
        /// Resets all Loaded state first, so a failed load never leaves an earlier image marked as
        /// loaded.
        /// </summary>
        public bool Load()
        {
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);

            LoadedCodeSize = 0;
            LoadedCodeChecksum = 0;

            LoadedMfrDataSize = 0;
            LoadedMfrDataChecksum = 0;

            LoadedMatrixDataSize = 0;
            LoadedMatrixDataChecksum = 0;

            Common.DisplayResultNextLine("Load Files: ", false);

            if (this.CodeFileName == "")
            {
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Code File: " + this.CodeFileName, false);

                FileStream fs = File.OpenRead(this.CodeFileName);
                BinaryReader br = new BinaryReader(fs);

                try
                {
                    UInt16 builtInCheckSum;

                    // A non-empty password means the file holds an EncDec-encrypted image that
                    // must be decrypted before the checksum can be checked.
                    if (this.CodeFilePassword.Trim() != "")
                    {
                        // Convert the resulting file to an byte array:
                        Byte[] encodedFile = new byte[fs.Length];
                        br.ReadBytes((int)fs.Length).CopyTo(encodedFile, 0);
                        fs.Close();

                        // Replaces the 64 KB buffer with the decrypted array, so the loaded size
                        // is the decrypted length, not the file length.
                        LoadedCodeBuffer = EncDec.Decrypt(encodedFile, this.CodeFilePassword);
                        LoadedCodeSize = LoadedCodeBuffer.Length;
                    }
                    else
                    {
                        // An unencrypted file longer than the buffer throws in CopyTo, which ends
                        // in the catch below.
                        br.ReadBytes((int)fs.Length).CopyTo(LoadedCodeBuffer, 0);
                        LoadedCodeSize = fs.Length;

                        fs.Close();
                    }

                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    // The last two bytes hold the expected sum, low byte first. For example, the
                    // bytes 10 20 30 60 00 sum to 0x60 over the first three and store 0x0060. A
                    // file shorter than two bytes throws here and is reported by the catch.
                    builtInCheckSum = (ushort)(LoadedCodeBuffer[LoadedCodeSize - 1] * 256 + LoadedCodeBuffer[LoadedCodeSize - 2]);

                    if (LoadedCodeChecksum != builtInCheckSum)
                    {
                        Common.DisplayResultNextLine("Load code file failed: wrong checksum. BuiltIn = 0x" + builtInCheckSum.ToString("X") + " vs Calculated = 0x" + LoadedCodeChecksum.ToString("X"), false);
                        // Clearing the size makes AreFilesSelected and Program treat the code
                        // image as not loaded.
                        LoadedCodeSize = 0;
                        return false;
                    }

                    Common.DisplayResultNextLine("Load code file suscessfully: Size = " + LoadedCodeSize.ToString() + " Checksum = 0x" + LoadedCodeChecksum.ToString("X"), false);
                }
                catch
                {
                    // Any exception in the block lands here: a decryption failure, an oversized
                    // file or a too-short file. Each is reported with the same password or file
                    // message.
                    fs.Close();
                    Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file.", false);
                    return false;
                }

            }

            if (this.MfrDataFileName == "")
            {
                LoadedMfrDataSize = 0;
                LoadedMfrDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Manufacturer File: " + this.MfrDataFileName, false);
                // This branch has no try, so I/O errors and too-short files throw out of Load to
                // the caller.
                FileStream fs = File.OpenRead(this.MfrDataFileName);
                BinaryReader br = new BinaryReader(fs);
                Byte[] mfrData = br.ReadBytes((int)fs.Length);
                fs.Close();
                mfrData.CopyTo(LoadedMfrDataBuffer, 0);
                LoadedMfrDataSize = mfrData.Length;

                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                UInt16 builtInCheckSum = (ushort)(LoadedMfrDataBuffer[LoadedMfrDataSize - 1] * 256 + LoadedMfrDataBuffer[LoadedMfrDataSize - 2]);

                if (LoadedMfrDataChecksum != builtInCheckSum)
                {
                    Common.DisplayResultNextLine("Load Mfr data file failed: wrong checksum. BuiltIn = 0x" + builtInCheckSum.ToString("X") + " vs Calculated = 0x" + LoadedMfrDataChecksum.ToString("X"), false);
                    // A bad manufacturer file also discards a code image that loaded successfully
                    // earlier in this call.
                    LoadedCodeSize = 0;
                    LoadedMfrDataSize = 0;
                    return false;
                }

                Common.DisplayResultNextLine("Load Mfr data file suscessfully: Size = " + LoadedMfrDataSize.ToString() + " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"), false);
            }

            bool bReturn = false;
            // With both file names empty, nothing is loaded and Load returns false.
            if (LoadedCodeSize != 0 || LoadedMfrDataSize != 0 || LoadedMatrixDataSize != 0)
                bReturn = true;

            return bReturn;
        }

        /// <summary>
        /// With reload false, this relies on an earlier Load having filled the buffers for the
        /// current file names.
        /// </summary>
        public bool Program(bool reload)
        {
            // Searches for the device only when none is detected yet; if the search fails, nothing
            // is written.
            if (!Commander.myDeviceDetected && !FindDevice()) return false;
            if (Commander.myDeviceDetected)
            {
                bool bReturn;

                if (reload)
                {
                    bReturn = Load();
                    if (!bReturn) return false;
                }

                if( LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.", false);
                    return false;
                }

                ProgramCounter++;

                // Runs before any size check, so the failure paths below call
                // ResetToAppCode(false) to leave this state again.
                Commander.ResetToBootCodeIfNeeded();

                if (this.CodeFileName == "")
                {
                    // Do nothing;
                }
                else
                {
                    // The image must exactly fill the target's application flash area as reported
                    // in Commander.AppInfo; for example, a 32768-byte area needs a 32768-byte
                    // file, trailing checksum included.
                    if (LoadedCodeSize != Commander.AppInfo.AppFlashSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs Target Size = " + Commander.AppInfo.AppFlashSize.ToString(), false);
                        Commander.ResetToAppCode(false);
                        return false;
                    }

                    // Writes the whole buffer, checksum bytes included, starting at the area's
                    // start address; the final argument is the buffer offset.
                    bReturn = Commander.Write(Commander.AppInfo.AppFlashStartAddr, LoadedCodeSize, LoadedCodeBuffer, 0);

                    if (bReturn)
                        Common.DisplayResultNextLine("Code file was programmed successfully.", false);
                    else
                    {
                        Common.DisplayResultNextLine("Code file was programmed with failure.", false);
                        return false;
                    }
                }

                if (this.MfrDataFileName == "")
                {
                    // Do nothing;
                }
                else
                {
                    // The same exact-size rule applies to the manufacturer area.
                    if (LoadedMfrDataSize != Commander.AppInfo.MfrFlashSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs Target Size = " + Commander.AppInfo.MfrFlashSize.ToString(), false);
                        Commander.ResetToAppCode(false);
                        return false;
                    }


                    bReturn = Commander.Write(Commander.AppInfo.MfrFlashStartAddr, LoadedMfrDataSize, LoadedMfrDataBuffer, 0);

                    if (bReturn)
                        Common.DisplayResultNextLine("Mfr Data file was programmed successfully.", false);
                    else
                    {
                        Common.DisplayResultNextLine("Mfr Data file was programmed with failure.", false);
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }
 
                // Passing false for both flags verifies the buffers already loaded and leaves the
                // reset to Program, which then chooses between ResetToAppCode(true) on success and
                // ResetToAppCode(false) on failure.
                if (Verify(false, false ))
                {
                    Common.DisplayResultNextLine("Verification passed.", false);

                    if (!Commander.ResetToAppCode(true))
                    {
                        return false;
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Verification failed", false);
                    Commander.ResetToAppCode(false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// bFind controls whether the device is returned from boot code to application code at the
        /// end; reload controls whether Load runs first.
        /// </summary>
        public bool Verify(bool bFind, bool reload)
        {
            bool bReturn =  true;

            if (!Commander.myDeviceDetected)
                bReturn = FindDevice();

            if (Commander.myDeviceDetected)
            {
                if (reload)
                {
                    bReturn = Load();
                    if (!bReturn) return false;
                }

                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.", false);
                    return false;
                }

                // Reads only the manufacturer area; the code area is checked through a checksum
                // computed by the device instead.
                bReturn = Read(bFind, false);

                if (this.CodeFileName != "")
                {
                    // Recomputed from the loaded buffer, so it covers every byte except the
                    // trailing two, like the value the device returns.
                    this.LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);

                    // Asked once more if the first request fails; a second failure ends
                    // verification.
                    bReturn = Commander.CmdGetChecksum(2, 0);

                    if (!bReturn)
                    {
                        bReturn = Commander.CmdGetChecksum(2, 0);

                        if (!bReturn)
                        {
                            Common.DisplayResultNextLine("Retrieve code checksum failed.", false);
                            return false;
                        }
                    }

                    if (LoadedCodeChecksum != Commander.Response_Checksum)
                    {
                        Common.DisplayResultNextLine("Code File: checksum not matched. Loaded checksum = 0x" + LoadedCodeChecksum.ToString("X") + " vs Retrieved checksum = 0x" + Commander.Response_Checksum.ToString("X"), false);
                        return false;
                    }
                    else
                    {
                        Common.DisplayResultNextLine("Retrieve code checksum 0x" + Commander.Response_Checksum.ToString("X"), false);
                    }
                }

                if (this.MfrDataFileName == "")
                {
                    // Do nothing;
                }
                else
                {
                    // ReadMfrDataSize was set by Read to the area size from AppInfo, so this also
                    // catches a file of the wrong length.
                    if (LoadedMfrDataSize != ReadMfrDataSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs TargetBufferSize = " + ReadMfrDataSize.ToString(), false);
                        bReturn = false;
                    }
                    else
                    {
                        // Stops at the first differing byte and reports its offset together with
                        // both buffer checksums.
                        for (long address = 0; address < LoadedMfrDataSize; address++)
                        {
                            if (LoadedMfrDataBuffer[address] != ReadMfrDataBuffer[address])
                            {
                                Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + address.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMfrDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMfrDataChecksum.ToString("X"), false);
                                bReturn = false;
                                break;
                            }
                        }
                    }
                }

                if (bFind)
                {
                    if (Commander.CurAppType == Ps2Commander.AppTypes.BootCode)
                        Commander.ResetToAppCode(false);
                }
            }

            return bReturn;

        }

        /// <summary>
        /// Clears every Read buffer and size first, so a failed device read leaves no data from an
        /// earlier read.
        /// </summary>
        public bool Read(bool bFind, bool readCode)
        {
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);

            ReadCodeSize = 0;
            ReadCodeChecksum = 0;

            ReadMfrDataSize = 0;
            ReadMfrDataChecksum= 0;

            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum= 0;

            if (!Commander.myDeviceDetected && !FindDevice()) return false;

            if (Commander.myDeviceDetected)
            {
                if (readCode)
                {
                    // Size is set before the read, so it stays set if the read fails and the
                    // method returns early.
                    ReadCodeSize = Commander.AppInfo.AppFlashSize;
                    bool bReturn = Commander.Read(Commander.AppInfo.AppFlashStartAddr, ReadCodeSize, ReadCodeBuffer, 0);

                    if (!bReturn)
                    {
                        return bReturn;
                    }

                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);

                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize.ToString() + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"), false);
                }
                else
                {
                    // Code reading is skipped when readCode is false, which is how Verify calls
                    // this method.
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                // The manufacturer area is read on every call, whatever readCode says.
                ReadMfrDataSize = Commander.AppInfo.MfrFlashSize;
                bool bReturn2 = Commander.Read(Commander.AppInfo.MfrFlashStartAddr, ReadMfrDataSize, ReadMfrDataBuffer, 0);
                if (!bReturn2)
                {
                    return bReturn2;
                }

                ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);

                Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize.ToString() + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"), false);

                // bFind asks for a return from boot code to application code after reading, as in
                // Verify.
                if (bFind)
                {
                    if (Commander.CurAppType == Ps2Commander.AppTypes.BootCode)
                    {
                        Commander.ResetToAppCode(false);
                    }  
                }

            }

            return true;
        }

        /// <summary>
        /// Writes what the last Read captured; the code file is skipped when its name is null or
        /// empty. The password is trimmed, so it must not be null when a code file is given.
        /// </summary>
        public bool Save(string codeFileName, string password, string mfrDataFileName, string matrixDataFileName)
        {
            FileStream fs;
            BinaryWriter bw;

            if( !string.IsNullOrEmpty(codeFileName) )
            {
                fs = File.Create(codeFileName);
                bw = new BinaryWriter(fs);

                // Encrypting with EncDec makes a file that Load can open again with the same
                // password.
                if (password.Trim() != "")
                {
                    // Convert the resulting file to an byte array:
                    Byte[] encodedFile = new byte[this.ReadCodeSize];
                    Buffer.BlockCopy(ReadCodeBuffer, 0, encodedFile, 0, (int)this.ReadCodeSize);
                    encodedFile = EncDec.Encrypt(encodedFile, password);
                    bw.Write(encodedFile);
                }
                else
                {
                    bw.Write(ReadCodeBuffer, 0, (int)this.ReadCodeSize);
                }

                fs.Close();

                Common.DisplayResultNextLine("Save code to file: " + codeFileName, false);
            }

            // The manufacturer file is always created, so mfrDataFileName must be a usable path.
            // File.Create overwrites any existing file, and a zero ReadMfrDataSize yields an empty
            // file.
            fs = File.Create(mfrDataFileName);
            bw = new BinaryWriter(fs);
            bw.Write(ReadMfrDataBuffer, 0, (int)this.ReadMfrDataSize);
            fs.Close();

            Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName, false);

            return true;
        }

        /// <summary>
        /// Plain byte sum over all but the last two bytes, which hold the stored checksum; dataSize
        /// must not exceed the buffer length.
        /// </summary>
        public static UInt16 CalculateChecksum(Byte[] dataBuffer, long dataSize)
        {
           UInt16 checkSum = 0;

           // A dataSize of 2 or less sums nothing and returns 0.
           for (long i = 0; i < dataSize - 2; i++)
           {
                // The running sum wraps modulo 65536 in the default unchecked context, so 0xFFFF
                // plus 0x02 gives 0x0001.
                checkSum += dataBuffer[i];
           }

           return checkSum;
        }

        /// <summary>
        /// True when the last Load left at least one image loaded, the same test Load uses for its
        /// result.
        /// </summary>
        public bool AreFilesSelected()
        {
            bool bReturn = false;
            if (LoadedCodeSize != 0 || LoadedMfrDataSize != 0 || LoadedMatrixDataSize != 0)
                bReturn = true;

            return bReturn;
        }
    }
}
