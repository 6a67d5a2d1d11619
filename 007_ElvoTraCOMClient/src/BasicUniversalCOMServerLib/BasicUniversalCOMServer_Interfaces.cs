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

// The declarations below are written from their callers in ElvoTra.COM.Client: the server's type
// library isn't here. They follow the style above, but their Guids are placeholders, not the
// server's IIDs: each is a name-based UUID (version 5, URL namespace) of
// "BasicUniversalCOMServerLib.<interface name>". The DispIds number the members in the order
// written, as above. Replace both with the type library's values before talking to a server.

[ComImport]
[Guid("F897BBA7-17B9-58E7-B159-0ABB25839575")]
[TypeIdentifier]
public interface IBUCSCore
{
	/// <summary>
	/// A null name with depth 0 lists the top-level subsystems; a subsystem name lists what lies
	/// below it.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	CBUCSSubSystemsList GetSubSystemsList([In][MarshalAs(UnmanagedType.BStr)] string Name, [In] int SubSystemsDepth);

	/// <summary>
	/// Returns the interface of the named parameter; it arrives untyped and the caller
	/// converts it to the typed IBUCS interface it needs.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	dynamic GetSubSystemDefaultInterface([In][MarshalAs(UnmanagedType.BStr)] string Name);
}

[ComImport]
[Guid("891E85D9-3DE1-5D52-B373-E0DAB38780B2")]
[TypeIdentifier]
public interface IBUCSAccess
{
	/// <summary>
	/// True asks for write access, false gives it back.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	bool RequestWriteAccess([In] bool Request);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	bool HasWriteAccess();
}

[ComImport]
[Guid("54867B57-9B72-5215-B17D-A8F33072462E")]
[TypeIdentifier]
public interface IBUCSCoreAndAdministration
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	[return: MarshalAs(UnmanagedType.BStr)]
	string AdministrativeAction([In][MarshalAs(UnmanagedType.BStr)] string Action);
}

[ComImport]
[Guid("22A8A98A-3EE4-5D49-BCBD-CD8DE1EA6FBB")]
[TypeIdentifier]
public interface CBUCSSubSystemsList
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	int GetNumberOfSystems();

	/// <summary>
	/// Below a subsystem, each name has the form "type:name", e.g. "int:A|B|C".
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	[return: MarshalAs(UnmanagedType.BStr)]
	string GetSubSystemName([In] int Index);
}

[ComImport]
[Guid("A9CFEDFC-1E08-52E6-88FC-56433452BEC4")]
[TypeIdentifier]
public interface IBUCSFloat
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	float GetValue();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	void SetValue([In] float Value);
}

[ComImport]
[Guid("8F16ED72-5DC7-53F9-870E-CC6A74539161")]
[TypeIdentifier]
public interface IBUCSFloatMinMaxValues
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	float GetMinimum();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	float GetMaximum();
}

[ComImport]
[Guid("02AAA22C-3F91-564C-82EC-86FC4A52E12A")]
[TypeIdentifier]
public interface IBUCSBool
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	bool GetValue();

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	void SetValue([In] bool Value);
}

[ComImport]
[Guid("1BC5E622-5C48-514F-9B90-F82112DF3433")]
[TypeIdentifier]
public interface IBUCSEnum
{
	/// <summary>
	/// Returns the index of the current value and gives its text in ValueString.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(1)]
	int GetValue([MarshalAs(UnmanagedType.BStr)] out string ValueString);

	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(2)]
	void SetValueNumeric([In] int Value);

	/// <summary>
	/// Gives the indices (int[]) and their texts (string[]) as two arrays of equal length.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	[DispId(3)]
	void GetAvailableValues(out object Indices, out object Descriptions);
}
