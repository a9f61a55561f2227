// Stand-in for the firmware of one board behind the Silicon Labs USBXpress driver: it takes each
// 64-byte frame written with SI_Write and gives the frame that SI_Read then returns. A frame is
// byte 0 opcode, byte 1 size, payload from byte 2 (the layout of VeltaDex.USB.XpressMessage).
namespace VeltaDex.Hosts
{
    public abstract class XpressBoard
    {
        protected XpressBoard(string serialNumber, string description)
        {
            SerialNumber = serialNumber;
            Description = description;
        }

        /// <summary>The device's serial string (SI_GetProductString option 0); the code finds a board by its prefix.</summary>
        public string SerialNumber { get; set; }

        /// <summary>The device's description string (SI_GetProductString option 1).</summary>
        public string Description { get; set; }

        /// <summary>False: the board is gone from the bus (it neither enumerates nor answers).</summary>
        public volatile bool Plugged = true;

        /// <summary>True: the board takes frames but never answers.</summary>
        public volatile bool Mute;

        /// <summary>Answers one frame from the board's state; null when it gives no reply.</summary>
        public abstract byte[] Answer(byte[] frame);
    }
}
