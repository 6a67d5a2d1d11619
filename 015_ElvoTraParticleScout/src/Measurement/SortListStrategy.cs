/*
 * Measurement order choices; ElvoTraDescription gives the display text, so TravelSalesMan appears
 * as "Shortest Path" and Sorted as "User Defined". Each member carries its own ElvoTraSave
 * identifier.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Measurement
{
    [ElvoTraSaveAttribute("049DD7BF-B53B-4FA7-9523-2FE5171EC6B4")]
    public enum SortListStrategy
    {
        [ElvoTraSaveAttribute("D4189829-BD33-4FD0-A57B-85BD95B234D6")]
        [ElvoTraDescription("Shortest Path")]
        TravelSalesMan,

        [ElvoTraSaveAttribute("4DB610C3-777A-4F7C-AB41-27BA89D57A5D")]
        [ElvoTraDescription("User Defined")]
        Sorted,
    }
}
