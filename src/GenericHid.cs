using System;
using System.Windows.Forms;
using System.IO;


namespace GenericHid
{
    public class GenericHid
    {
        /// <summary>
        /// global variable declaration
        /// </summary>
        #region
        internal static frmMain FrmMy;
        /// <summary>
        /// Used only by the bootloader path in Main, its header check and BootloaderResults;
        /// whatever ErrCode it holds at the end becomes the exit code.
        /// </summary>
        internal static Bootloader bootloader = new Bootloader();
        /// <summary>
        /// Used only by the single-file path in Main, HeaderCheckAndDisplay and ProgrammerResults;
        /// its final ErrCode becomes the exit code.
        /// </summary>
        internal static Programmer cMLProgrammer = new Programmer();
        #endregion


        /// <summary>
        /// This routine displays the bootloader result.
        /// </summary>
        #region
        public static void BootloaderResults()
        {
            // Prints each loaded value next to its read-back value, checksums in hex and sizes in
            // decimal, for the matrix, manufacturer and code sections so that mismatches stand
            // out.
            Common.DisplayResultNextLine("DeviceInfo: " + bootloader.Commander.DeviceInfoToString(), false);
            Common.DisplayResultNextLine("LoadedMatrixDataChecksum: 0x" + bootloader.LoadedMatrixDataChecksum.ToString("X"), false);
            Common.DisplayResultNextLine("ReadMatrixDataChecksum: 0x" + bootloader.ReadMatrixDataChecksum.ToString("X"), false);

            Common.DisplayResultNextLine("LoadedMatrixDataSize: " + bootloader.LoadedMatrixDataSize.ToString(), false);
            Common.DisplayResultNextLine("ReadMatrixDataSize: " + bootloader.ReadMatrixDataSize.ToString(), false);

            Common.DisplayResultNextLine("LoadedMfrDataChecksum: 0x" + bootloader.LoadedMfrDataChecksum.ToString("X"), false);
            Common.DisplayResultNextLine("ReadMfrDataChecksum: 0x" + bootloader.ReadMfrDataChecksum.ToString("X"), false);

            Common.DisplayResultNextLine("LoadedMfrDataSize: " + bootloader.LoadedMfrDataSize.ToString(), false);
            Common.DisplayResultNextLine("ReadMfrDataSize: " + bootloader.ReadMfrDataSize.ToString(), false);

            Common.DisplayResultNextLine("LoadedCodeChecksum: 0x" + bootloader.LoadedCodeChecksum.ToString("X"), false);
            Common.DisplayResultNextLine("ReadCodeChecksum: 0x" + bootloader.ReadCodeChecksum.ToString("X"), false);

            Common.DisplayResultNextLine("LoadedCodeSize: " + bootloader.LoadedCodeSize.ToString(), false);
            Common.DisplayResultNextLine("ReadCodeSize: " + bootloader.ReadCodeSize.ToString(), false);

            Common.DisplayResultNextLine("", false);

            // ExecutionErrString is indexed by the integer value of ErrCode, so every error code
            // must have a matching entry in that array.
            Common.DisplayResultNextLine("ReturnValue: " + SkProgrammer.ErrValue(bootloader.ErrCode).ToString() + " (" + SkProgrammer.ExecutionErrString[(int)bootloader.ErrCode] + ")", false);
        }
        #endregion

        /// <summary>
        /// This routine displays the file name.
        /// </summary>
        #region
        public static void FileNameDisplay(string MatrixDataFileName, string MfrDataFileName, string CodeFileName, string CodeFilePassword)
        {
            Common.DisplayResultNextLine("MatrixDataFileName: " + MatrixDataFileName, false);
            Common.DisplayResultNextLine("MfrDataFileName: " + MfrDataFileName, false);
            Common.DisplayResultNextLine("CodeFileName: " + CodeFileName, false);
            // The password itself is never logged; a non-empty one shows as eight asterisks and a
            // null or empty one as nothing.
            Common.DisplayResultNextLine("CodeFilePassword: " + (string.IsNullOrEmpty(CodeFilePassword) ? "" : "********"), false);
        }
        #endregion

