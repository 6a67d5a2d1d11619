/*
 * Holds a single-slice image's transformation, caption and optional portable CS info, all
 * read-only after construction.
 */
namespace ElvoTra.ImportExportExchange
{
    public class Micrograph
    {
        public Micrograph(SpaceTransformation imageTransformation, string caption, PortableCSInfo pcsInfo = null)
        {
            // Only a 2-D cube is accepted: positive width and height with exactly one Z slice,
            // e.g. 512×512×1.
            if (imageTransformation.CubeSize.SizeX <= 0 || imageTransformation.CubeSize.SizeY <= 0 || imageTransformation.CubeSize.SizeZ != 1) throw new System.Exception("X,Y must be > 0, Z must be == 1");
            ImageTransformation = imageTransformation;
            ImageCaption = caption;
            PortableCSInfo = pcsInfo;
        }

        public SpaceTransformation ImageTransformation { get; }
        public string ImageCaption { get; }
        public PortableCSInfo PortableCSInfo { get; }
    }
}
