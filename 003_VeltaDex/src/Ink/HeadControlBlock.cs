using System;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Fill and purge wiring of one head: which valve and pump serve it, the valve state that opens
    /// the path, and the locks that serialise fills and purges of that head.
    /// </summary>
    public struct HeadControlBlock
    {
        public string Name;
        public object FillLock;
        public int FillValveNumber;
        public bool FillValveSetting;
        public int FillPumpNumber;
        public object PurgeValveLock;
        public int PurgeValveNumber;
        public bool PurgeValveSetting;
    }
}
