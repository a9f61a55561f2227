// Stand-in for the printer's Cypress (CyAPI) bus: the simulated FX2 boards that the CyAPI
// stand-in enumerates. Machine.Reset puts them back in their power-on state.
using System.Collections.Generic;

namespace VeltaDex.Hosts
{
    public static partial class Machine
    {
        /// <summary>Every simulated Cypress FX2 board on the bus (the carriage controller).</summary>
        public static readonly List<CarriageBoard> CypressBoards = new List<CarriageBoard>();

        /// <summary>The simulated carriage controller.</summary>
        public static CarriageBoard Carriage
        {
            get
            {
                lock (CypressBoards)
                {
                    return CypressBoards[0];
                }
            }
        }

        private static void ResetCypressBoards()
        {
            lock (CypressBoards)
            {
                CypressBoards.Clear();
                CypressBoards.Add(new CarriageBoard());
            }
        }
    }
}
