/*
 * Explicit, non-contiguous tag type codes; casting any other number yields an unnamed value.
 */
using System;
using System.Security.Cryptography;

namespace ElvoTra.Base.Persistence.WipFileReader
{
	public enum TagKind
	{
		TagList = 0,
		Double = 2,
		Float = 3,
		Int = 5,
		Byte = 7,
		Bool = 8,
		String = 9
	}
}
