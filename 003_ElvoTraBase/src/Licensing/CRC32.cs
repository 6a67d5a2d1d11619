using System;

namespace ElvoTra.Base
{
  /// <summary>
  /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), the check sum of SimpleCrypting blocks.
  /// </summary>
  public static class CRC32
  {
    private static readonly UInt32[] table = createTable();

    public static UInt32 Calculate(byte[] aData, int aOffset, int aCount)
    {
      UInt32 xCrc = 0xFFFFFFFF;
      for (int i = aOffset; i < aOffset + aCount; i++)
        xCrc = table[(xCrc ^ aData[i]) & 0xFF] ^ (xCrc >> 8);
      return ~xCrc;
    }

    private static UInt32[] createTable()
    {
      var xTable = new UInt32[256];
      for (UInt32 i = 0; i < 256; i++)
      {
        UInt32 xValue = i;
        for (int j = 0; j < 8; j++)
          xValue = (xValue & 1) != 0 ? 0xEDB88320 ^ (xValue >> 1) : xValue >> 1;
        xTable[i] = xValue;
      }
      return xTable;
    }
  }
}
