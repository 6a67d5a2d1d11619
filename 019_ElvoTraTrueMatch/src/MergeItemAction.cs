/*
 * Names three merge choices for an item: copy right, copy left, nothing.
 */
namespace ElvoTra.TrueMatch
{
    enum MergeItemAction
    {
        CopyToRight,
        CopyToLeft,
        Nothing
    }
}
