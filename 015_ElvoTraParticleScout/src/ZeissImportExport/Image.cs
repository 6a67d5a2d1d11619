/*
 * Pairs an image file name with the file name of its transformation data.
 */
namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class Image
    {
        public string ImageFileName { get; set; }
        public string TransformationFileName { get; set; }
    }
}
