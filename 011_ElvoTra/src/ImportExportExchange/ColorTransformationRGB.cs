namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Transformation of an entity (a cube) with RGB-values.
    /// </summary>
    public class ColorTransformationRGB : TransformationBase
    {
        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public const string TransformationName = "ColorTransformationRGB";

        /// <summary>
        /// Create the Transformation
        /// </summary>
        public ColorTransformationRGB() : base(new[] { 3 })
        {
        }

        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public override string Name => TransformationName;
    }
}
