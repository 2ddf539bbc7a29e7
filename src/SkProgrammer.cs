namespace GenericHid
{
    /// <summary>
    /// Base of the programmers (Programmer for a single matrix file, Bootloader for the code,
    /// manufacturer and matrix files). It keeps the result of the last operation as an
    /// ExecutionErrCode, which a batch run reports and returns as its exit code.
    /// </summary>
    class SkProgrammer
    {
        /// <summary>
        /// Results of an operation. ExecutionErrString holds one text per member, in this order.
        /// </summary>
        public enum ExecutionErrCode
        {
            success,
            wrongPassWordOrWrongCodeFile,
            emptyFile,
            deviceNotFound,
            programCodeDataSizeNotMatched,
            programWriteCodeFileFailed,
            programMfrDataSizeNotMatched,
            programWriteMfrFileFailed,
            programMatrixDataSizeNotMatched,
            programWriteMatrixFileFailed,
            resetToAppCodeFailed,
            verifyCodeDataSizeNotMatch,
            verifyCodeDataBufferNotMatch,
            verifyMatrixDataSizeNotMatch,
            verifyMatrixDataBufferNotMatch,
            verifyMfrDataSizeNotMatch,
            verifyMfrDataBufferNotMatch,
            readMatrixFileFailed,
            readMfrFileFailed,
            saveMfrFileFailed,
            saveMatrixFileFailed,
            wrongCommand,
            tooManyParameters,
            codePassWordMissing,
            fileNotExist,
            fileNameMissing,
            exceptionFound
        }

        public static string[] ExecutionErrString =
        {
            "Success",
            "Wrong password or wrong code file",
            "Empty file",
            "Device not found",
            "Program: code data size not matched",
            "Program: writing the code file failed",
            "Program: mfr data size not matched",
            "Program: writing the mfr data file failed",
            "Program: matrix data size not matched",
            "Program: writing the matrix data file failed",
            "Reset to application code failed",
            "Verify: code data size not matched",
            "Verify: code data not matched",
            "Verify: matrix data size not matched",
            "Verify: matrix data not matched",
            "Verify: mfr data size not matched",
            "Verify: mfr data not matched",
            "Reading the matrix data failed",
            "Reading the mfr data failed",
            "Saving the mfr data file failed",
            "Saving the matrix data file failed",
            "Wrong command",
            "Too many parameters",
            "Code password missing",
            "File does not exist",
            "File name missing",
            "Exception found"
        };

        public ExecutionErrCode ErrCode = ExecutionErrCode.success;

        /// <summary>
        /// The batch exit code of a result: 0 for success, and a distinct non-zero value for each
        /// failure, its position in ExecutionErrCode.
        /// </summary>
        public static int ErrValue(ExecutionErrCode code)
        {
            return (int)code;
        }

        /// <summary>
        /// The checksum is a plain sum of unsigned bytes in a long, with no wrap. For example,
        /// bytes 0xFF and 0x02 give 0x101.
        /// </summary>
        public long CalculateChecksum(byte[] dataBuffer, long dataSize)
        {
            long checksum = 0;
            for (long i = 0; i < dataSize; i++)
            {
                checksum += dataBuffer[i];
            }
            return checksum;
        }
    }
}
