/*
 * Enumerations that give names to the numeric codes of a firmware burning and keyboard-controller
 * protocol: flash operations, SMBus command, event and update-status bytes, communication types
 * and protocols, HID-over-I2C commands and statuses, error codes, Sk6100 adapter commands and
 * reset targets. The file has no behaviour, only definitions. Most members carry explicit values,
 * so each name stays tied to a fixed number. Members without a value take the previous value plus
 * one, so inserting or reordering such lines changes the numbers of the members after them.
 */
namespace GenericHid
{
    /// <summary>
    /// Implicit values: GetInfo is 0, Write is 1 and Read is 2.
    /// </summary>
    public enum Sk51FlashOperation
    {
        GetInfo,
        Write,
        Read
    };

    /// <summary>
    /// Command bytes, not in numeric order. The general commands come first and the firmware-update
    /// group follows the inner comment.
    /// </summary>
    internal enum SkSmbusCmdCode
    {
        SMBUS_KBC_CMD_READ_EVENTS = 0x82,
        SMBUS_KBC_CMD_RESET = 0xC0,
        SMBUS_KBC_CMD_GET_DEV_INFO = 0xC1,
        SMBUS_KBC_CMD_FWU_INIT = 0x90,
        SMBUS_KBC_CMD_SET_LEDS = 0x83,
        SMBUS_KBC_CMD_BACKLIT_RESET_TIMER = 0x8C,
        SMBUS_KBC_CMD_BACKLIT_SET_TIMEOUT = 0x94,
        SMBUS_KBC_CMD_BACKLIT_TOGGLE_AUTO_ON = 0x95,
        SMBUS_KBC_CMD_CALC_CHECKSUM = 0xC2,
        SMBUS_KBC_CMD_BACKLIT_SET_PERIOD_DUTY = 0xC5,
        SMBUS_KBC_CMD_PS2_RELAY = 0xC6,
        /*
         * FW Update commands
         */
        SMBUS_KBC_CMD_FWU_UPDATE = 0x91,
        SMBUS_KBC_CMD_FWU_DONE = 0x92,
        /// <summary>
        /// This member and SMBUS_KBC_CMD_CALC_CHECKSUM both equal 0xC2. C# allows this, but
        /// equality tests cannot tell them apart, and converting 0xC2 back to a name may give
        /// either one.
        /// </summary>
        SMBUS_KBC_CMD_FWU_CALC_CHECKSUM = 0xC2, /* The same with SMBUS_KBC_CMD_CALC_CHECKSUM */
        SMBUS_KBC_CMD_FWU_SET_ADDR = 0xC3,
        SMBUS_KBC_CMD_FWU_READ_DATA = 0xC4,
        SMBUS_KBC_CMD_FWU_SET_PASSWORD = 0xC7
    };

    /* Event Definitions */
    internal enum SkSmbusEvent
    {
        /// <summary>
        /// Event codes run from 0x00 to 0x08, then jump to 0x12 for the mouse and relay events.
        /// </summary>
        SMBUS_KBC_EVENT_KEY_STROKE          = 0x00, /* Key */
        SMBUS_KBC_EVENT_PS2_TOUCHPAD        = 0x01, /* PS2 data */
        SMBUS_KBC_EVENT_POWER               = 0x02, /* Power switch */
        SMBUS_KBC_EVENT_GPI                 = 0x03, /* GPI status */
        SMBUS_KBC_EVENT_RESET_COMPLETE      = 0x04, /* Controller reset complete */
        SMBUS_KBC_EVENT_I2C_RELAY_COMPLETE  = 0x05, /* I2C relay complete */
        SMBUS_KBC_EVENT_FWU_STATUS          = 0x06, /* Firmware update status */
        SMBUS_KBC_EVENT_BACKLIT_OFF         = 0x07, /* Backlight turns off */
        SMBUS_KBC_EVENT_PROD_INFO_STATUS    = 0x08,
        SMBUS_KBC_EVENT_PS2_STD_MOUSE       = 0x12, /* Standard PS2 Mouse (3-byte) */
        SMBUS_KBC_EVENT_PS2_WHEEL_MOUSE     = 0x13, /* PS2 Mouse with wheel (4-byte) */
        SMBUS_KBC_EVENT_PS2_5BTN_MOUSE      = 0x14, /* PS2 Mouse with 5-button support (5-byte) */
        SMBUS_KBC_EVENT_CHECKSUM            = 0x15, /* Checksum */
        SMBUS_KBC_EVENT_PS2_RELAY_COMPLETE  = 0x16, /* PS2 relay protocol performed complete */
        /// <summary>
        /// 0xFF marks an empty event buffer, not a real event. SkSmbusFwuStatusCode uses the same
        /// convention.
        /// </summary>
        SMBUS_KBC_EVENT_BUFFER_EMPTY        = 0xFF  /* Event buffer empty */
    };

