using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Opcodes of the Iris ink module, numbered as on the heater board.
    /// </summary>
    internal enum IMOpCode : int
    {
        NoMessage = 0,
        UsbCommTest = 0x01,
        SetFilterCount = 0x02,
        SetHeaterConfig = 0x03,
        SetSupplyConfig = 0x04,
        GetFilterCount = 0x05,
        GetHeaterConfig = 0x06,
        GetSupplyConfig = 0x07,
        GetData = 0x08,
        SetOutput = 0x09,
        SetEnables = 0x0a,
    }

    internal static class IMMessage
    {
        /// <summary>
        /// Every IM message goes out and comes back as one frame of this size.
        /// </summary>
        public const byte USB_MSG_SIZE = 64;
    }

    /// <summary>
    /// Sets the board's reading filter count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetFilterCountRequest : XpressMessage
    {
        public byte FilterCount;

        public IMSetFilterCountRequest()
            : base((byte)IMOpCode.SetFilterCount, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Asks for the filter count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMGetFilterCountRequest : XpressMessage
    {
        public IMGetFilterCountRequest()
            : base((byte)IMOpCode.GetFilterCount, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to both filter-count requests.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMFilterCountResponse : XpressMessage
    {
        public IMFilterCountResponse()
            : base((byte)IMOpCode.GetFilterCount, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// The cutoff followed by the three heaters' PID settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetHeaterConfigRequest : XpressMessage
    {
        public short HeaterCutoff;
        public PIDSetting Heater0;
        public PIDSetting Heater1;
        public PIDSetting Heater2;

        public IMSetHeaterConfigRequest()
            : base((byte)IMOpCode.SetHeaterConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Asks for the heater config.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMGetHeaterConfigRequest : XpressMessage
    {
        public IMGetHeaterConfigRequest()
            : base((byte)IMOpCode.GetHeaterConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to both heater-config requests.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMHeaterConfigResponse : XpressMessage
    {
        public IMHeaterConfigResponse()
            : base((byte)IMOpCode.GetHeaterConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Each supply's offset followed by its PID setting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetSupplyConfigRequest : XpressMessage
    {
        public short Supply0HeaterOffset;
        public PIDSetting Supply0;
        public short Supply1HeaterOffset;
        public PIDSetting Supply1;

        public IMSetSupplyConfigRequest()
            : base((byte)IMOpCode.SetSupplyConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Asks for the supply config.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMGetSupplyConfigRequest : XpressMessage
    {
        public IMGetSupplyConfigRequest()
            : base((byte)IMOpCode.GetSupplyConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to both supply-config requests.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSupplyConfigResponse : XpressMessage
    {
        public IMSupplyConfigResponse()
            : base((byte)IMOpCode.GetSupplyConfig, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Carries the two head temperatures, in counts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMGetDataRequest : XpressMessage
    {
        public short Temp0;
        public short Temp1;

        public IMGetDataRequest()
            : base((byte)IMOpCode.GetData, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to the data request.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMGetDataResponse : XpressMessage
    {
        public IMGetDataResponse()
            : base((byte)IMOpCode.GetData, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Switches one output: Index selects it, Output is 1 for on and 0 for off.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetOutputRequest : XpressMessage
    {
        public byte Index;
        public byte Output;

        public IMSetOutputRequest()
            : base((byte)IMOpCode.SetOutput, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to the output request.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetOutputResponse : XpressMessage
    {
        public IMSetOutputResponse()
            : base((byte)IMOpCode.SetOutput, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// One byte per heater, 1 enabled and 0 disabled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetEnableRequest : XpressMessage
    {
        public byte InkHeaterEnable;
        public byte WaterHeater0Enable;
        public byte WaterHeater1Enable;

        public IMSetEnableRequest()
            : base((byte)IMOpCode.SetEnables, IMMessage.USB_MSG_SIZE)
        { }
    }

    /// <summary>
    /// Reply to the enable request.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IMSetEnableResponse : XpressMessage
    {
        public IMSetEnableResponse()
            : base((byte)IMOpCode.SetEnables, IMMessage.USB_MSG_SIZE)
        { }
    }
}
