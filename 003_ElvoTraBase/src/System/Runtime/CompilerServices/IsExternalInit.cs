#if NETSTANDARD2_0 || NET48

using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Lets the compiler emit init accessors (records) for net48, which lacks this type.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class IsExternalInit
	{
	}
}

#endif