        /// <summary>
        /// This routine does the checks for the logfile header for the automatic mode using the bootloader.
        /// This routine indicates by a return value of false that the parameters inputted are not correct.
        /// </summary>
        #region
        public static bool BootloaderHeaderCheckAndDisplay(string process, int length, string MatrixDataFileName, string MfrDataFileName, string CodeFileName)
        {
            // The separator and timestamp are written before any check, so even a rejected run
            // leaves a dated header in the log.
            Common.DisplayResultNextLine("//----------------------------------------------------------", false);
            Common.DisplayResultNextLine("DateTime: " + System.DateTime.Now.ToString(), false);

            // The switch is accepted in upper or lower case. An unknown switch sets wrongCommand
            // and returns before the argument count or files are looked at.
            if (process == "/L" || process == "/l") Common.DisplayResultNextLine("Operation: Load", false);
            else if (process == "/P" || process == "/p") Common.DisplayResultNextLine("Operation: Program and Verify", false);
            else if (process == "/V" || process == "/v") Common.DisplayResultNextLine("Operation: Verify", false);
            else if (process == "/R" || process == "/r") Common.DisplayResultNextLine("Operation: Read", false);
            else
            {
                bootloader.ErrCode = SkProgrammer.ExecutionErrCode.wrongCommand;
                return false;
            }
            // length is the full argument count including the switch. Main calls this only with 3
            // or more, so read mode passes only with exactly 3: the switch and the two data file
            // names.
            if (process == "/r" || process == "/R")
            {
                if (!(length < 4))
                {
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.tooManyParameters;
                    return false;
                }
            }
            else
            {
                //-- there are file name and code password
                if (length > 5)
                {
                    // For load, program and verify, 3 arguments means data files only and 5 means
                    // a code file plus password.
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.tooManyParameters;
                    return false;
                }

                // Four arguments means a code file was given without its password, so it is
                // rejected here before any file is checked.
                if (length == 4)
                {
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.codePassWordMissing;
                    return false;
                }

                // Existence is checked only for the non-read operations, because in read mode
                // these names are destinations for Save. On success ErrCode is left unchanged.
                if (!File.Exists(MatrixDataFileName))
                {
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.fileNotExist;
                    return false;
                }
                if (!File.Exists(MfrDataFileName))
                {
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.fileNotExist;
                    return false;
                }
                // The code file is optional and is checked only when all five arguments were
                // supplied.
                if (length == 5 && !File.Exists(CodeFileName))
                {
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.fileNotExist;
                    return false;
                }
            }
            return true;
        }
        #endregion
        /// <summary>
        /// This routine displays the cMLProgrammer result.
        /// </summary>
        #region
        public static void ProgrammerResults()
        {
            // Prints the checksum and size of the loaded buffer next to the values obtained during
            // verification, followed by the return value.
            Common.DisplayResultNextLine("DeviceInfo: " + cMLProgrammer.Commander.DeviceInfoToString(), false);
            Common.DisplayResultNextLine("LoadedBufferChecksum: 0x" + cMLProgrammer.LoadedChecksum.ToString("X"), false);
            Common.DisplayResultNextLine("VerifyChecksum: 0x" + cMLProgrammer.VerifyChecksum.ToString("X"), false);
            Common.DisplayResultNextLine("LoadedBufferSize: " + cMLProgrammer.LoadedDataSize.ToString(), false);
            Common.DisplayResultNextLine("VerifyBufferSize: " + cMLProgrammer.VerifyDataSize.ToString(), false);
            Common.DisplayResultNextLine("", false);
            Common.DisplayResultNextLine("ReturnValue: " + SkProgrammer.ErrValue(cMLProgrammer.ErrCode).ToString() + " (" + SkProgrammer.ExecutionErrString[(int)cMLProgrammer.ErrCode] + ")", false);
        }
        #endregion

