// Compiler support for init accessors and records on net48, as in 011's copy; internal to this assembly.
#if NETSTANDARD2_0 || NET48

using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	class IsExternalInit
	{
	}
}

#endif
