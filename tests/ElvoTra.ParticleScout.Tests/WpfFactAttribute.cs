using System;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    /// <summary>
    /// A test of code that needs WPF's assemblies (e.g. System.Windows.Media.Color): skipped where WPF is
    /// missing (Mono).
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                Skip = "WPF is not available here (Mono).";
        }
    }
}