        /// <summary>
        /// This routine does the checks for the logfile header for the automatic mode.
        /// This routine indicates by a return value of false that the parameters inputted are not correct.
        /// </summary>
        #region 
        public static bool HeaderCheckAndDisplay(string process, string fileName)
        {
            // Writes the same header as the bootloader check, and it is written even when
            // validation fails.
            Common.DisplayResultNextLine("//----------------------------------------------------------", false);
            Common.DisplayResultNextLine("DateTime: " + System.DateTime.Now.ToString(), false);

            if (process == "/L" || process == "/l") Common.DisplayResultNextLine("Operation: Load", false);
            else if (process == "/P" || process == "/p") Common.DisplayResultNextLine("Operation: Program and Verify", false);
            else if (process == "/V" || process == "/v") Common.DisplayResultNextLine("Operation: Verify", false);
            else if (process == "/R" || process == "/r") Common.DisplayResultNextLine("Operation: Read", false);
            else
            {
                // The switch is validated first, so an unknown switch reports wrongCommand even
                // when the file name is also missing.
                cMLProgrammer.ErrCode = SkProgrammer.ExecutionErrCode.wrongCommand;
                return false;
            }

            // Main passes an empty name when only the switch was given; for example, "/P" alone
            // ends here with fileNameMissing.
            if (fileName == "")
            {
                cMLProgrammer.ErrCode = SkProgrammer.ExecutionErrCode.fileNameMissing;
                return false;
            }
            else
            {
                // Read mode writes to this file via Save, so it does not need to exist yet.
                if ((process != "/R") && (process != "/r"))
                {
                    if (!File.Exists(fileName))
                    {
                        cMLProgrammer.ErrCode = SkProgrammer.ExecutionErrCode.fileNotExist;
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion
        /// <summary>
        /// Windows Forms requires the single-threaded apartment on the thread that runs the form.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            //--for GUI if no parameters.
            if (args.Length == 0)
            {
                // The indicator is set before the form is created, so other code can tell GUI mode
                // from batch mode.
                globals.guiIndicator = true;
                FrmMy = new frmMain();
                Application.Run(FrmMy);
                return 0;
            }
            // Each batch run starts with a fresh report file rather than appending to the previous
            // one.
            globals.guiIndicator = false;
            //-- for batch mode with parameters, delete the logfile.
            File.Delete(Common.ReportFileName);

            //---------------------- continuous mode, not using bootloader. ---------------------
            if (args.Length < 3)  //-- there are only 2 parameters.
            {
                //---------- don't display if file name not exist.
                string locName = "";
                // With only the switch, locName stays empty and the header check rejects it with
                // fileNameMissing.
                if (args.Length > 1) locName = args[1];

                //-- if parameters not correct, then exit this routine.
                if (!HeaderCheckAndDisplay(args[0], locName))
                {
                    FileNameDisplay(locName, "", "", "");
                    Common.DisplayResultNextLine("", false);
                    Common.DisplayResultNextLine("/*", false);
                    Common.DisplayResultNextLine("*/", false);
                    Common.DisplayResultNextLine("", false);
                    ProgrammerResults();
                    return SkProgrammer.ErrValue(cMLProgrammer.ErrCode);
                }

                //--------- otherwise continue.
                FileNameDisplay(locName, "", "", "");
                Common.DisplayResultNextLine("", false);
                Common.DisplayResultNextLine("/*", false);

                // Every operation runs inside this try. Any exception is logged with its message
                // and throwing method, and is turned into exceptionFound so the exit code reports
                // it.
                try
                {
                    //---------------- Load only mode. ---------------
                    if (args[0] == "/L" || args[0] == "/l")
                    {
                        // The result of Load is not used here; the outcome reaches the log only
                        // through the programmer's own state.
                        cMLProgrammer.Load(locName);
                    }

                    //-------------- Load and program mode. ---------
                    else if (args[0] == "/P" || args[0] == "/p")
                    {
                        // Programming runs only after a successful load, so a bad file never
                        // reaches the device.
                        if (cMLProgrammer.Load(locName))
                        {
                            cMLProgrammer.Program();
                        }
                    }

                    //-------------- Load and verify mode. ----------
                    else if (args[0] == "/V" || args[0] == "/v")
                    {
                        if (cMLProgrammer.Load(locName))
                        {
                            cMLProgrammer.Verify(true);
                        }
                    }

                    //-------------- Read mode. ----------
                    else if (args[0] == "/R" || args[0] == "/r")
                    {
                        // The device is read first and the data is saved to locName only if the
                        // read succeeded.
                        if (cMLProgrammer.Read())
                        {
                            cMLProgrammer.Save(locName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.DisplayResultNextLine("Exception: " + ex.Message + System.Environment.NewLine + "in method " + ex.TargetSite.Name, false);
                    cMLProgrammer.ErrCode = SkProgrammer.ExecutionErrCode.exceptionFound;
                }

                Common.DisplayResultNextLine("*/", false);
                Common.DisplayResultNextLine("", false);
                ProgrammerResults();
                // The exit code comes from ErrValue of whatever ErrCode the header check or the
                // operations left behind.
                return SkProgrammer.ErrValue(cMLProgrammer.ErrCode);

            }
            //---------------------- continuous mode, using bootloader. ---------------------
            else
            {
                // The bootloader path starts here. The code file and password stay empty unless
                // the arguments supply them.
                string MatrixDataFileName = args[1];
                string MfrDataFileName = args[2];
                string CodeFileName = "";
                string CodeFilePassword = "";
                // With 4 arguments only the code file is taken. For load, program and verify the
                // header check then rejects it with codePassWordMissing, and for read with
                // tooManyParameters.
                if (args.Length == 4)
                {
                    CodeFileName = args[3];
                }
                // With 5 or more arguments both the code file and password are taken, and the
                // header check rejects anything above 5.
                if (!(args.Length < 5))
                {
                    CodeFileName = args[3];
                    CodeFilePassword = args[4];
                }

                //-- if parameters not correct, then exit this routine.
                if (!BootloaderHeaderCheckAndDisplay(args[0], args.Length, MatrixDataFileName, MfrDataFileName, CodeFileName))
                {
                    FileNameDisplay(MatrixDataFileName, MfrDataFileName, CodeFileName, CodeFilePassword);
                    Common.DisplayResultNextLine("", false);
                    Common.DisplayResultNextLine("/*", false);
                    Common.DisplayResultNextLine("*/", false);
                    Common.DisplayResultNextLine("", false);
                    BootloaderResults();
                    return SkProgrammer.ErrValue(bootloader.ErrCode);
                }

                //--------- otherwise continue.
                FileNameDisplay(MatrixDataFileName, MfrDataFileName, CodeFileName, CodeFilePassword);
                Common.DisplayResultNextLine("", false);
                Common.DisplayResultNextLine("/*", false);

                try
                {
                    //---------------- Load only mode. ---------------
                    if (args[0] == "/L" || args[0] == "/l")
                    {
                        // SetFiles takes the names in the reverse of command-line order: code
                        // file, password, manufacturer data, then matrix data. Loading runs only
                        // if SetFiles succeeds.
                        if (bootloader.SetFiles(CodeFileName, CodeFilePassword, MfrDataFileName, MatrixDataFileName))
                        {
                            bootloader.Load();
                        }
                    }

                    //-------------- Load and program mode. ---------
                    else if (args[0] == "/P" || args[0] == "/p")
                    {
                        if (bootloader.SetFiles(CodeFileName, CodeFilePassword, MfrDataFileName, MatrixDataFileName))
                        {
                            // Each step runs only if the previous one succeeded: SetFiles, then
                            // Load, then Program.
                            if (bootloader.Load()) bootloader.Program(false);
                        }
                    }

                    //-------------- Load and verify mode. ----------
                    else if (args[0] == "/V" || args[0] == "/v")
                    {
                        if (bootloader.SetFiles(CodeFileName, CodeFilePassword, MfrDataFileName, MatrixDataFileName))
                        {
                            // Verify runs only after the same SetFiles and Load steps used by
                            // program mode have succeeded.
                            if (bootloader.Load()) bootloader.Verify(true, false);
                        }
                    }

                    //-------------- Read mode. ----------
                    else if (args[0] == "/R" || args[0] == "/r")
                    {
                        // Read mode accepts only 3 arguments, so CodeFileName and CodeFilePassword
                        // are always empty when Save is called here.
                        if (bootloader.Read(true, false))
                        {
                            bootloader.Save(CodeFileName, CodeFilePassword, MfrDataFileName, MatrixDataFileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.DisplayResultNextLine("Exception: " + ex.Message + System.Environment.NewLine + "in method " + ex.TargetSite.Name, false);
                    bootloader.ErrCode = SkProgrammer.ExecutionErrCode.exceptionFound;
                }

                Common.DisplayResultNextLine("*/", false);
                Common.DisplayResultNextLine("", false);
                BootloaderResults();
                return SkProgrammer.ErrValue(bootloader.ErrCode);
            }
        }
    }
}
