using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Transformation of an entity (a cube) with Items
    /// </summary>
    public class ItemsTransformation : TransformationBase
    {
        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public const string TransformationName = "ItemsLUT";

        /// <summary>
        /// Captions of items
        /// </summary>
        public IReadOnlyList<string> ItemCaptions;

        /// <summary>
        /// Units of items
        /// </summary>
        public IReadOnlyList<string> ItemUnits;

        /// <summary>
        /// Create the Transformation
        /// </summary>
        /// <param name="itemNames">Captions of items</param>
        /// <param name="itemUnits">Units of items</param>
        public ItemsTransformation(string[] itemNames, string[] itemUnits) : base(new[] { itemNames.Length })
        {
            // Each caption needs a unit at the same index, so both arrays must be equally long;
            // the dimension size passed to the base is the number of names.
            if (itemNames.Count() != itemUnits.Count())
            {
                throw new ArgumentException("Names and Units must have same length");
            }

            // Copies are taken so later changes to the caller's arrays do not alter the captions
            // or units seen here.
            ItemCaptions = itemNames.ToList().AsReadOnly();
            ItemUnits = itemUnits.ToList().AsReadOnly();
        }

        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public override string Name => TransformationName;
    }
}
