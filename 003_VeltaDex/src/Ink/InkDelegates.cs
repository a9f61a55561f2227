using System;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Raised when a fill run has finished. T must derive from EventArgs.
    /// </summary>
    public delegate void FillDoneDelegate<T>(object sender, T e) where T : EventArgs;

    /// <summary>
    /// Raised when a purge run has finished. T must derive from EventArgs.
    /// </summary>
    public delegate void PurgeDoneDelegate<T>(object sender, T e) where T : EventArgs;
}
