/*
 * Scoped monitor lock: the constructor enters the given object's monitor and Dispose exits it, so
 * a using block or try/finally holds the lock for its whole span.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    public class ObjectLock : IDisposable
    {
        private object lobj;

        public ObjectLock(object obj)
        {
            lobj = obj;
            Monitor.Enter(lobj);
        }

        private void Release()
        {
            Monitor.Exit(lobj);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            // Exit must run on the thread that entered the monitor, or Monitor throws.
            if (b)
                Monitor.Exit(lobj);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
