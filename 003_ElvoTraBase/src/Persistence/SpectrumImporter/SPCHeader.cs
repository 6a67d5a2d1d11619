/*
 * Binary layouts of the SPC spectrum file header and subfile header. They are declared sequential
 * with one-byte packing and fixed-size strings and arrays, so file bytes map onto the fields in
 * order without padding. SPCFlags names the bits of the leading flag byte.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{	//Link to Documentation   https://www.shimadzu.com/an/service-support/technical-support/analysis-basics/fundamental/view/about-spc-file.html

	/// <summary>
	/// Members are powers of two that combine with |; for example, TMULTI | TXVALS is 132.
	/// </summary>
	[Flags]
	internal enum SPCFlags : byte
	{
		TSPREC = 1,
		TCGRAM = 2,
		TMULTI = 4,		
		TRANDM = 8, 
		TORDRD = 16,
		TALABS = 32,
		TXYXYS = 64, 
		TXVALS = 128	
	}

	/// <summary>
	/// Marshalled size is 512 bytes: ANSI strings use one byte per slot and const members take no
	/// space, so resizing or reordering any field moves every later offset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct SPCHeader
	{
		public SPCFlags ftflgs;
		public const byte VERSIONLSB = 0x4B; //LSB = 075; decimal	
		public byte fversn;
		public byte fexper;
		public const byte FORMATFLOAT = 0x80;
		public byte fexp;
		public uint fnpts;
		public double ffirst;
		public double flast;
		public uint fnsub;

		public const byte XTYPEWAVEN = 0x01;
		public const byte XTYPEUMETR = 0x02;
		public const byte XTYPENMETR = 0x03;
		public const byte XTYPERAMANS = 0x0D;
		public byte fxtype;
		public byte fytype;
		public byte fztype;
		public byte fpost;
		public uint fdate;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
		public string fres;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
		public string fsource;


		public ushort fpeakpt;

		/// <summary>
		/// Writing to unmanaged memory requires exactly 8 elements; any other length throws
		/// ArgumentException.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public float[] fspare;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 130)]
		public string fcmnt;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
		public string fcatxt;

		public uint flogoff;
		public uint fmods;		
		public byte fprocs;
		public byte flevel;
		public ushort fsampin;
		public float ffactor;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
		public string fmethod;

		public float fzinc;		
		public uint fwplanes;
		public float fwinc;
		public byte fwtype;

		/// <summary>
		/// The 187 reserved bytes complete the 512, and the array must have exactly that length
		/// when written out.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 187)]
		public byte[] freserv;
	}


	/// <summary>
	/// Marshalled size is 32 bytes, with the last four bytes reserved.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct SPCSubHeader
	{ 
		public byte subflgs;
		public byte subexp;
		public ushort subindx;
		public float subtime;
		public float subnext;
		public float subnois;
		public uint subnpts;
		public uint subscan;
		public float subwlevel;

		private byte subresv1;
		private byte subresv2;
		private byte subresv3;
		private byte subresv4;
	}
}
