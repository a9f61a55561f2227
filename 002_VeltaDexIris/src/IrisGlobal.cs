/*
 * Declares shared enumerations for the Iris code: bulb, fan, ink, print direction, motion message,
 * relay, shutter and ink sensor states. Most are int enums numbered from zero. ShutterMode,
 * ShutterStatus and ZenlaVoInkLevelStatus are bit flags meant to be combined.
 */
using System;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    #region Bulb enumerated types
    /// <summary>
    /// Values run 0 through 7 in declaration order, so inserting a member renumbers every one after
    /// it.
    /// </summary>
    public enum BulbState : int
    {
        Off = 0,
        Ignition,
        WarmUp,
        On,
        CoolingFan,
        CoolingNoIgnition,
        IgnitionInterrupt,
        CoolingNoIgnitionFanOn,
    }
    #endregion Bulb enumerated types

    #region Fan enumerated types
    public enum FanState : int
    {
        Off = 0,
        On,
    }
    #endregion Fan enumerated types

    #region Ink State
    /// <summary>
    /// Low is 0, so a default InkState reads as Low.
    /// </summary>
    public enum InkState : int
    {
        Low = 0,
        High,
    }
    #endregion Ink State

    #region ModeDirection enumerated types
    public enum ModeDirection : int
    {
        Unidirectional = 0,
        Bidirectional,
    }
    #endregion ModeDirection enumerated types

    #region Motion enumerated types
    public enum MotionCommandMsgType : int
    {
        NoMessage = 0,
        USBCommunicationTest,
        MotionControlMessage,
        MotionStatusMessage
    }
    #endregion Motion enumerated types

    #region Relay enumerated types
    /// <summary>
    /// Opcodes are the raw byte values 0x00, 0xFE and 0xFF.
    /// </summary>
    public enum RelayOpcode : int
    {
        RelayOffOpcode = (int)0x00,
        RelayOnOpcode = (int)0xfe,
        RelayNoOp = (int)0xff,
    }
    #endregion Relay enumerated types

    #region Shutter enumerated types
    /// <summary>
    /// Bits combine: for example, FanOn | ShutterOpen | LampHighPower is 0x13, and AllDisabled (0)
    /// means no bit is set.
    /// </summary>
    [Flags]
    public enum ShutterMode : int
    {
        AllDisabled = 0x0,
        FanOn = 0x01,
        ShutterOpen = 0x02,
        ShutterForwardEnable = 0x04,
        ShutterReverseEnable = 0x08,
        LampHighPower = 0x10,
        LampForwardPWMEnable = 0x20,
        LampReversePWMEnable = 0x40,
        LampStandbyEnable = 0x80
    }
    
    /// <summary>
    /// Open is 0, so an unset ShutterState means Open.
    /// </summary>
    public enum ShutterState : int
    {
        Open = 0,
        Closed,
    }
    #endregion Shutter enumerated types

    #region Shutter Status
    [Flags]
    public enum ShutterStatus : int
    {
        /// <summary>
        /// Open and closed are separate bits, so a value can report both or neither.
        /// </summary>
        InterlockIsOk = 0x0001,
        LampIsCool = 0x0002,
        ShutterIsOpen = 0x0004,
        ShutterIsClosed = 0x0008,

    }
    #endregion Shutter Status

    #region T-Tec STATUS enumerated types

    [Flags]
    public enum ZenlaVoInkLevelStatus : int
    {
        // don't forget to add the [EnumValueDescription("text")] enumerated type,
        // to provide a proper ZenlaVoErrorMap.xml text description for GUI error reporting
        [Global.EnumValueDescription("Ink sensor dry")]
        InkSensorDry = (int)(1 << 0), // 0000 0001 = 1 = ink sensor dry
        [Global.EnumValueDescription("Ink sensor wet")]
        InkSensorWet = (int)(1 << 1), // 0000 0010 = 2 = ink sensor wet
    }

    #endregion STATUS enumerated types
}
