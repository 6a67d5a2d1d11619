/*
 * Watches the WPF UI thread from a background thread by posting a trivial delegate to the
 * application dispatcher every cycle, with a 200 ms timeout. A timeout marks the UI as frozen and
 * raises the freeze event once per freeze. The start time is logged after one second and a stack
 * dump of all threads after 20 seconds. The first invoke that gets through after a freeze logs the
 * total duration if it exceeded one second and resets all flags. Subscribers added while a freeze
 * is in progress are called at once. Dispose cancels the token and joins the thread.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ElvoTra.Base
{
  public class MainThreadWatchdog : IDisposable, IMainThreadWatchdog
  {
    #region Fields

    private readonly Thread watchdogThread;
    private readonly CancellationTokenSource cts;

    /// <summary>
    /// Set by the watchdog thread on the first timed-out probe and cleared once the dispatcher
    /// responds again; it is also read by the event's add accessor.
    /// </summary>
    private bool timeoutException;

    private bool isDisposed;

    #endregion


    #region Constructors

    // Watchdog can't be used in Service, because it needs the WPF Dispatcher
    public MainThreadWatchdog()
    {
      cts = new CancellationTokenSource();
      // Captured by the thread lambda; it keeps the time of the first probe that timed out,
      // because it is only refreshed while no timeout is active.
      DateTime? timeoutStart = null;
      // This value is both the probe timeout and the pause between probes, so a stuck probe cycle
      // lasts roughly 400 ms.
      var checkFrequencyTimeoutMS = 200;
      // Freeze length above which the start and the end of a freeze are logged.
      var timeoutForLogMS = 1000;
      
      watchdogThread = new Thread(() =>
                                  {
                                    var logStackTraceEntry = false;
                                    var logErrorMsgEntry = false;
                                    do
                                    {
                                      var called = false;
                                      try
                                      {
                                        // While a freeze lasts, the start time stays fixed and the
                                        // measured length grows; timed-out probes give about 0.2,
                                        // 0.6, 1.0 and 1.4 s, so the one-second log fires on the
                                        // fourth.
                                        if (!timeoutException)
                                        {
                                          timeoutStart = DateTime.Now;
                                        }
                                        // we will use WPF Dispatcher why pretty inefficient, but we are controlling the timeout by our selves, because but lowering the Dispatcher timeout,
                                        // we run into a timeout on slow machines, even when the application is running ok. I think it cold also be a bug in the .NET Dispatcher Event triggering and not
                                        // not a performance issue
                                        Application.Current?.Dispatcher.Invoke(() => called = true, DispatcherPriority.Normal, cts.Token, TimeSpan.FromMilliseconds(checkFrequencyTimeoutMS));
                                      }
                                      catch (TimeoutException)
                                      {
                                        // The freeze event fires only on the first timeout of a
                                        // freeze, not on every failed probe.
                                        if (!timeoutException)
                                        {
                                          timeoutException = true;
                                          applicationFreezeEvent?.Invoke();
                                        }
                                        if (timeoutStart != null)
                                        {
                                          var currentLength = DateTime.Now - timeoutStart.Value;

                                          if (!logStackTraceEntry && (currentLength.TotalMilliseconds > timeoutForLogMS))
                                          {
                                            Logger.Log($"MainThreadWatchdog - Timeout detected, StartTime: {timeoutStart.ToString()}", LogLevel.Info);
                                            logStackTraceEntry = true;
                                          }

                                          // The costly dump of all thread stacks is taken at most
                                          // once per freeze, after 20 s without a response.
                                          if (!logErrorMsgEntry && (currentLength.TotalSeconds > 20))
                                          {
                                            var stackTrace = ThreadStackTracer.GetStackTraceOfAllThreadsCurrentProcess();
                                            Logger.Log($"MainThreadWatchdog - Main Thread not responding for 20s.\n\n{stackTrace}", LogLevel.Warning);
                                            logErrorMsgEntry = true;
                                          }
                                        }
                                      }
                                      catch (TaskCanceledException)
                                      {
                                        // This ends the thread quietly; any other exception is
                                        // shown in a message box and also ends the watchdog.
                                        return;
                                      }
                                      catch (Exception ex)
                                      {
                                        DialogHelper.ShowWindowsMessageBoxError(ex.ToString(), "ElvoTra Error");
                                        return;
                                      }

                                      // called stays false both on a timeout and when
                                      // Application.Current is null, so only a delivered probe can
                                      // end a freeze.
                                      if (called)
                                      {
                                        if (timeoutException && timeoutStart != null)
                                        {
                                          var length = (DateTime.Now - timeoutStart.Value).TotalMilliseconds;
                                          if (length > timeoutForLogMS)
                                          {
                                            Logger.Log($"MainThreadWatchdog - StartTime: {timeoutStart.ToString()}, finished after {length.ToString(CultureInfo.InvariantCulture)} ms", LogLevel.Info);
                                          }
                                          timeoutStart = null;
                                          timeoutException = false;
                                          logStackTraceEntry = false;
                                          logErrorMsgEntry = false;
                                        }
                                      }
                                      // Waits out the probe interval but wakes at once when
                                      // Dispose cancels, so the loop condition is checked again
                                      // promptly.
                                      cts.Token.WaitHandle.WaitOne(checkFrequencyTimeoutMS);
                                    } while (!cts.IsCancellationRequested);
                                  });
      watchdogThread.Name = "MainThread Watchdog Thread";
      // As a background thread it does not keep the process alive if Dispose is never called.
      watchdogThread.IsBackground = true;
      watchdogThread.Start();
    }

    #endregion


    #region Events

    private event Action applicationFreezeEvent;

    event Action IMainThreadWatchdog.WatchdogEvent
    {
      add
      {
        applicationFreezeEvent += value;
        // A late subscriber is notified immediately during a freeze, since the event itself fired
        // only at the freeze's start.
        if (timeoutException)
        {
          value();
        }
      }
      remove => applicationFreezeEvent -= value;
    }

    #endregion


    #region IDisposable

    public void Dispose()
    {
      if (isDisposed)
      {
        return;
      }
      // A second Dispose returns here, so the already disposed source is not cancelled again.
      isDisposed = true;

      cts.Cancel();
      watchdogThread.Join();
      cts.Dispose();
    }

    #endregion
  }
}