    /* FWU Status Definitions */
    internal enum SkSmbusFwuStatusCode
    {
        SMBUS_KBC_FWU_READY_FOR_UPDATE      = 0x01,
        SMBUS_KBC_FWU_PROGRESS_OK           = 0x02,
        SMBUS_KBC_FWU_PROGRAM_ERROR         = 0x03,
        SMBUS_KBC_FWU_INTERNAL_ERROR        = 0x04,
        SMBUS_KBC_FWU_PROGRAM_DONE          = 0x05,
        SMBUS_KBC_FWU_COMPLETE              = 0x06,
        SMBUS_KBC_FWU_CHECKSUM              = 0x07,
        /// <summary>
        /// 0xFF here mirrors SMBUS_KBC_EVENT_BUFFER_EMPTY and means no update status is pending.
        /// </summary>
        SMBUS_KBC_FWU_BUFFER_EMPTY          = 0xFF
    };

    /* Communication type for every command */
    internal enum SkCommunicationType
    {
        /// <summary>
        /// Every member has an explicit value from 0 to 7, so adding members between them does not
        /// renumber the existing ones.
        /// </summary>
        FEATURE_CMD = 0,
        ADAPTER_DIRECT = 1,
        SMBUS_READ_WORD_DATA = 2,
        SMBUS_WRITE_WORD_DATA = 3,
        SMBUS_BLOCK_WRITE = 4,
        SMBUS_BLOCK_READ = 5,
        HID_OVER_I2C_FEATURE_CMD = 6,
        HID_OVER_I2C_OUTPUT_REPORT = 7
    };

    internal enum SkCommunicationProtocol
    {
        /// <summary>
        /// Implicit numbering runs from 0 (SMBUS_BOOT) to 9 (UPDI_SPI). UNKNOWN is pinned at 255,
        /// so new protocols can be appended after UPDI_SPI without reaching it.
        /// </summary>
        SMBUS_BOOT,
        SMBUS_SHARED_UPGRADE_BOOT,
        HID_OVER_I2C_BOOT,
        HID_OVER_I2C_SHARED_UPGRADE_BOOT,
        USB_SK51XX_SETTING_ONLY,
        USB_SK52XX_BOOT,
        USB_SK52XX_SHARED_BOOT,
        USB_EXTENDED,
        SPI,
        UPDI_SPI,
        UNKNOWN = 255
    };

    /* HID_OVER_I2C Command Code */
    internal enum SkHidOverI2cCmdCode
    {
        /// <summary>
        /// Implicit increments from 0x80 give CMD_GET_DEV_INFO 0x81, CMD_FLASHOP_GET_STATUS 0x82
        /// and CMD_FLASHOP_SET_PASSWORD 0x83.
        /// </summary>
        CMD_RESET = 0x80,
        CMD_GET_DEV_INFO,
        CMD_FLASHOP_GET_STATUS,
        CMD_FLASHOP_SET_PASSWORD,
        CMD_FLASHOP_SET_SIGNATURE = 0x87,
        /// <summary>
        /// The explicit 0x84 restarts counting after CMD_FLASHOP_SET_SIGNATURE (0x87), so
        /// CMD_FLASHOP_WRITE_PAGE is 0x85 and CMD_FLASHOP_READ_PAGE is 0x86. Moving these lines
        /// would change those values.
        /// </summary>
        CMD_FLASHOP_ERASE_PAGE = 0x84,
        CMD_FLASHOP_WRITE_PAGE,
        CMD_FLASHOP_READ_PAGE,
        CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88,
    };

