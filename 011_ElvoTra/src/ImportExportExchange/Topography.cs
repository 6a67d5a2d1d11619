namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Container for saving a topography-picture
    /// </summary>
    public class Topography
    {
        /// <summary>
        /// Create a topography-picture
        /// </summary>
        /// <param name="spaceTransformation">space definition of topography. SpaceTransformation.CubeSize.SizeX, SpaceTransformation.CubeSize.SizeY must be greater than zero, SizeZ must be one.</param>
        /// <param name="caption">Caption of the topography</param>
        /// <param name="pcsInfo">Portable information about the used coordinate system. Can be null.</param>
        public Topography(SpaceTransformation spaceTransformation, string caption, PortableCSInfo pcsInfo = null)
        {
            // A topography is a single plane, so SizeZ must be exactly 1; X and Y must each hold
            // at least one pixel. Anything else is rejected here rather than later when the
            // picture is stored.
            if (spaceTransformation.CubeSize.SizeX <= 0 || spaceTransformation.CubeSize.SizeY <= 0 || spaceTransformation.CubeSize.SizeZ != 1)
            {
                throw new System.Exception("X,Y must be > 0, Z must be == 1");
            }

            // The transformation is kept by reference; the caller's instance becomes part of this
            // topography.
            this.SpaceTransformation = spaceTransformation;
            Caption = caption;
            // pcsInfo may stay null; readers must treat a missing coordinate-system description as
            // allowed.
            this.PortableCSInfo = pcsInfo;
        }

        /// <summary>
        /// Space definition of topography
        /// </summary>
        public SpaceTransformation SpaceTransformation { get; }
        /// <summary>
        /// Caption of the topography
        /// </summary>
        public string Caption { get; }
        /// <summary>
        /// Portable information about the used coordinate system
        /// </summary>
        public PortableCSInfo PortableCSInfo { get; }
    }
}
