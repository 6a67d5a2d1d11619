namespace BasicUniversalCOMServerLib;

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


/// <summary>
/// ComImport with TypeIdentifier makes this an embedded interop type, so the runtime matches it to
/// the COM interface by this Guid alone, and the Guid must not change.
/// </summary>
[ComImport]
[Guid("67B7266A-9EC3-4417-A900-7FCE26FD3AD6")]
[TypeIdentifier]
public interface IBUCSIntMinMaxValues
{
	/// <summary>
	/// Members are dispatched by DispId, so each ID must keep matching the server's method even if
	/// members are reordered.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	int GetMinimum();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	int GetMaximum();
}


[ComImport]
[Guid("5C4AF664-B397-4D35-8D98-8E2AE222A8EB")]
[TypeIdentifier]
public interface IBUCSSingleValueHasLimits
{
	/// <summary>
	/// These report whether GetMinimum and GetMaximum on the same setting carry a real bound.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	bool HasMinimum();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	bool HasMaximum();
}


[ComImport]
[Guid("EFAE9411-A8E0-461D-A5F4-4887595AA830")]
[TypeIdentifier]
public interface IBUCSInt
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	int GetValue();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	void SetValue([In] int Value);
}

/// <summary>
/// Update refreshes the cached status, so call it before the GetSingleValueAs reads; each read
/// returns false when the value cannot be given in that type.
/// </summary>
[ComImport]
[Guid("5CAF623C-976F-46DC-9624-2F685B00D293")]
[TypeIdentifier]
public interface IBUCSStatusContainer
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	void Update();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	bool GetSingleValueAsString([MarshalAs(UnmanagedType.BStr)] out string StringValue);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(3)]
	bool GetSingleValueAsInt(out int IntValue);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(4)]
	bool GetSingleValueAsDouble(out double DoubleValue);
}

[ComImport]
[Guid("90C0EA65-0483-46BB-80FD-B1B536D73FC4")]
[TypeIdentifier]
public interface IBUCSString
{
	/// <summary>
	/// BStr marshalling makes the runtime allocate and free the COM string, so callers never
	/// release it themselves.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	[return: MarshalAs(UnmanagedType.BStr)]
	string GetValue();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	void SetValue([In][MarshalAs(UnmanagedType.BStr)] string Value);
}

[ComImport]
[Guid("923FC802-04D3-4BEE-AE63-A349051FE2E8")]
[TypeIdentifier]
public interface IBUCSTrigger
{
	/// <summary>
	/// Fires the action once and carries no value.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	void OperateTrigger();
}
