/*
 * Lists the colours a mask can take. The enum and each of its five members carry their own
 * ElvoTraSave identifier from the persistence layer, so a new member needs a new identifier of its
 * own.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.ImageViewer
{
    [ElvoTraSaveAttribute("60420129-4F20-465D-9AE4-CB5CA712ED65")]
    public enum MaskColor
    {
        [ElvoTraSaveAttribute("3746DC83-A626-48AC-8A45-C1E8A683E97B")]
        White,
        [ElvoTraSaveAttribute("E980D778-4A95-460B-8536-2BC8D2AC4A02")]
        Yellow,
        [ElvoTraSaveAttribute("22BB7ECE-6D60-40DE-8F2E-C0963F6ED35E")]
        Red,
        [ElvoTraSaveAttribute("F7AAFBF8-6F3C-4A20-A0F2-32A9D40467A8")]
        Green,
        [ElvoTraSaveAttribute("DD8197A6-919B-460D-8EDA-47855D0F6FD4")]
        Blue
    }
}
