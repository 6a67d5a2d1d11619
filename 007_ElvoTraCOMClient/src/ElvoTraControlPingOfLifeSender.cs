/*
 * Keeps a COM server connection alive by calling PingOfLife on a background task every five
 * seconds. The task runs from Start until Stop or Dispose is called. Start and stop share a lock,
 * so only one loop runs per instance, and stop cancels the token and then waits for the loop to
 * end. On each pass the loop logs an error when more than eight seconds have passed since the
 * previous successful ping. Any exception from a ping ends the loop for good.
 */
namespace ElvoTra.COM.Client;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

public class ElvoTraControlPingOfLifeSender : IDisposable
{
    private readonly IWITecControlAdministrativeActions adminActions;
    private const int sendingIntervalMs = 5000;

    private readonly ILogger logger;
    private Task? senderTask;
    private CancellationTokenSource? cts;
    private DateTime lastPingOfLifeTimeStamp;
    /// <summary>
    /// Guards cts and senderTask so that Start and stop cannot interleave.
    /// </summary>
    private readonly object lockObject = new object();
    private bool firstPingOfLife = true;

    public ElvoTraControlPingOfLifeSender(IWITecControlAdministrativeActions aAdminActions, ILogger aLogger)
    {
        this.adminActions = aAdminActions;
        this.logger = aLogger;
    }

    public void Start()
    {
        lock (this.lockObject)
        {
            // The sender is already started, so a second Start is ignored. This holds even when
            // the loop has ended by itself after a ping failure, until Stop clears the task.
            if (this.senderTask != null)
            {
                return;
            }

            this.logger.Log("ElvoTraControlPingOfLifeSender.Start()", LogLevel.Info);

            this.cts = new CancellationTokenSource();
            this.senderTask = this.sendPingOfLifeLoop(this.cts.Token);
        }
    }

    public void Stop()
    {
        this.stop();
    }

    private void stop()
    {
        lock (this.lockObject)
        {
            if (this.cts != null)
            {
                this.cts.Cancel();
                try
                {
                    // Blocks until the loop has observed cancellation; the cancelled delay
                    // surfaces here as an OperationCanceledException.
                    this.senderTask!.GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    // expected after cancellation
                }

                this.cts = null;
                this.senderTask = null;

                this.logger.Log("ElvoTraControlPingOfLifeSender.Stop()", LogLevel.Info);
            }
        }
    }

    private Task sendPingOfLifeLoop(CancellationToken ct)
    {
        return Task.Run(
            async () =>
            {
                while (true)
                {
                    try
                    {
                        // The first pass has no earlier ping to compare with.
                        if (this.firstPingOfLife)
                        {
                            this.firstPingOfLife = false;
                        }
                        else
                        {
                            var difference = DateTime.Now - this.lastPingOfLifeTimeStamp;
                            // Normally the gap is about the 5 s delay. A gap of, for example, 9.2
                            // s exceeds the 8 s threshold and is logged together with its value.
                            if (difference.TotalSeconds > 8)
                            {
                                this.logger.Log($"ElvoTraControlPingOfLifeSender: Duration since last PingOfLife is {difference.TotalSeconds} [s]", ElvoTra.Base.LogLevel.Error);
                            }
                        }

                        this.adminActions.PingOfLife();
                        this.lastPingOfLifeTimeStamp = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        var logLevel = ElvoTra.Base.LogLevel.Error;

                        // COM and cast failures are logged only as Info, not as errors. Any
                        // exception still ends the loop, and it doesn't restart by itself.
                        if (ex is COMException || ex is InvalidCastException)
                        {
                            logLevel = ElvoTra.Base.LogLevel.Info;
                        }

                        this.logger.Log($"ElvoTraControlPingOfLifeSender: Unexpected Exception, stop sender. Exception: {ex}", logLevel);
                        break;
                    }

                    // Cancellation throws here, outside the try, so it ends the task as cancelled
                    // instead of being logged.
                    await Task.Delay(sendingIntervalMs, ct).ConfigureAwait(false);
                }
            },
            ct);
    }

    /// <summary>
    /// Behaves like Stop and does nothing when the sender was never started.
    /// </summary>
    public void Dispose()
    {
        this.stop();
    }
}
