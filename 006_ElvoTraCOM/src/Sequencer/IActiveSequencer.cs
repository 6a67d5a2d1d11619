/*
 * Reports whether a sequencer is active and its name. It can also stop that sequencer and wait for
 * it to finish, or wait for its result with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public interface IActiveSequencer
    {
        bool IsSequencerActive();
        string GetActiveSequencerName();
        Task StopActiveSequencerAndWaitUntilFinished();
        Task<SequencerExecutionResult> WaitActiveSequencerFinished(CancellationToken ct);
    }
}
