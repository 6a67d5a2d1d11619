/*
 * Starts the sequencer's autofocus from a checked set of settings. RunAutofocus first makes sure
 * the scan table's Z moving mode is 'Z By Microscope'. When the settings ask for it, it then
 * normalizes and checks the Z range and writes the autofocus parameters while they are locked.
 * Only after that lock is released does it start the sequencer through its start parameter path.
 * The warning flag from the settings is copied onto the result.
 */
namespace ElvoTra.COM.Sequencer.Autofocus;

using ElvoTra.COM.ScanTable;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

public class Autofocus : IAutofocus
{
    private readonly IActiveSequencer activeSequencer;
    private readonly IWITecControlParameters comParameters;
    private readonly IWITecControlParameterLocker parameterLocker;
    private readonly IZMovingModeGetter zMovingModeGetter;
    private readonly ICOMFloatParameter maxRangeCOM;
    private readonly ICOMFloatParameter centerCOM;
    private readonly ICOMEnumParameter autoFocusModeCOM;
    private readonly ICOMFloatParameter stepSizeMultiplierCOM;
    private readonly ICOMFloatParameter minIntegrationTimeCOM;
    private readonly ICOMStringParameter spectralMaskCOM;
    /// <summary>
    /// Parameter path that executeAutofocus hands to ExecuteSequencer.RunSequencerWithLock as the
    /// autofocus start.
    /// </summary>
    private readonly string autofocusString = "UserParameters|SequencerAutoFocus|Start";

    /// <summary>
    /// Z range with Start &lt;= Stop once built by getRangeFlipIfNeeded.
    /// </summary>
    private record FloatRange(float Start, float Stop);

