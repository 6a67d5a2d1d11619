/*
 * Autofocus entry point that runs with AutoFocusSettings and a cancellation token and returns a
 * SequencerExecutionResult. Each AutoFocusMode member carries an ElvoTraDescription display text.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public enum AutoFocusMode
    {
        [ElvoTra.Base.ElvoTraDescription("Find Peak")]
        FindPeak,
        [ElvoTra.Base.ElvoTraDescription("Find Raman Signal")]
        FindRamanSignal
    }

    public interface IAutofocus
    {
        Task<SequencerExecutionResult> RunAutofocus(AutoFocusSettings aSettings, CancellationToken ct);
    }
}
