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
