// Stand-in for the printer itself: the physical state that several simulated devices share (the
// carriage's linear encoder is read by both the motion controller and the carriage board), and the
// list of simulated USBXpress boards on the bus. Tests use it to unplug a board or change the state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaDex.Hosts
{
    public static partial class Machine
    {
        /// <summary>Every simulated USBXpress board (one per subclass of XpressBoard in this assembly).</summary>
        public static readonly List<XpressBoard> XpressBoards = new List<XpressBoard>();

        /// <summary>Count of the carriage's linear encoder, as both the motion controller and the carriage board see it.</summary>
        public static int CarriageLinearEncoderCounts;

        static Machine()
        {
            Reset();
        }

        /// <summary>Puts every board back in its power-on state, plugged in.</summary>
        public static void Reset()
        {
            lock (XpressBoards)
            {
                XpressBoards.Clear();
                foreach (Type type in typeof(Machine).Assembly.GetTypes()
                    .Where(t => t.IsSubclassOf(typeof(XpressBoard)) && !t.IsAbstract))
                {
                    XpressBoards.Add((XpressBoard)Activator.CreateInstance(type));
                }
            }
            ResetCypressBoards();
            CarriageLinearEncoderCounts = 0;
        }

        /// <summary>The simulated board of the given type.</summary>
        public static T Board<T>() where T : XpressBoard
        {
            lock (XpressBoards)
            {
                return XpressBoards.OfType<T>().First();
            }
        }
    }
}
