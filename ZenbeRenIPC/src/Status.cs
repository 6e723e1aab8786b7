/*
 * Abstract worker counts, read through proxies since it derives from MarshalByRefObject.
 */
using System;

namespace ZenbeRenIPC
{
    public abstract class Status : MarshalByRefObject
    {
        public abstract int TotalWorkers { get; }
        public abstract int RunningWorkers { get; }
    }
}
