using System;
using System.IO;

namespace GenericHid
{
    /// <summary>
    /// Programs one matrix data file into the setting area of the chip: the Matrix Data page and
    /// the batch runs with one or two arguments. It is the single-file counterpart of Bootloader.
    /// </summary>
    class Programmer : SkProgrammer
    {
        /// <summary>
        /// Load copies the whole file into this 64 KiB buffer, so a file longer than 65536 bytes
        /// makes CopyTo throw.
        /// </summary>
        public byte[] LoadedBuffer = new byte[65536];
        public long LoadedDataSize;
        public long LoadedChecksum;

        public byte[] VerifyBuffer = new byte[65536];
        public long VerifyDataSize;
        public long VerifyChecksum;

        public int ProgramCounter;
        public SkCommander Commander = new UsbCommander();

        public bool FindDevice()
        {
            Commander.FindTheHid(false);
            return Commander.myDeviceDetected;
        }

        /// <summary>
        /// Loads the whole file. An empty file leaves LoadedDataSize 0 and sets emptyFile.
        /// </summary>
        public bool Load(string fileName)
        {
            ErrCode = ExecutionErrCode.success;
            // State is cleared before reading. If ReadAllBytes throws, size 0 remains and Program
            // refuses to run.
            Array.Clear(LoadedBuffer, 0, LoadedBuffer.Length);
            LoadedDataSize = 0;
            LoadedChecksum = 0;

            Common.DisplayResultNextLine("Matrix Data File: " + fileName);
            byte[] data = File.ReadAllBytes(fileName);
            data.CopyTo(LoadedBuffer, 0);
            LoadedDataSize = data.Length;
            LoadedChecksum = CalculateChecksum(LoadedBuffer, LoadedDataSize);

            if (LoadedDataSize == 0)
            {
                Common.DisplayResultNextLine("Load matrix data file failed: the file is empty.");
                ErrCode = ExecutionErrCode.emptyFile;
                return false;
            }
            Common.DisplayResultNextLine("Load matrix data file successfully: Size = " + LoadedDataSize +
                " Checksum = 0x" + LoadedChecksum.ToString("X"));
            return true;
        }

        /// <summary>
        /// Writes the loaded data to the setting area, verifies it and resets to application code.
        /// ProgramCounter counts the attempts.
        /// </summary>
        public bool Program()
        {
            ErrCode = ExecutionErrCode.success;
            if (!Commander.myDeviceDetected) FindDevice();
            if (!Commander.myDeviceDetected)
            {
                ErrCode = ExecutionErrCode.deviceNotFound;
                return false;
            }
            if (LoadedDataSize == 0)
            {
                Common.DisplayResultNextLine("Loaded buffer is empty, so cannot execute program action.");
                ErrCode = ExecutionErrCode.emptyFile;
                return false;
            }

            // The counter goes up before the size check, so refused attempts are counted too.
            ProgramCounter++;
            // From here on, every failure path calls ResetToAppCode so the chip is not left in
            // boot code.
            Commander.ResetToBootCodeForSettingIfNeeded();

            // The file must match the setting area size exactly; nothing is written on a mismatch.
            if (LoadedDataSize != Commander.MyCodeInfo.SettingArea.Size)
            {
                Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedDataSize +
                    " vs Target Size = " + Commander.MyCodeInfo.SettingArea.Size);
                Commander.ResetToAppCode(false);
                ErrCode = ExecutionErrCode.programMatrixDataSizeNotMatched;
                return false;
            }

            if (!Commander.Write(Commander.MyCodeInfo.SettingArea.StartAddr, LoadedDataSize, LoadedBuffer))
            {
                Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                Commander.ResetToAppCode(false);
                ErrCode = ExecutionErrCode.programWriteMatrixFileFailed;
                return false;
            }
            Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");

            // Verify(false) leaves the chip in boot code; one of the resets below takes it back.
            if (!Verify(false))
            {
                Common.DisplayResultNextLine("Verification failed");
                Commander.ResetToAppCode(false);
                // ErrCode keeps the value Read or Verify set.
                return false;
            }
            Common.DisplayResultNextLine("Verification passed.");
            // Only this final reset has its result checked.
            if (!Commander.ResetToAppCode(true))
            {
                Common.DisplayResultNextLine("Reset to AppCode failed.");
                ErrCode = ExecutionErrCode.resetToAppCodeFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the setting area back and compares it with the loaded data. With bFind the chip
        /// is sent back to application code when it was left in boot code.
        /// </summary>
        public bool Verify(bool bFind)
        {
            if (!Read()) return false;

            bool bResult = true;
            // VerifyDataSize is always the setting area size, so this catches a loaded file of a
            // different length.
            if (LoadedDataSize != VerifyDataSize)
            {
                Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedDataSize +
                    " vs TargetBufferSize = " + VerifyDataSize);
                ErrCode = ExecutionErrCode.verifyMatrixDataSizeNotMatch;
                bResult = false;
            }
            else
            {
                // The loop stops at the first differing byte. The reported address is an offset
                // from the start of the area.
                for (long i = 0; i < LoadedDataSize; i++)
                {
                    if (LoadedBuffer[i] != VerifyBuffer[i])
                    {
                        Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") +
                            " and LoadedBufferChecksum = 0x" + LoadedChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" +
                            VerifyChecksum.ToString("X"));
                        ErrCode = ExecutionErrCode.verifyMatrixDataBufferNotMatch;
                        bResult = false;
                        break;
                    }
                }
            }

            // Program passes false and does its own reset afterwards.
            if (bFind && Commander.CurFwInfo.AppType == SkAppType.BootCode) Commander.ResetToAppCode(false);
            return bResult;
        }

        /// <summary>
        /// Reads the setting area into VerifyBuffer. A failed read leaves VerifyDataSize 0.
        /// </summary>
        public bool Read()
        {
            ErrCode = ExecutionErrCode.success;
            // Cleared first, so a failed read leaves size 0, and a later Save writes an empty
            // file.
            Array.Clear(VerifyBuffer, 0, VerifyBuffer.Length);
            VerifyDataSize = 0;
            VerifyChecksum = 0;

            if (!Commander.myDeviceDetected) FindDevice();
            if (!Commander.myDeviceDetected)
            {
                ErrCode = ExecutionErrCode.deviceNotFound;
                return false;
            }
            Commander.ResetToBootCodeForSettingIfNeeded();

            long size = Commander.MyCodeInfo.SettingArea.Size;
            if (!Commander.Read(Commander.MyCodeInfo.SettingArea.StartAddr, size, VerifyBuffer))
            {
                ErrCode = ExecutionErrCode.readMatrixFileFailed;
                return false;
            }
            VerifyDataSize = size;
            VerifyChecksum = CalculateChecksum(VerifyBuffer, VerifyDataSize);
            Common.DisplayResultNextLine("Read matrix data: Size = " + VerifyDataSize + ", Checksum = 0x" +
                VerifyChecksum.ToString("X"));
            return true;
        }

        /// <summary>
        /// Writes what Read got to the file.
        /// </summary>
        public bool Save(string fileName)
        {
            try
            {
                using (FileStream f = File.Create(fileName))
                {
                    // Without a successful Read this writes zero bytes.
                    f.Write(VerifyBuffer, 0, (int)VerifyDataSize);
                }
                Common.DisplayResultNextLine("Save matrix data to file: " + fileName);
                return true;
            }
            catch (Exception)
            {
                // Any exception maps to saveMatrixFileFailed; its message is not shown.
                ErrCode = ExecutionErrCode.saveMatrixFileFailed;
                return false;
            }
        }
    }
}
