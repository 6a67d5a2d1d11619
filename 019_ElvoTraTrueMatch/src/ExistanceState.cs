/*
 * Names the four states an item can have when left and right are compared.
 */
namespace ElvoTra.TrueMatch
{
    enum ExistanceState
    {
        OnlyInLeft,
        OnlyInRight,
        BothAndNotEqual,
        BothAndEqual
    }
}
