/*
 * A disposable periodic poller with enable and disable switching, an explicit start, an adjustable
 * interval, and an event for unexpected exceptions.
 */
using System;

namespace ElvoTra.Base
{
    public interface IWITecPoller : IDisposable
    {
        bool IsEnabled { get; set; }
        void Enable();
        void Disable();
        void Start();       
        void SetInterval(TimeSpan aInterval);
        TimeSpan GetInterval();
        event Action<Exception> UnexpectedExceptionEvent;
    }
}
