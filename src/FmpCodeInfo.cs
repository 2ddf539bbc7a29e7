namespace GenericHid
{
    struct Sk52AppCodeInfo
    {
        /// <summary>
        ///  PartNo of stored FW in embedded flash
        /// </summary>
        public ushort FwPartNo;
		/// <summary>
        ///  Version of stored FW in embedded flash
        /// </summary>
        public ushort FwVersion;
		/// <summary>
        ///  Revision of stored FW in embedded flash
        /// </summary>
        public byte FwRevision;
		/// <summary>
        ///  Application Type of stored FW in embedded flash
        /// </summary>
        public byte FwAppType;
        /// <summary>
        /// Checksum of the stored App Code in Embedded flash
        /// </summary>        
        public ushort AppFlashChecksum;
        /// <summary>
        /// Signature Word of the stored FW
        /// </summary>
        public ushort AppSignatureWord;
        /// <summary>
        /// <para>Address of Manufacturer Flash area start.</para>
        /// <para>- Mfr flash area is 16 bytes at the start of the data block in case of 5220</para>
        /// </summary>
        public ushort MfrFlashStartAddr;
        /// <summary>
        /// <para>Address of Application Flash area start.</para>
        /// </summary>
        public ushort AppFlashStartAddr;
        /// <summary>
        /// <para>Flash page operation size</para>
        /// <para>- size for 5220 is 32 (bytes).</para>
        /// </summary>
        public ushort FlashPageWSize;
        /// <summary>
        /// <para>DATA Block Flash Memory Block Start address.</para>
        /// <para>In Case of 5220 = 2048 (0x0800)</para>
        /// </summary>
        public ushort DbFlashBlockStartAddr;
        /// <summary>
        /// <para>DATA Block Flash Memory Block End address </para>
        /// <para>Calculated by DbFlashBlockStartAddr + DbSize - 1</para>
        /// </summary>
        public ushort DbFlashBlockEndAddr;

        public void Clear()
        {
            FwPartNo = 0;
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 0;
            FlashPageWSize = 0;
            DbFlashBlockStartAddr = 0;
            DbFlashBlockEndAddr = 0;
            MfrFlashStartAddr = 0;
        }
        public void Sk5220_V103_Settings()
        {
            // FwPartNo 21024 is the value MfrFlashEndAddr tests for the 16-byte manufacturer area.
            FwPartNo = 21024; //0x5220
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 896; // 0x380;
            FlashPageWSize = 32;
            DbFlashBlockStartAddr = 2048;

            // The data block spans 1280 bytes from 2048, so it ends at 3327 (0xCFF).
            DbFlashBlockEndAddr = (ushort)(DbFlashBlockStartAddr + 1280 - 1);
            // The manufacturer area starts the data block, so MfrInDbFlashBlockStartIndex is 0.
            MfrFlashStartAddr = DbFlashBlockStartAddr;
        }
        /// <summary>
        /// End address of application flash area
        /// </summary>
        public int AppFlashEndAddr { get { return 8191; } } // 0x1fff
        /// <summary>
        /// Size of Application area
        /// </summary>
        public int AppFlashSize { get { return AppFlashEndAddr - AppFlashStartAddr + 1; } }
        /// <summary>
        /// Mfr area end address.
        /// </summary>

        public int MfrFlashEndAddr
        {
            get
            {
                // For other part numbers, the end lands at AppFlashStartAddr - 1. MfrFlashSize is
                // then meaningless, or zero or negative when the start is above the application
                // area.
                if (FwPartNo == 21024) { return MfrFlashStartAddr + 16 - 1; }
                else return AppFlashStartAddr - 1; // as an error situation 
            }
        }
        /// <summary>
        /// <para> Mfr start index within the DataBlock flash area</para>
        /// </summary>
        public int MfrInDbFlashBlockStartIndex { get { return MfrFlashStartAddr - DbFlashBlockStartAddr; } }

        /// <summary>
        /// <para> Mfr End index within the DataBlock flash area</para>
        /// </summary>
        public int MfrInDbFlashBlockEndIndex { get { return MfrFlashEndAddr - DbFlashBlockStartAddr; } }

        /// <summary>
        /// Mfr area size
        /// </summary>
        public int MfrFlashSize { get { return MfrFlashEndAddr - MfrFlashStartAddr + 1; } }

        /// <summary>
        /// <para>DbFlashBlock area starting index in Code Buffer</para>
        /// </summary>
        public int DbFlashBlockInAppStartIndex { get { return DbFlashBlockStartAddr - AppFlashStartAddr; } }

        /// <summary>
        /// <para>DbFlashBlock area ending index in Code Buffer</para>
        /// </summary>
        public int DbFlashBlockInAppEndIndex { get { return DbFlashBlockEndAddr - AppFlashStartAddr; } }

        /// <summary>
        /// <para>DbFlashBlock area size</para>
        /// </summary>
        public int DbFlashBlockSize { get { return DbFlashBlockEndAddr - DbFlashBlockStartAddr + 1; } }
    }

    struct Sk52BootCodeInfo
    {
        /// <summary>
        ///  PartNo of stored FW in embedded flash
        /// </summary>
        public ushort FwPartNo;
        /// <summary>
        ///  Version of stored FW in embedded flash
        /// </summary>
        public ushort FwVersion;
        /// <summary>
        ///  Revision of stored FW in embedded flash
        /// </summary>
        public byte FwRevision;
        /// <summary>
        ///  Application Type of stored FW in embedded flash
        /// </summary>
        public byte FwAppType;
        /// <summary>
        /// <para>Address of Manufacturer Flash area start.</para>
        /// <para>- Mfr flash area is fixed 16 bytes in case of 5291</para>
        /// </summary>
        public ushort MfrFlashStartAddr;
        /// <summary>
        /// <para>Address of Application Flash area start.</para>
        /// </summary>
        public ushort AppFlashStartAddr;
        /// <summary>
        /// <para>Flash page operation size</para>
        /// <para>- size for 5291 is 32 (bytes).</para>
        /// </summary>
        public ushort FlashPageWSize;
        /// <summary>
        /// For SK5291, AppChecksumAddr is 2 (First 2 Words), For SK5292, Appcheckum is 6 (Fixed address in the App code)
        /// </summary>
        public int AppChecksumAddr { 
                                     get { 
                                            // 21137 equals 0x5291, the part number set by
                                            // Sk5291_V100_Settings.
                                            if ( FwPartNo == 21137) return 2;
                                            else return 6;  } 
        } 
       
        /// <summary>
        /// Clear leaves AppFlashEndAddr at 8191, so after it AppFlashSize is 8192.
        /// </summary>
        public void Clear()
        {
            FwPartNo = 0;
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 0;
            FlashPageWSize = 0;           
            MfrFlashStartAddr = 0;
        }
        public void Sk5291_V100_Settings()
        {
            FwPartNo = 0x5291; //0x5291
            FwVersion = 0;
            FwRevision = 0;
            // With a start of 2048 and part 0x5291, the manufacturer area is 2048 to 2063, which
            // is 16 bytes.
            MfrFlashStartAddr = 2048;
            AppFlashStartAddr = 896; // 0x380;
            FlashPageWSize = 32;
        }
        /// <summary>
        /// End address of application flash area.
        /// </summary>
        public int AppFlashEndAddr { get { return 8191; } } // 0x1fff
        /// <summary>
        /// Size of Application area
        /// </summary>
        public int AppFlashSize { get { return AppFlashEndAddr - AppFlashStartAddr + 1; } }
        /// <summary>
        /// Mfr area end address.
        /// </summary>
        public int MfrFlashEndAddr
        {
            get
            {
                if (FwPartNo == 21137) { return MfrFlashStartAddr + 16 - 1; }
                else return AppFlashStartAddr - 1; // as an error situation 
            }
        }
        /// <summary>
        /// Mfr area size
        /// </summary>
        public int MfrFlashSize { get { return MfrFlashEndAddr - MfrFlashStartAddr + 1; } }
    }
}