    public Autofocus(IActiveSequencer aActiveSequencer, IZMovingModeGetter aZMovingModeGetter, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
    {
        this.activeSequencer = aActiveSequencer;
        this.zMovingModeGetter = aZMovingModeGetter;
        this.comParameters = aComParameters;
        this.parameterLocker = aParameterLocker;
        this.maxRangeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|MaximumRange");
        this.centerCOM = aComParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|Center");
        this.autoFocusModeCOM = aComParameters.GetEnumParameter("UserParameters|SequencerAutoFocus|AutoFocusMode");
        this.stepSizeMultiplierCOM = aComParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|StepSizeMultiplier");
        this.minIntegrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|MinimalIntegrationTime");
        this.spectralMaskCOM = aComParameters.GetStringParameter("UserParameters|SpectralDataAnalysis|Mask");
    }

    /// <summary>
    /// Runs in a fixed order: mode check, then writing the settings, then execution. A wrong mode
    /// or a too-small range throws before the sequencer is started.
    /// </summary>
    public async Task<SequencerExecutionResult> RunAutofocus(AutoFocusSettings aSettings, CancellationToken ct)
    {
        throwIfWrongZMovingMode(this.zMovingModeGetter);
        this.setSettings(aSettings);
        return await this.executeAutofocus(aSettings.IgnoreWarning, ct);
    }

    /// <summary>
    /// Leaves every parameter at its current value when UseSettings is false. The lock is disposed
    /// when this method returns, so it covers only the writes, not the sequencer run.
    /// </summary>
    private void setSettings(AutoFocusSettings aSettings)
    {
        if (!aSettings.UseSettings)
        {
            return;
        }

        // The range is checked before the lock is taken, so a rejected range never locks or
        // changes any parameter.
        var zRange = getRangeFlipIfNeeded(aSettings);
        throwIfZRangeTooSmall(zRange);
        var parameters = this.getParameters();
        using var locked = this.parameterLocker.LockParameters(parameters);

        setRange(this.maxRangeCOM, this.centerCOM, zRange, aSettings.Center);
        this.setAutoFocusMode(aSettings);
        setStepSizeMultiplier(aSettings, this.stepSizeMultiplierCOM);
        this.minIntegrationTimeCOM.SetValue(aSettings.MinIntegrationTime);
        this.spectralMaskCOM.SetValue(aSettings.SpectralMask);
    }

    private static void throwIfWrongZMovingMode(IZMovingModeGetter aZMovingModeGetter)
    {
        if (aZMovingModeGetter.GetModeThrowIfChanged() != ElvoTraControlScanTableMovingMode.ZByMicroscope)
        {
            throw new WrongZMovingModeException("Can't execute Autofocus.\nReason: Z Moving Mode is not set to 'Z By Microscope'");
        }
    }

    /// <summary>
    /// Swaps reversed bounds, so ZRangeStart 30 and ZRangeStop 10 become Start 10, Stop 30.
    /// </summary>
    private static FloatRange getRangeFlipIfNeeded(AutoFocusSettings aSettings)
    {
        var start = Math.Min(aSettings.ZRangeStart, aSettings.ZRangeStop);
        var stop = Math.Max(aSettings.ZRangeStart, aSettings.ZRangeStop);
        var zRange = new FloatRange(start, stop);
        return zRange;
    }

    /// <summary>
    /// The limit is inclusive. A span of 5 passes, while 10 to 14.9 (span 4.9) throws
    /// SequenceActionOutOfRangeException.
    /// </summary>
    private static void throwIfZRangeTooSmall(FloatRange aRange)
    {
        if (aRange.Stop - aRange.Start < 5)
        {
            throw new SequenceActionOutOfRangeException("Can't execute Autofocus.\nReason: Size of the Z-Range should be atleast 5µm!");
        }
    }

    /// <summary>
    /// Lists all six parameters written in setSettings. The step-size multiplier is locked even
    /// when it is not written.
    /// </summary>
    private List<ICOMParameter> getParameters()
    {
        return new List<ICOMParameter>
                    {
                        this.maxRangeCOM,
                        this.centerCOM,
                        this.autoFocusModeCOM,
                        this.stepSizeMultiplierCOM,
                        this.minIntegrationTimeCOM,
                        this.spectralMaskCOM,
                    };
    }

    /// <summary>
    /// Writes the span as the maximum range and the midpoint plus the caller's offset as the
    /// center. For example, a range of 10 to 30 with aCenter 2 gives MaximumRange 20 and Center 20
    /// + 2 = 22.
    /// </summary>
    private static void setRange(ICOMFloatParameter aMaxRangeCOM, ICOMFloatParameter aCenterCOM, FloatRange aRange, double aCenter)
    {
        var maxRange = aRange.Stop - aRange.Start;
        aMaxRangeCOM.SetValue(maxRange);
        var center = (aRange.Start + aRange.Stop) / 2;
        var compensatedCenter = aCenter + center;
        aCenterCOM.SetValue(compensatedCenter);
    }

    private void setAutoFocusMode(AutoFocusSettings aSettings)
    {
        // The enum's integer value is what the enum parameter receives.
        var mode = (int)aSettings.AutoFocusMode;
        this.autoFocusModeCOM.SetValue(mode);
    }

    /// <summary>
    /// In any mode other than FindRamanSignal the multiplier is not written, so the instrument
    /// keeps its previous value.
    /// </summary>
    private static void setStepSizeMultiplier(AutoFocusSettings aSettings, ICOMFloatParameter aStepSizeMultiplierCOM)
    {
        if (aSettings.AutoFocusMode == AutoFocusMode.FindRamanSignal)
        {
            aStepSizeMultiplierCOM.SetValue(aSettings.StepSizeMultiplier);
        }
    }

    private async Task<SequencerExecutionResult> executeAutofocus(bool aIgnoreWarnings, CancellationToken ct)
    {
        var dependencies = new ExecuteSequencerDependencies(
            this.activeSequencer,
            this.comParameters,
            this.parameterLocker);

        var r = await ExecuteSequencer.RunSequencerWithLock(this.autofocusString, dependencies, ct);
        // The flag comes from the settings even when UseSettings is false.
        r.SetIgnoreWarning(aIgnoreWarnings);
        return r;
    }
}
