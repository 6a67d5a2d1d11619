using System;

#region Version Information
[assembly: System.Reflection.AssemblyVersion("6.2.11.148")]
[assembly: System.Reflection.AssemblyFileVersion("6.2.11.148")]
[assembly: System.Reflection.AssemblyInformationalVersion("6.2.11.148")]
#endregion
