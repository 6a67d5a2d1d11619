/*
 * Builds a text dump of the managed call stacks of every thread in a process by attaching to it
 * with ClrMD. It lists up to 100 named frames per thread and skips threads that have none. Errors
 * are returned as text instead of being thrown, so callers receive a string either way.
 */
using Microsoft.Diagnostics.Runtime;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace ElvoTra.Base
{
  public static class ThreadStackTracer
  {
    public static string GetStackTraceOfAllThreadsCurrentProcess()
    {
      return GetStackTraceOfAllThreads(Process.GetCurrentProcess().Id);
    }

    public static string GetStackTraceOfAllThreads(int aProcessID)
    {
      try
      {
        var sb = new StringBuilder();
        // Passing false attaches without suspending the process, so its threads keep running while
        // their stacks are read.
        using (var dataTarget = DataTarget.AttachToProcess(aProcessID, false))
        {
          // Only the first CLR found in the process is used; if none is found, the exception lands
          // in the catch block.
          var runtime = dataTarget.ClrVersions[0].CreateRuntime();
          sb.AppendLine($"Stack Traces of ProcessID = {aProcessID}\n");
          foreach (var thread in runtime.Threads)
          {
            // Frames without a method are dropped after the 100-frame cut, so a thread may show
            // fewer than 100 lines.
            var methodNames = thread.EnumerateStackTrace(false).Take(100).ToArray().Select(f => f.Method == null ? null : f.Method.Type.Name + "." + f.Method.Name).NotNull().Select(x => " - " + x).ToArray();
            if (methodNames.Any())
            {
              sb.AppendLine($"ManagedThreadID = {thread.ManagedThreadId}, OSThreadID = {thread.OSThreadId}");
              var tst = string.Join("\n", methodNames);
              sb.AppendLine(tst + "\n");
            }
          }
        }
        return sb.ToString();
      }
      catch (Exception ex)
      {
        return $"Exception getting Stack Trace of Process {aProcessID}:\n\n{ex.ToString()}";
      }
    }
  }
}
