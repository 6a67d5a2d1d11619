/*
 * Moves raw byte blocks between a file and unmanaged memory addresses, and reads or writes single
 * ints.
 */
using System;

namespace ElvoTra.Base.Persistence.PersistenceBinary
{
	public interface IFileAccessViaDataPointer
	{
		void WriteToFileFromDataPointer(IntPtr sourceDataPointer, long numberOfBytesToWrite);
		void ReadFromFileWriteToDataPointer(IntPtr destinationDataPointer, long numberOfBytesToRead);
		void WriteInt(int aInt);
		int ReadInt();
	}

}
