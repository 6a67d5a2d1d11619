/*
 * Runs every intercepted call under one process-wide lock, so calls on proxied components never
 * overlap, even across instances. Intercept polls the static lock with TryEnter and sleeps up to
 * 100 ms between tries. After about five seconds without the lock it throws. Otherwise it runs the
 * call and releases the lock in a finally block, so exceptions from the target still unlock.
 */
using System;

using ElvoTra.Base;
using ElvoTra.TrueMatch;

using HDF.PInvoke;
using System.Diagnostics.CodeAnalysis;
using Castle.DynamicProxy;
using System.Threading;


namespace ElvoTra.HDF5Database
{
    public class HDF5ConcurrentAccessSerializerInterceptor : IInterceptor
    {
        private static readonly object SerializerLock;

        static HDF5ConcurrentAccessSerializerInterceptor()
        {
            SerializerLock = new object();
        }

        public void Intercept(IInvocation invocation)
        {
            var aCancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            bool aSerializerLockTaken;
            do
            {
                // Monitor is reentrant, so a thread that already holds the lock and makes a nested
                // intercepted call gets it at once instead of timing out.
                aSerializerLockTaken = Monitor.TryEnter(SerializerLock);
                if (!aSerializerLockTaken)
                {
                    // The token's wait handle is signalled on cancellation, so the last sleep ends
                    // early when the five-second budget runs out.
                    aCancellationSource.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));
                }
            }
            while (!aSerializerLockTaken && !aCancellationSource.IsCancellationRequested);

            if (!aSerializerLockTaken)
            {
                throw new Exception(string.Format(
                    "Cannot execute {0} in Thread {1}. Access to HDF5-Object locked by other thread.",
                    invocation.Method.Name, Thread.CurrentThread.Name)); 
            }

            try
            {
                invocation.Proceed();
            }
            finally
            {
                Monitor.Exit(SerializerLock);
            }

        }
    }
}
