using System;

namespace GenericHid
{
    /// <summary>
    /// Response layout for the 52-series parts: the two address fields are 16-bit, and their upper
    /// bytes are reused for CPU version and serial, so only the low byte of each is an address.
    /// </summary>
    internal struct Sk52Response
    {
        public byte OpCode;           /* op_code                                                      */
        public byte CpuType;            /* CPU_TYPE_SK52XX_HOLTEK_BOOT | CPU_TYPE_SK52XX_HOLTEK_IN_APP  */
        public ushort CurFlashOpStartAddr;  /* Upper Byte holds CpuVersion                          */
        public ushort CurFlashOpEndAddr;    /* Upper Byte holds Serial per cpu                       */
        public byte VerificationStatus; /* Verification status  (00: verifying, 01: ok, 02: fail)       */
        public ushort Checksum;           /* Checksum                                                     */
    }

    /// <summary>
    /// General response layout; addresses here are 64-bit, so no bytes are shared with version or
    /// serial data.
    /// </summary>
    internal struct SkResponse
    {
        public byte OpCode;           /* op_code                                                      */
        public byte CpuType;            /* CPU_TYPE_SK52XX_HOLTEK_BOOT | CPU_TYPE_SK52XX_HOLTEK_IN_APP  */
        public Int64 CurFlashOpStartAddr;  /* Starting address of the flash operation                      */
        public Int64 CurFlashOpEndAddr;    /* Ending address of the flash operation                        */
        public byte VerificationStatus; /* Verification status  (00: verifying, 01: ok, 02: fail)       */
        public ushort Checksum;           /* Checksum                                                     */
        public byte BlockWriteAddr;   /* Block-Write address                                          */
    }

    /// <summary>
    /// Values 0 to 5 are implicit and follow declaration order, so inserting a member renumbers
    /// every later one; UNKNOWN is pinned at 0xFF.
    /// </summary>
    internal enum SkAreaID
    {
        HEADER_AREA_ID,
        BOOT_AREA_ID,
        SETTING_AREA_ID,
        APP_AREA_ID,
        MFR_AREA_ID,
        HOLTEK_BOOT_AREA_ID,
        UNKNOWN = 0xFF
    }

    internal enum SkAreaLocation
    {
        DATA_STANDALONE,
        DATA_IN_APP,
        DATA_IN_SETTING
    }

    /// <summary>
    /// Says which firmware, if any, can rewrite an area: none, the application, or the boot code.
    /// </summary>
    internal enum SkAreaUpgradeMethod
    {
        DATA_NOT_UPGRADABLE,
        DATA_IN_APP_UPGRADABLE,
        DATA_IN_BOOT_UPGRADABLE
    }

    internal enum SkAppType
    {
        AppCode,
        BootCode,
        UpgradeCode
    }

}
