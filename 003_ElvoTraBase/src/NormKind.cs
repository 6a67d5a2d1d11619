/*
 * Chooses normalization at back transformation, forward transformation, symmetric, or none.
 */
using System.Windows;

namespace ElvoTra.Base
{
    public enum NormKind
    {
        nkNormAtBackTransformation,
        nkNormAtForwardTransformation,
        nkNormSymmetric,
        nkWithoutNorm
    }
}
