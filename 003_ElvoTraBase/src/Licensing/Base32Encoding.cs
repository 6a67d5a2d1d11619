using System;
using System.Linq;
using System.Text;

namespace ElvoTra.Base
{
  /// <summary>
  /// Base32 text of byte blocks (alphabet A-Z and 2-7, no padding), as SimpleCrypting writes and
  /// reads it.
  /// </summary>
  public static class Base32Encoding
  {
    private const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static string ToString(byte[] aBytes)
    {
      var xResult = new StringBuilder((aBytes.Length * 8 + 4) / 5);
      int xBuffer = 0;
      int xBitsInBuffer = 0;
      foreach (byte xByte in aBytes)
      {
        xBuffer = (xBuffer << 8) | xByte;
        xBitsInBuffer += 8;
        while (xBitsInBuffer >= 5)
        {
          xBitsInBuffer -= 5;
          xResult.Append(alphabet[(xBuffer >> xBitsInBuffer) & 31]);
        }
      }
      if (xBitsInBuffer > 0)
        xResult.Append(alphabet[(xBuffer << (5 - xBitsInBuffer)) & 31]);
      return xResult.ToString();
    }

    /// <summary>
    /// Throws ArgumentException for a character outside the alphabet; bits left over at the end
    /// are dropped.
    /// </summary>
    public static byte[] ToBytes(string aBase32Text)
    {
      var xResult = new byte[aBase32Text.Length * 5 / 8];
      int xBuffer = 0;
      int xBitsInBuffer = 0;
      int xIndex = 0;
      foreach (char xChar in aBase32Text)
      {
        int xValue = alphabet.IndexOf(xChar);
        if (xValue < 0)
          throw new ArgumentException("Invalid Base32 character '" + xChar + "'");
        xBuffer = (xBuffer << 5) | xValue;
        xBitsInBuffer += 5;
        if (xBitsInBuffer >= 8)
        {
          xBitsInBuffer -= 8;
          xResult[xIndex++] = (byte)(xBuffer >> xBitsInBuffer);
        }
      }
      return xResult;
    }

    /// <summary>
    /// Licence texts are pasted from mails, wrapped and in any case: white space is removed and
    /// letters are upper-cased.
    /// </summary>
    public static string CreateCleanBase32Code(string aText)
    {
      return new string(aText.Where(x => !char.IsWhiteSpace(x)).ToArray()).ToUpperInvariant();
    }
  }
}
