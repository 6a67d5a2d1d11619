/*
 * Interop declarations for COM class activation. IClassFactory is imported under the standard
 * IClassFactory IID with an IUnknown-based layout. PreserveSig makes its methods return HRESULT
 * codes instead of throwing. CLSCTX and REGCLS are flag sets that mirror the Windows constants for
 * activation context and class registration.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.COM.Server
{
	[ComImport]
	[ComVisible(false)]
	[Guid("00000001-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClassFactory
	{
		[PreserveSig]
		int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

		/// <summary>
		/// fLock is marshalled as a 32-bit Win32 BOOL instead of a one-byte bool.
		/// </summary>
		[PreserveSig]
        int LockServer(
            [MarshalAs(UnmanagedType.Bool)] bool fLock);
	}

	[Flags]
	public enum CLSCTX : uint
	{
		INPROC_SERVER = 0x1,
		INPROC_HANDLER = 0x2,
		LOCAL_SERVER = 0x4,
		INPROC_SERVER16 = 0x8,
		REMOTE_SERVER = 0x10,
		INPROC_HANDLER16 = 0x20,
		RESERVED1 = 0x40,
		RESERVED2 = 0x80,
		RESERVED3 = 0x100,
		RESERVED4 = 0x200,
		NO_CODE_DOWNLOAD = 0x400,
		RESERVED5 = 0x800,
		NO_CUSTOM_MARSHAL = 0x1000,
		ENABLE_CODE_DOWNLOAD = 0x2000,
		NO_FAILURE_LOG = 0x4000,
		DISABLE_AAA = 0x8000,
		ENABLE_AAA = 0x10000,
		FROM_DEFAULT_CONTEXT = 0x20000,
		ACTIVATE_32_BIT_SERVER = 0x40000,
		ACTIVATE_64_BIT_SERVER = 0x80000,
	}

    [Flags]
	public enum REGCLS : uint
	{
		/// <summary>
		/// SINGLEUSE is zero, so a flag test can never detect it; it is simply the absence of the
		/// other bits.
		/// </summary>
		SINGLEUSE = 0,
		MULTIPLEUSE = 1,
		MULTI_SEPARATE = 2,
		SUSPENDED = 4,
		SURROGATE = 8
	}
}
