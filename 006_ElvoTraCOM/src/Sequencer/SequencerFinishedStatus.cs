/*
 * Final outcome of a sequencer run; each member's ElvoTraDescription is its lowercase display
 * text, such as "stopped by user".
 */
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer
{
    public enum SequencerFinishedStatus
    {
        [ElvoTraDescription("warning")]
        FinishedWithWarning,
        [ElvoTraDescription("error")]
        FinishedWithError,
        [ElvoTraDescription("finished")]
        Finished,
        [ElvoTraDescription("stopped by user")]
        StoppedByUser
    }
}
