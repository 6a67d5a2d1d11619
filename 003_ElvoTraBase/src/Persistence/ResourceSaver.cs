using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ElvoTra.Base.Persistence;

/// <summary>
/// Copies embedded assembly resources into temporary files for tests.
/// </summary>
public class ResourceSaver
{
    public static void ExecuteForAllSavedResources(Assembly aAssembly, string aContainsString, Action<string> aFileAction)
    {
        // Selects every manifest resource whose name contains the given text; finding none is an
        // error, not an empty run.
        var resources = aAssembly.GetManifestResourceNames().Where(x => x.Contains(aContainsString)).ToList();
        if (!resources.Any())
        {
            throw new Exception("ElvoTra Resource Unit Test No Files Found");
        }
        foreach (var resource in resources)
        {
            SaveResourceAndExecute(aAssembly, resource, aFileAction);
        }
    }

    /// <summary>
    /// Saves the given resource in a temporary file and passes the filepath to the given action. Deletes the temporary file after the action is performed.
    /// </summary>
    /// <param name="aAssembly"></param>
    /// <param name="aResourceName"></param>
    /// <param name="aFileAction"></param>
    public static void SaveResourceAndExecute(Assembly aAssembly, string aResourceName, Action<string> aFileAction)
    {
        // GetTempFileName already creates an empty file; File.Create then overwrites it with the
        // resource content.
        string temporaryFileName = Path.GetTempFileName();
        using (FileStream fileStream = File.Create(temporaryFileName))
        {
            Stream streamOnResource = aAssembly.GetManifestResourceStream(aResourceName);
            if (streamOnResource == null)
            {
                throw new Exception($"Resource not found \"{aResourceName}\"");
            }
            // Rewinds the resource stream so the copy always starts at its first byte.
            streamOnResource.Seek(0, SeekOrigin.Begin);
            streamOnResource.CopyTo(fileStream);
        }

        // The file stream is closed before the action runs, so the action can open the file
        // itself.
        aFileAction(temporaryFileName);

        // The delete is skipped when the action throws, and the temporary file stays behind.
        File.Delete(temporaryFileName);
    }
}
