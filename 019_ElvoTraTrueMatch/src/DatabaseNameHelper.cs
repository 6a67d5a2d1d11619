/*
 * Derives display names and database types from file paths through case-insensitive extension
 * checks: .h5 files are HDF5 databases and .main files are the other supported type. Display names
 * for .main files come from known file name fragments. Any other file uses its name without
 * extension, so "Minerals.h5" gives "Minerals".
 */
using System;
using System.IO;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
  public class DatabaseNameHelper
  {
    public static string FileNameToDatabaseDisplayName(string aFileNameWithPath)
    {
      if (IsSTJapanFile(aFileNameWithPath))
      {
        return stJapanFileNameToDisplayName(Path.GetFileName(aFileNameWithPath));
      }

      return Path.GetFileNameWithoutExtension(aFileNameWithPath);
    }


    public static bool IsSTJapanFile(string aFileName)
    {
      return Path.GetExtension(aFileName).EqualsIgnoreCase(".main");
    }

    public static bool IsH5File(string aFileName)
    {
      return Path.GetExtension(aFileName).EqualsIgnoreCase(".h5");
    }

    private static string stJapanFileNameToDisplayName(string aFileName)
    {
      // Substring checks in a fixed order; the first fragment found decides the name.
      if (aFileName.ContainsIgnoreCase("ramanall512-2.main"))
      {
        return "ST Japan 5.1";
      }

      if (aFileName.ContainsIgnoreCase("ramanall522-2.main"))
      {
        return "ST Japan 5.2";
      }

      if (aFileName.ContainsIgnoreCase("60000-612-2_raman-all.main"))
      {
        return "ST Japan 6.1";
      }

      if (aFileName.ContainsIgnoreCase("60000-622-2_raman-all.main"))
      {
        return "ST Japan 6.2";
      }

      if (aFileName.ContainsIgnoreCase("psybra522-2.main"))
      {
        return "ST Japan Psychoactive 5.2";
      }

      if (aFileName.ContainsIgnoreCase("60125-612-2_Raman-Psychoactive.main"))
      {
        return "ST Japan Psychoactive 6.1";
      }

      // Unknown .main files get the fixed prefix followed by their base name in parentheses, so
      // "custom.main" ends in "(custom)".
      return "ST Japan (" + Path.GetFileNameWithoutExtension(aFileName) + ")";
    }

    internal static DatabaseType FileNameToDatabaseType(string aFileNameWithPath)
    {
      if (IsH5File(aFileNameWithPath))
      {
        return DatabaseType.HF5;
      }
      if (IsSTJapanFile(aFileNameWithPath))
      {
        return DatabaseType.STJapan;
      }

      // Any other extension, including none, throws.
      throw new Exception("Unknown Database File Type");
    }
  }
}
