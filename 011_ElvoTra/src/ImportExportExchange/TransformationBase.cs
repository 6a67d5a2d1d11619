namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Base class for Tranformations of entities in n-dimensional space
    /// </summary>
    public abstract class TransformationBase
    {
        /// <summary>
        /// Number of dimension of the entity
        /// </summary>
        public int Dimension => DimensionSizes.Length;

        /// <summary>
        /// Sizes of the dimension of the entity
        /// </summary>
        public readonly int[] DimensionSizes;

        /// <summary>
        /// Name of a concrete Transformation (must be overriden in derived classes)
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Base class of transformations. Must be overriden by concrete classes.
        /// </summary>
        /// <param name="dimensionSizes">Initial sizes of sizes</param>
        public TransformationBase(int[] dimensionSizes)
        {
            // Stored by reference; the array length defines Dimension.
            DimensionSizes = dimensionSizes;
        }
    }
}
