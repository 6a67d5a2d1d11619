/*
 * Runs the fast time series sequence. It holds a lock on the measurement count, integration time
 * and start trigger for the whole run. While locked it optionally writes the count and integration
 * time, then fires the sequence through the start trigger without taking a further lock. The
 * result is always marked to ignore warnings.
 */
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.FastTimeSeries;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class FastTimeSeries : IFastTimeSeries
{
    private readonly IActiveSequencer activeSequencer;
    private readonly IWITecControlParameterLocker parameterLocker;
    private readonly ICOMIntParameter amountOfMeasurementsCOM;
    private readonly ICOMFloatParameter integrationTimeCOM;
    private readonly ICOMTriggerParameter startSeriesCOM;

    public FastTimeSeries(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
    {
        activeSequencer = aActiveSequencer;
        parameterLocker = aParameterLocker;
        this.amountOfMeasurementsCOM = aComParameters.GetIntParameter("UserParameters|SequencerTimeSeriesFast|AmountOfMeasurements");
        this.integrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerTimeSeriesFast|IntegrationTime");
        this.startSeriesCOM = aComParameters.GetTriggerParameter("UserParameters|SequencerTimeSeriesFast|Start");
    }

    public async Task<SequencerExecutionResult> Run(FastTimeSeriesSettings aSettings, CancellationToken ct)
    {
        var parameters = this.getParameters();
        // The using declaration in an async method keeps the lock until Run finishes, including
        // while it awaits the sequencer.
        using var locked = this.parameterLocker.LockParameters(parameters);
        this.setSettings(aSettings);
        // The lock is already held here, which is why the variant without its own lock is called.
        var r = await ExecuteSequencer.RunSequencerWithoutLock(this.startSeriesCOM, this.activeSequencer, ct);
        // Set to true no matter what the settings hold.
        r.SetIgnoreWarning(true);
        return r;
    }

    private List<ICOMParameter> getParameters()
    {
        return new List<ICOMParameter>
                    {
                        this.amountOfMeasurementsCOM,
                        this.integrationTimeCOM,
                        this.startSeriesCOM,
                    };
    }

    /// <summary>
    /// When UseSettings is false, the series runs with whatever count and integration time are
    /// already set.
    /// </summary>
    private void setSettings(FastTimeSeriesSettings aSettings)
    {
        if (!aSettings.UseSettings)
        {
            return;
        }

        this.amountOfMeasurementsCOM.SetValue(aSettings.AmountOfMeasurements);
        this.integrationTimeCOM.SetValue(aSettings.IntegrationTime);
    }
}
