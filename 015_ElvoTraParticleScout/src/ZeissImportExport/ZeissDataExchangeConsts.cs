/*
 * File and subfolder names used by the exchange format; they are static readonly fields, so the
 * values are fixed once the type is initialized.
 */
namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public static class ZeissDataExchangeConsts
    {
        public static readonly string ProjectFileName = "Project.xml";
        public static readonly string SubFolderFiles = "Files";
        public static readonly string SubFolderTransformations = "Transformation";
        public static readonly string SubFolderSpectra = "Spectra";
    }
}