    /* HID_OVER_I2C Command Status */
    internal enum  SkHidOverI2cErrCode
    {
        /// <summary>
        /// Each code equals the like-named SkErrCode value, for example 0x01, 0x03 and 0x06.
        /// </summary>
        OK                      = 0x00,     /* OK */
        INVALID_ADDRESS         = 0x01,     /* invalid flash address        */    
        INVALID_PARAMETER       = 0x03,     /* invalid parameter(s)         */
        UNKNOWN_CMD             = 0x06,     /* unknown command              */
        PS2_RELAY_COMM_ERR      = 0x07,     /* PS/2 relay communication error */
        FLASHOP_IS_BUSY         = 0x08,
    };
    
    /// <summary>
    /// Codes 0 to 0xA are consecutive, while ERR_TIMEOUT and ERR_NO_FEATURE_SUPPORT jump to 0x30
    /// and 0x31.
    /// </summary>
    internal enum SkErrCode
    {
        ERR_OK                      = 0,
        ERR_INVALID_ADDRESS         = 1,    /* invalid flash address        */    
        ERR_WRONG_PASSWORD          = 2,    /* wrong flash password         */
        ERR_INVALID_PARAMETER       = 3,    /* invalid parameter(s)         */
        ERR_WRITE_ERROR             = 4,    /* Write error                  */
        ERR_READ_ERROR              = 5,    
        ERR_UNKNOWN_COMMAND         = 6,    /* unknown command              */
        ERR_PS2_COMM                = 7,    /* PS/2 relay communication error */
        ERR_FLASH_IN_OPERATION      = 8,    
        ERR_PS2_BUSY                = 9,
        ERR_TASK_IN_PROCESS         = 0xA,
        ERR_TIMEOUT                 = 0x30,
        ERR_NO_FEATURE_SUPPORT      = 0x31
    }

    public enum Sk6100ErrCode
    {
        ERR_OK              = 0,
        ERR_INVALID_COMMAND = 1,
        ERR_WRONG_LENGTH    = 2,
        ERR_TIMEOUT         = 3,
    }
    
    /// <summary>
    /// Request codes are even decimal numbers from 130 to 172 in steps of two, with 138 to 142
    /// unused. Only the two report codes, 129 and 175, are odd.
    /// </summary>
    public enum Sk6100CmdCode
    {
        CMD_RESET                       = (130),
        CMD_GET_DEVICE_INFO             = (132),
        CMD_SET_CONTROL_PARAMETER       = (134),
        CMD_READ_CONTROL_PARAMETER      = (136),
        CMD_SMBUS_QUICK                 = (144),
        CMD_SMBUS_READ_BYTE             = (146),
        CMD_SMBUS_WRITE_BYTE            = (148),
        CMD_SMBUS_READ_BYTE_DATA        = (150),
        CMD_SMBUS_READ_WORD_DATA        = (152),
        CMD_SMBUS_WRITE_BYTE_DATA       = (154),
        CMD_SMBUS_WRITE_WORD_DATA       = (156),
        CMD_SMBUS_PROCESS_CALL          = (158),
        CMD_SMBUS_READ_BLOCK_DATA       = (160),
        CMD_SMBUS_WRITE_BLOCK_DATA      = (162),
        CMD_SMBUS_BLOCK_WRITE_BLOCK_READ = (164),
        CMD_I2C_BLOCK_READ              = (166),
        CMD_I2C_BLOCK_READ_2CMD         = (168),
        CMD_I2C_BLOCK_WRITE             = (170),
        CMD_I2C_BLOCK_WRITE_READ        = (172),
        /* Adapter Command and Error Codes */
        CMD_CORRUPTED_COMMAND_REPORT    = 129, /* Command == 0x81 */
        CMD_I2C_INTERRUPT_REPORT        = 175  /* Command == 0xAF */
    }

    /// <summary>
    /// Implicit values: PowerOnReset is 0, ResetToBoot is 1 and ResetToHoltekBoot is 2.
    /// </summary>
    public enum SkResetTo
    {
        PowerOnReset,
        ResetToBoot,
        ResetToHoltekBoot
    }
}
