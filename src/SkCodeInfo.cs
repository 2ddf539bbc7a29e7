namespace GenericHid
{
    /// <summary>
    /// Firmware information structure.
    /// </summary>
    internal struct SkFwInfo
    {
        /// <summary>
        /// Setting PartNumber also overwrites Protocol. Any Protocol value assigned earlier is
        /// lost.
        /// </summary>
        private ushort _partNumber;

        /// <summary>
        /// Get/set the Part Number.
        /// Set this property will also set the appropriate Protocol.
        /// </summary>
        public ushort PartNumber
        {
            get
            {
                return _partNumber;
            }
            set
            {
                _partNumber = value;

                System.Collections.Generic.HashSet<ushort> USB_USBi_Extended = new System.Collections.Generic.HashSet<ushort> { 0x5213, 0x5219 };
                System.Collections.Generic.HashSet<ushort> USB_USBi_SK52XXshared_Boot = new System.Collections.Generic.HashSet<ushort> { 0x5293, 0x5211, 0x5212 };
                System.Collections.Generic.HashSet<ushort> USB_i2cSL_SK54XX_SK52XX_DualBoot_SK54XXshared_Upgrade = new System.Collections.Generic.HashSet<ushort> { 0x5294, 0x5222 };
                System.Collections.Generic.HashSet<ushort> USB_i2cSL_SK54XX_SK52XX_Boot = new System.Collections.Generic.HashSet<ushort> { 0x5290, 0x5221 };
                System.Collections.Generic.HashSet<ushort> SMBus_DualBoot_SK52XXshared_Upgrade = new System.Collections.Generic.HashSet<ushort> { 0x5295, 0x5223 };
                System.Collections.Generic.HashSet<ushort> SMBus_Boot_Only = new System.Collections.Generic.HashSet<ushort> { 0x5291, 0x5220 };

                // The first matching set wins. Any other part number with high byte 0x51 is
                // setting-only. Everything else, including 0, maps to USB_SK52XX_BOOT.
                if (USB_USBi_Extended.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.USB_EXTENDED;
                else if (USB_USBi_SK52XXshared_Boot.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT;
                else if (USB_i2cSL_SK54XX_SK52XX_DualBoot_SK54XXshared_Upgrade.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.HID_OVER_I2C_SHARED_UPGRADE_BOOT;
                else if (USB_i2cSL_SK54XX_SK52XX_Boot.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.HID_OVER_I2C_BOOT;
                else if (SMBus_DualBoot_SK52XXshared_Upgrade.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.SMBUS_SHARED_UPGRADE_BOOT;
                else if (SMBus_Boot_Only.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.SMBUS_BOOT;
                else if (_partNumber / 0x100 == 0x51)   //SK51XX part numbers
                    Protocol = SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY;
                else
                    Protocol = SkCommunicationProtocol.USB_SK52XX_BOOT;
            }
        }

        /// <summary>
        /// firmware version in BCD format.
        /// </summary>
        public int Version;

        /// <summary>
        /// firmware revision in BCD format.
        /// </summary>
        public byte Revision;

        /// <summary>
        /// Firmware type: Boot code, app code or upgrade code.
        /// </summary>
        public SkAppType AppType;

        /// <summary>
        /// Communication protocol the firmware utilize.
        /// </summary>
        public SkCommunicationProtocol Protocol;

        /// <summary>
        /// Clear all firmware info.
        /// </summary>
        public void Clear()
        {
            // PartNumber must be set before Protocol. Otherwise its setter would replace UNKNOWN.
            PartNumber = 0;
            Version = 0;
            Revision = 0;
            AppType = SkAppType.AppCode;
            Protocol = SkCommunicationProtocol.UNKNOWN;
        }
    }

    /// <summary>
    /// Code features structure.
    /// </summary>
    internal struct SkAreaFeatures
    {
        /// <summary>
        /// Whether area has code.
        /// </summary>
        public bool HasData;

        /// <summary>
        /// Method to update area.
        /// </summary>
        public SkAreaUpgradeMethod UpgradeMethod;

        /// <summary>
        /// Where is the area location.
        /// </summary>
        public SkAreaLocation Location;

        /// <summary>
        /// Get area features data from the byte.
        /// </summary>
        /// <param name="featureByte">The byte storags area features data</param>
        public void Set(byte featureByte)
        {
            HasData = false;
            // Bit 0 holds HasData, and bits 1 to 3 hold the upgrade method.
            if ((featureByte & 0x01) != 0)
            {
                HasData = true;
            }

            UpgradeMethod = (SkAreaUpgradeMethod)((featureByte >> 1) & 7);
            // Bits 4 and 5 hold the location.
            Location = (SkAreaLocation)((featureByte >> 4) & 3);
        }
    }

    /// <summary>
    /// Sequential memory range.
    /// </summary>
    internal struct SkArea
    {
        /// <summary>
        /// Area features.
        /// </summary>
        public SkAreaFeatures Features;

        /// <summary>
        /// Start memory address.
        /// </summary>
        public long StartAddr;

        /// <summary>
        /// End memory address.
        /// </summary>
        public long EndAddr;

        /// <summary>
        /// Area Size / Length.
        /// </summary>
        public long Size
        {
            get
            {
                // Inclusive range. For example, 0x700..0x3FFE gives 0x38FF bytes. A cleared area
                // gives 1.
                return EndAddr - StartAddr + 1;
            }
        }

        /// <summary>
        /// 16-bit Checksum value get from the memory.
        /// </summary>
        public ushort StoredChecksum;

        /// <summary>
        /// 16-bit Checksum value calculated by Running Sum method.
        /// </summary>
        public ushort CalculatedChecksum;

        /// <summary>
        /// Is Area Valid (Storedf checksum and calculated checksum are equal.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // After Clear, stored is 0 and calculated is 0xFFFF. The area therefore reads as
                // invalid until both are set.
                return (StoredChecksum == CalculatedChecksum);
            }
        }

        /// <summary>
        /// Clear all storage area information.
        /// </summary>
        public void Clear()
        {
            StartAddr = 0;
            EndAddr = 0;
            StoredChecksum = 0;
            CalculatedChecksum = 0xFFFF;
        }
    }

    /// <summary>
    /// All of the infomation about the target devices.
    /// </summary>
    internal class SkCodeInfo
    {
        /// <summary>
        /// Flash memory read/write length in Byte, which determines when a read or write operation completes. Usually this is the page size of the Flash memory.
        /// </summary>
        public int FlashPageSize;

        /// <summary>
        /// Whether flash addresses are counted in words.
        /// </summary>
        public bool IsFlashAddressInWord;

        /// <summary>
        /// Boot firmware information.
        /// </summary>
        public SkFwInfo BootFwInfo = new SkFwInfo();

        /// <summary>
        /// Application firmware information.
        /// </summary>
        public SkFwInfo AppFwInfo = new SkFwInfo();

        /// <summary>
        /// Upgrade firmware information.
        /// </summary>
        public SkFwInfo UpgradeFwInfo = new SkFwInfo();

        /// <summary>
        /// Header area
        /// </summary>
        public SkArea HeaderArea = new SkArea();
        /// <summary>
        /// Boot area.
        /// </summary>
        public SkArea BootArea = new SkArea();
        /// <summary>
        /// Manufacture area.
        /// </summary>
        public SkArea MfrArea = new SkArea();
        /// <summary>
        /// Settings area.
        /// </summary>
        public SkArea SettingArea = new SkArea();
        /// <summary>
        /// Application code area.
        /// </summary>
        public SkArea AppArea = new SkArea();
        /// <summary>
        /// Upgrade code area
        /// </summary>
        public SkArea UpgradeArea = new SkArea();

        /// <summary>
        /// Signature address in bytes.
        /// </summary>
        public long SignatureAddr;

        /// <summary>
        /// Check if user settings area is within application code area.
        /// </summary>
        public bool IsSettingInApp
        {
            get
            {
                // Inclusive containment check. The index properties below are meaningful only when
                // it holds.
                return ((SettingArea.StartAddr >= AppArea.StartAddr) && (SettingArea.EndAddr <= AppArea.EndAddr));
            }
        }

        /// <summary>
        /// User settings start index in the application code buffer.
        /// </summary>
        public long SettingInAppStartIndex
        {
            get
            {
                return (SettingArea.StartAddr - AppArea.StartAddr);
            }
        }

        /// <summary>
        /// User settings end index in the application code buffer.
        /// </summary>
        public long SettingInAppEndIndex
        {
            get
            {
                return (SettingArea.EndAddr - AppArea.StartAddr);
            }
        }

        /// <summary>
        /// Check of manufacture area is within user setting area.
        /// </summary>
        public bool IsMfrInSetting
        {
            get
            {
                // Inclusive containment check. The index properties below are meaningful only when
                // it holds.
                return ((MfrArea.StartAddr >= SettingArea.StartAddr) && (MfrArea.EndAddr <= SettingArea.EndAddr));
            }
        }

        /// <summary>
        /// Manufacture area start index in the user setting buffer.
        /// </summary>
        public long MfrInSettingStartIndex
        {
            get
            {
                return MfrArea.StartAddr - SettingArea.StartAddr;
            }
        }

        /// <summary>
        /// Manufacture area end index in the user setting buffer.
        /// </summary>
        public long MfrInSettingEndIndex
        {
            get
            {
                return MfrArea.EndAddr - SettingArea.StartAddr;
            }
        }

        /// <summary>
        /// Application Checksum location in Bytes.
        /// The location in the App Code that stores a 2-byte checksum when writing new firmware into the device.
        /// </summary>
        public long AppChecksumAddr
        {
            get
            {
                // Keyed on the boot part number. For example, 0x5291 with app start 0x700 gives
                // 0x704. The default uses the last two bytes before EndAddr - 1.
                switch (BootFwInfo.PartNumber)
                {
                    case 0x5292:
                        return AppArea.StartAddr + 12;
                    case 0x5291:
                        return AppArea.StartAddr + 4;
                    default:
                        return AppArea.EndAddr - 2;
                }
            }
        }

        /// <summary>
        /// Application checksum location in App Code buffer.
        /// The index from the start of the App Code buffer to store a 2-byte checksum when writing new firmware into the device.
        /// </summary>
        public long AppChecksumInAppIndex
        {
            get
            {
                return AppChecksumAddr - AppArea.StartAddr;
            }
        }

        /// <summary>
        /// Check if the last 2 bytes of the AppCode is the checksum,
        /// This is to avoid a newly build firmware file(with the last 2 bytes to store the checksum) send to a device with dual boot overhead.
        /// </summary>
        public bool IsAppChecksumLastWord
        {
            get
            {
                // True only in the default case of AppChecksumAddr.
                return (AppChecksumAddr == AppArea.EndAddr - 2);
            }
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public SkCodeInfo()
        {
            Clear();
        }

        /// <summary>
        /// Clear all areas/overhead information.
        /// </summary>
        public void Clear()
        {
            FlashPageSize = 0;
            SignatureAddr = 0;

            // The areas are fields rather than properties, so Clear and direct member assignments
            // change these structs in place.
            HeaderArea.Clear();
            BootArea.Clear();
            MfrArea.Clear();
            SettingArea.Clear();
            AppArea.Clear();

            BootFwInfo.Clear();
            AppFwInfo.Clear();
            UpgradeFwInfo.Clear();
            UpgradeArea.Clear();
        }
    }
}
