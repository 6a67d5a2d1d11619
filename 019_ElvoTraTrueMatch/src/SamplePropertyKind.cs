/*
 * Lists the three value types a sample property can hold: string, integer and floating point. Each
 * carries a save identifier and a description text.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("69CBCDFA-14BD-4AFD-81BA-896E038EB61E")]
    public enum SamplePropertyKind
    {
        [ElvoTraSave("B6221FC8-9F70-4247-A496-F10BF87160DF")]
        [ElvoTraDescription("String")]
        String,
        [ElvoTraSave("9DA1D16C-5A86-4877-B782-0C3ED483EC79")]
        [ElvoTraDescription("Integer")]
        Int,
        [ElvoTraSave("5F6F070C-1240-4AA6-AD59-9E981C916D23")]
        [ElvoTraDescription("Floating Point")]
        Double
    }
}
