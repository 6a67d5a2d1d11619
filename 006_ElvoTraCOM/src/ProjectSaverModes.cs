/*
 * Modes for saving a project: save to a new file, save to the current file, or save and clear.
 */
namespace ElvoTra.COM
{
    public enum ProjectSaverModes
    {
        SaveInNewFile,
        SaveInCurrentFile,
        SaveAndClear
    }
}
