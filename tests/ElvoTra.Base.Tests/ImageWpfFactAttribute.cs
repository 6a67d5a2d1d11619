using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

namespace ElvoTra.Base.Tests
{
    /// <summary>
    /// A test of WPF code: skipped where WPF is missing (Mono); the body runs on an STA thread.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Controls.UserControl, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "WPF is not available here (Mono).";
        }

        public static void RunOnSta(Action aTest)
        {
            Exception failure = null;
            var thread = new Thread(() => { try { aTest(); } catch (Exception ex) { failure = ex; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
