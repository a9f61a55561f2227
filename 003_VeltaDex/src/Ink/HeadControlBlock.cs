using System;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Ink plumbing of one head: the pump and valve that fill it, the valve that purges it, and
    /// the locks that keep one fill and one purge per head at a time.
    /// </summary>
    public struct HeadControlBlock
    {
        public string Name;
        public int FillPumpNumber;
        public int FillValveNumber;
        public bool FillValveSetting;
        public int PurgeValveNumber;
        public bool PurgeValveSetting;
        public object FillLock;
        public object PurgeValveLock;
    }

    /// <summary>
    /// Raised when a head fill has run its time.
    /// </summary>
    public delegate void FillDoneDelegate<T>(object sender, T args) where T : EventArgs;

    /// <summary>
    /// Raised when a head purge has run its time.
    /// </summary>
    public delegate void PurgeDoneDelegate<T>(object sender, T args) where T : EventArgs;
}
