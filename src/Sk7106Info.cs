/*
 * Holds the boot and application info fields of the device together with its fixed flash info
 * addresses, and derives the flash layout from them by multiplying block numbers by FlashPageSize
 * to get start addresses and sizes.
 */
using System.Windows.Forms;

namespace GenericHid{
	/// <summary>
	/// Description of SK7106.
	/// </summary>
	internal struct Sk7106Info
	{	
		//SK set flash address
		public const ushort FLASH_BOOT_INFO_ADDR = 0x0024;
		public const ushort FLASH_BOOT_INFO_SIZE = 0x0009;	
		public const ushort FLASH_APP_INFO_ADDR = 0x0840;
		public const ushort FLASH_APP_INFO_SIZE = 0x0009;
		public const ushort DEVICE_ID = 0x0E01;
		
		public ushort  BootFwPartNo;
		public byte    BootFwVersion;
        public byte    BootFwRevision;
        public byte    FlashPageSize;
	    public byte    AppBlockStart;
	    public byte    SettingBlock;
	    public byte    SettingLength;
	    public ushort AppFwPartNo;
        public byte   AppFwVersion;
        public byte   AppFwRevision;

        public int AppFlashSize
        {
            // The application region runs from AppBlockStart up to the setting block. For example,
            // AppBlockStart 2, SettingBlock 10 and FlashPageSize 64 give (10 - 2) * 64 = 512,
            // computed as int.
            get { return (SettingBlock - AppBlockStart) * FlashPageSize; }
        }

        public int AppFlashStartAddr
        {
            get { return ((AppBlockStart) * FlashPageSize); }
        }
        public int MfrFlashSize
        {
            get { return SettingLength; }
        }
        public int MfrFlashStartAddr
        {
            get { return ((SettingBlock) * FlashPageSize); }
        }
    }

}
