/*
 * Stamps and checks the root-group attributes that mark an HDF5 file as an ElvoTra data exchange
 * file. WriteAttributes opens "/" and writes a fixed structure string, the format version number
 * and the SDK assembly name and version. VerifyAttributes reads the structure string and the
 * version back and throws unless both equal the constants. WriteFileProducerAttribute writes a
 * producer string on whichever group the caller passes.
 */
using ElvoTra.ImportExportExchange;
using System;
using System.IO;
using HDF.PInvoke;
using System.Reflection;


namespace ElvoTra.HDF5ImportExport
{
  internal static class FileLevelAttributes
  {
    const string FileStructureAttributeName = "Structure";
    const string FileStructureValue = "ElvoTra Data Exchange";
    const string FileFormatVersionAttributeName = "Format Version";
	const int FileFormatVersionValue = 1;
    const string AssemblyInfoAttributeName = "SDK Info";
    const string FileProducerAttributeName = "File Producer";

    internal static void WriteAttributes(HDF5FileId aFileId)
    {
      using (var rootGroupId = H5WW.OpenExistingGroup(aFileId, "/"))
      {
        h5oiwtFile.AddUTF8StringAttribute(rootGroupId, FileStructureAttributeName, FileStructureValue);
        h5oiwtFile.AddAttributeValue(rootGroupId, FileFormatVersionAttributeName, FileFormatVersionValue);
        h5oiwtFile.AddUTF8StringAttribute(rootGroupId, AssemblyInfoAttributeName, AssemblyLevelInfoString());
      }
    } // WriteAttributes

    internal static void WriteFileProducerAttribute(HDF5GroupId aGroupId, string fileProducerInfo)
    {
      h5oiwtFile.AddUTF8StringAttribute(aGroupId, FileProducerAttributeName, fileProducerInfo);
    }

    private static string AssemblyLevelInfoString()
    {
      var wwAssembly = Assembly.GetAssembly(typeof(FileLevelAttributes));
      // The result is the assembly's simple name, a comma and a space, then its version string.
      return wwAssembly.GetName().Name + ", " + wwAssembly.GetName().Version.ToString();
    } // AssemblyLevelInfoString

    internal static void VerifyAttributes(HDF5FileId aFileId)
    {
      string fileStructureString = null;
      float? fileFormatVersionNumber = null;

      using (var rootGroupId = H5WW.OpenExistingGroup(aFileId, "/"))
      {
        fileStructureString = h5oiwtFile.ReadUTF8Attribute(rootGroupId, FileStructureAttributeName);
        // The version is read as a float, and the later comparison promotes the int constant, so a
        // stored value of 1 passes.
        fileFormatVersionNumber = h5oiwtFile.ReadAttributeValue<float>(rootGroupId, FileFormatVersionAttributeName);
      }

      // Both values are read and the root group is closed before either check can throw.
      ThrowWhenStructureStringDoesNotMatch(fileStructureString);
      ThrowWhenFormatVersionNumberDoesNotMatch(fileFormatVersionNumber);
    } // VerifyAttributes

    private static void ThrowWhenStructureStringDoesNotMatch(string aStructureString)
    {
      // A missing attribute (null) fails, and so does any string that is not an exact
      // invariant-culture match, including one that differs only in case.
      if (aStructureString == null ||
        !aStructureString.Equals(FileStructureValue, StringComparison.InvariantCulture))
      {
        throw new Exception(
          $"File-Level {FileStructureAttributeName}-Attribute must be {FileStructureValue}");
      }
    }

    private static void ThrowWhenFormatVersionNumberDoesNotMatch(float? aVersionNumber)
    {
      // A missing version attribute (null) fails as well as any number other than 1.
      if (aVersionNumber == null ||
        aVersionNumber != FileFormatVersionValue)
      {
        throw new Exception(
          $"File-Level {FileFormatVersionAttributeName}-Attribute must be {FileFormatVersionValue}");
      }
    }
  } // FileLevelAttributes
} // NameSpace ElvoTra.HDF5ImportExport
