/*
 * Stands in for the real autofocus. It keeps the same Z moving mode check and exception, but
 * ignores the settings and runs a dummy sequence on the active sequencer with the value 1000.
 */
namespace ElvoTra.COM.Sequencer.Autofocus;

using ElvoTra.COM.ScanTable;
using System.Threading;
using System.Threading.Tasks;

public class AutofocusDummy : IAutofocus
{
    private readonly IActiveSequencer activeSequencer;
    private readonly IZMovingModeGetter zMovingModeGetter;

    public AutofocusDummy(IActiveSequencer aActiveSequencer, IZMovingModeGetter aZMovingModeGetter)
    {
        this.activeSequencer = aActiveSequencer;
        this.zMovingModeGetter = aZMovingModeGetter;
    }

    public async Task<SequencerExecutionResult> RunAutofocus(AutoFocusSettings aSettings, CancellationToken ct)
    {
        // Throws the same WrongZMovingModeException message as the real autofocus, so callers see
        // identical behaviour here.
        if (this.zMovingModeGetter.GetModeThrowIfChanged() != ElvoTraControlScanTableMovingMode.ZByMicroscope)
        {
            throw new WrongZMovingModeException("Can't execute Autofocus.\nReason: Z Moving Mode is not set to 'Z By Microscope'");
        }

        return await DummySequenceRunner.RunDummySequence(this.activeSequencer, 1000, ct);
    }
}
