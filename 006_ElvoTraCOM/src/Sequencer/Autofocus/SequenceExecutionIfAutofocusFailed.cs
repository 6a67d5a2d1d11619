/*
 * Chooses whether a sequence stops or continues after a failed autofocus; the descriptions are the
 * display texts.
 */
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public enum SequenceExecutionIfAutofocusFailed
    {
        [ElvoTraDescription("Stop sequence")]
        StopSequence,
        [ElvoTraDescription("Continue")]
        Continue
    }
}
