/*
 * Runs a sequencer by firing its start trigger and then awaiting
 * IActiveSequencer.WaitActiveSequencerFinished. RunSequencerWithLock resolves the trigger from a
 * parameter path and holds a lock on it for the whole run. RunSequencerWithoutLock takes an
 * already resolved trigger and locks nothing. ExecuteSequencerDependencies only bundles the three
 * collaborators the locked path needs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public static class ExecuteSequencer
    {
        public static async Task<SequencerExecutionResult> RunSequencerWithLock(string aSequencerParameter, ExecuteSequencerDependencies aDependencies, CancellationToken ct)
        {
            Logger.LogInvoke();
            var comParameters = aDependencies.ElvoTraControlParameters;
            var @lock = aDependencies.ElvoTraControlParameterLocker;
            var aActiveSequencer = aDependencies.ActiveSequencer;
            var trigger = comParameters.GetTriggerParameter(aSequencerParameter);

            SequencerExecutionResult result;
            // The using block spans the await, so the trigger stays locked until the sequencer has
            // finished or the wait throws; disposal then releases it.
            using (@lock.LockParameter(trigger))
            {
                result = await runSequencer(aActiveSequencer, trigger, ct);
            }

            Logger.LogFinished();
            return result;
        }

        public static async Task<SequencerExecutionResult> RunSequencerWithoutLock(ICOMTriggerParameter aTrigger, IActiveSequencer aActiveSequencer, CancellationToken ct)
        {
            Logger.LogInvoke();
            var result = await runSequencer(aActiveSequencer, aTrigger, ct);
            Logger.LogFinished();
            return result;
        }

        private static async Task<SequencerExecutionResult> runSequencer(IActiveSequencer aActiveSequencer, ICOMTriggerParameter aTrigger, CancellationToken ct)
        {
            // The trigger is fired on a thread-pool thread and awaited first, so
            // WaitActiveSequencerFinished starts only once ExecuteTrigger has returned; the token
            // is not passed here, so the firing itself cannot be cancelled.
            await Task.Run(new Action(() => { aTrigger.ExecuteTrigger(); return; }));
            var result = await aActiveSequencer.WaitActiveSequencerFinished(ct);
            return result;
        }
    }

    public class ExecuteSequencerDependencies
    {
        public ExecuteSequencerDependencies(IActiveSequencer aActiveSequencer, IWITecControlParameters aElvoTraControlParameters, IWITecControlParameterLocker aElvoTraControlParameterLocker)
        {
            ActiveSequencer = aActiveSequencer;
            ElvoTraControlParameters = aElvoTraControlParameters;
            ElvoTraControlParameterLocker = aElvoTraControlParameterLocker;
        }

        public IActiveSequencer ActiveSequencer { get; }

        public IWITecControlParameters ElvoTraControlParameters { get; }

        public IWITecControlParameterLocker ElvoTraControlParameterLocker { get; }
    }
}
