/*
 * Tests the COM dummies and the classes that lock parameters around sequencer runs and project
 * saving. AdminActionsRecorder here hands out the length of its call list as the token.
 * FailingSaveParameters routes every bool and trigger parameter to itself, so the save trigger
 * throws and the counter flag is a plain field. The tests cover dummy sequencers and their
 * cancellation, the order of locks and unlocks in SingleSpectrum and LargeAreaScan, the stage
 * dummies, and the project savers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.FastTimeSeries;
using ElvoTra.COM.Sequencer.LaserPowerSeries;
using ElvoTra.COM.Sequencer.LineScan;
using ElvoTra.COM.Sequencer.SingleSpectrum;
using Xunit;

namespace ElvoTra.COM.Tests
{
  /// <summary>
  /// The control software's administrative channel as the parameter locker sees it: hands out
  /// lock tokens and records the calls.
  /// </summary>
  public class AdminActionsRecorder : IWITecControlAdministrativeActions
  {
    public readonly List<string> Calls = new List<string>();
    /// <summary>
    /// The token is the list length after the lock is recorded, so it equals the token count only
    /// while no unlock has come between locks: lock, unlock 1, lock gives token 3, not 2.
    /// </summary>
    public int LockSubsystems(IEnumerable<string> subSystems) { Calls.Add("lock " + string.Join(",", subSystems)); return Calls.Count; }
    public void UnlockSubsystems(int token) => Calls.Add("unlock " + token);
    public bool DisableSequencer() => true;
    public bool EnableSequencer() => true;
    public void PingOfLife() { }
  }

  /// <summary>
  /// The dummy parameters, except that the save trigger fails and the counter flag keeps its value.
  /// </summary>
  public class FailingSaveParameters : IWITecControlParameters, ICOMTriggerParameter, ICOMBoolParameter
  {
    private readonly ElvoTraControlParametersDummy dummy = new ElvoTraControlParametersDummy();
    public bool IncrementFileCounter = true;

    public Task<List<ElvoTraControlParameterDescription>> GetAllParameterDescriptions(CancellationToken ct) => dummy.GetAllParameterDescriptions(ct);
    public ICOMEnumParameter GetEnumParameter(string aParameter) => dummy.GetEnumParameter(aParameter);
    /// <summary>
    /// Every bool name resolves to this object, so the counter flag read and written by the saver
    /// is the field above.
    /// </summary>
    public ICOMBoolParameter GetBoolParameter(string aParameter) => this;
    public ICOMIntParameter GetIntParameter(string aParameter) => dummy.GetIntParameter(aParameter);
    public ICOMFloatParameter GetFloatParameter(string aParameter) => dummy.GetFloatParameter(aParameter);
    /// <summary>
    /// Every trigger name resolves to this object, so firing the save trigger throws.
    /// </summary>
    public ICOMTriggerParameter GetTriggerParameter(string aParameter) => this;
    public ICOMStringParameter GetStringParameter(string aParameter) => dummy.GetStringParameter(aParameter);
    public void ReleaseParameter(ICOMParameter aParameter) { }

    public void ExecuteTrigger() => throw new InvalidOperationException("save failed");
    public bool GetValue() => IncrementFileCounter;
    public void SetValue(bool aValue) => IncrementFileCounter = aValue;
    public string GetParameterName() => "UserParameters|AutoSaveProject|StoreProject";
    public bool IsStatusParameter() => false;
    public bool HasWriteAccess() => true;
    /// <summary>
    /// The accessors store nothing, so subscribers are never called.
    /// </summary>
    public event Action OnParameterChanged { add { } remove { } }
  }

  public class ElvoTraComDummiesTests
  {
    [Fact]
    public async Task DummySequencersReportTheirResultAndStopOnCancel()
    {
      var active = new ActiveSequencerDummyVM();
      var zMode = ZMovingModeGetterDummy.CreateTestDummy();
      var spectrum = (ISingleSpectrumSequencer)new SingleSpectrumSequencerDummy(false);
      var largeArea = new LargeAreaScanDummy(active);
      var ct = CancellationToken.None;

      // The zMode getter from CreateTestDummy holds a mode that autofocus refuses; the switch to
      // ZByMicroscope lets the later autofocus run finish.
      await Assert.ThrowsAsync<WrongZMovingModeException>(() => new AutofocusDummy(active, zMode).RunAutofocus(null, ct));
      zMode.Mode = ElvoTraControlScanTableMovingMode.ZByMicroscope;

      // This is started but awaited only later, so it runs alongside the group below.
      var measured = spectrum.MeasureSingleSpectrumGetResult(ct);
      var results = await Task.WhenAll(
        new LineScanDummy(active).RunLineScan(ct),
        largeArea.RunLargeAreaScanArea(null, ct),
        new AutofocusDummy(active, zMode).RunAutofocus(null, ct),
        ((ISpectralAutofocus)new SpectralAutofocusDummy(false)).PerformAutofocus(ct),
        new FastTimeSeriesDummy(active).Run(null, ct),
        new LaserPowerSeriesDummy(active).Run(null, ct));
      Assert.All(results, r => Assert.Equal(SequencerFinishedStatus.Finished, r.FinishedStatus));
      Assert.Equal(SequencerFinishedStatus.Finished, (await measured).SequencerExecutionResult.FinishedStatus);
      Assert.Contains("[SpectrumData]", (await measured).SpectraOrNull);

      using (var cts = new CancellationTokenSource(50))
      {
        var started = DateTime.Now;
        // The source cancels after 50 ms; both runs must end with OperationCanceledException and
        // together take less than 900 ms, so they stop on cancel instead of running to the end.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => largeArea.RunLargeAreaScanArea(null, cts.Token));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new LineScanDummy(active).RunLineScan(cts.Token));
        Assert.True(DateTime.Now - started < TimeSpan.FromMilliseconds(900));
        Assert.False(largeArea.IsRunning);
      }
    }

    [Fact]
    public async Task SingleSpectrumLocksItsSettingsAndRunsItsSequencer()
    {
      var admin = new AdminActionsRecorder();
      var singleSpectrum = new SingleSpectrum(new ActiveSequencerDummyVM(), new ElvoTraControlParametersDummy(), new ElvoTraControlParameterLocker(admin));

      var result = await singleSpectrum.RunSingleSpectrum(new SingleSpectrumSettings(0.5f, 3, true), CancellationToken.None);

      Assert.Equal(SequencerFinishedStatus.Finished, result.FinishedStatus);
      Assert.True(result.IgnoreWarning);
      // Integration time and accumulations are locked in one call with token 1 and released once
      // the run is over.
      Assert.Equal(new[] { "lock UserParameters|SequencerSingleSpectrum|IntegrationTime,UserParameters|SequencerSingleSpectrum|NrOfAccumulations", "unlock 1" }, admin.Calls);
    }

    [Fact]
    public async Task LargeAreaScanHoldsItsLocksUntilTheSequencerHasFinished()
    {
      var admin = new AdminActionsRecorder();
      // An active dummy sequencer takes a second to finish.
      var largeArea = new LargeAreaScan(new ActiveSequencerDummyVM { IsActive = true }, new ElvoTraControlParametersDummy(), new ElvoTraControlParameterLocker(admin));

      var running = largeArea.RunLargeAreaScanArea(new CenterPositionSettings(1, 2, 3), CancellationToken.None);
      // This is checked right after the start, without awaiting, so no unlock may happen while the
      // active sequencer is still running.
      Assert.DoesNotContain(admin.Calls, x => x.StartsWith("unlock"));

      // No unlock comes between the three locks, so their tokens are 1, 2 and 3.
      Assert.Equal(SequencerFinishedStatus.Finished, (await running).FinishedStatus);
      // Settings (1), geometry (2) and start trigger (3) are locked in turn and released in reverse.
      Assert.Equal(new[] { "unlock 3", "unlock 2", "unlock 1" }, admin.Calls.Skip(3));
    }

    [Fact]
    public async Task StagesMoveAndReportTheirPositions()
    {
      ISamplePositioner positioner = new SamplePositionerDummy();
      Assert.True(positioner.Lock());
      // A second Lock while the positioner is held returns false.
      Assert.False(positioner.Lock());
      await positioner.MoveTo(new SamplePositionerPosition(1, 2), CancellationToken.None);
      Assert.Equal((1d, 2d), (positioner.GetCurrentPosition().X, positioner.GetCurrentPosition().Y));

      IZStepper zStepper = new ZStepperDummy(false);
      // Unlocking a stepper that was never locked throws.
      Assert.ThrowsAny<Exception>(() => zStepper.Unlock());
      Assert.True(zStepper.Lock());
      await zStepper.MoveTo(5, CancellationToken.None);
      Assert.Equal(5, zStepper.GetCurrentZPosition());
      zStepper.Unlock();

      var tableVM = new ElvoTraControlScanTableDummyVM();
      IScanTable table = new ScanTableDummy(tableVM);
      Assert.True(table.LockAxes(true, true, true));
      await table.MoveToXYZ(10, -20, 5);
      var position = table.GetCurrentPosition();
      Assert.Equal((10d, -20d, 5d), (position.X, position.Y, position.Z));
      // When the awaited move ends, the table's view model no longer reports moving.
      Assert.False(tableVM.Moving);
      await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => table.MoveToXY(150, 0));
    }

    [Fact]
    public async Task ProjectSaversSaveAndRefuseAMissingPath()
    {
      var dummy = new ProjectSaverDummy();
      // The dummy save is started without awaiting and checked at the end of the test.
      var savedByDummy = dummy.SaveProject(new ProjectSaverSettings(ProjectSaverModes.SaveAndClear));

      var admin = new AdminActionsRecorder();
      var locker = new ElvoTraControlParameterLocker(admin);
      var parameters = new ElvoTraControlParametersDummy();
      await new ProjectSaver(parameters, locker).SaveProject(new ProjectSaverSettings(ProjectSaverModes.SaveInCurrentFile));
      // The three save parameters are locked together in one call and released after the trigger.
      Assert.Equal(new[] { "lock UserParameters|AutoSaveProject|StoreProject,UserParameters|AutoSaveProject|StoreMode,UserParameters|AutoSaveProject|IncrementFileCounter", "unlock 1" }, admin.Calls);

      var failing = new FailingSaveParameters();
      // A recorder of its own keeps this failing save out of admin.Calls; the flag must still be
      // true after the failure.
      await Assert.ThrowsAsync<InvalidOperationException>(() => new ProjectSaver(failing, new ElvoTraControlParameterLocker(new AdminActionsRecorder())).SaveProject(new ProjectSaverSettings(ProjectSaverModes.SaveInCurrentFile)));
      Assert.True(failing.IncrementFileCounter);

      IConfigureProjectSaver configure = new ConfigureProjectSaver(parameters, locker);
      Assert.Throws<NoProjectFilePathException>(() => configure.Configure(new ConfigureProjectSaverSettings(null, "p.wip", false, true)));
      // A file name of only spaces counts as missing, like the null folder above.
      Assert.Throws<NoProjectFilePathException>(() => configure.Configure(new ConfigureProjectSaverSettings("C:\\data", " ", false, true)));
      configure.Configure(new ConfigureProjectSaverSettings("C:\\data", "p.wip", true, true));
      // Eight calls in all on the shared recorder, counting the lock and unlock of the save above.
      Assert.Equal(8, admin.Calls.Count);

      await savedByDummy;
      Assert.True(dummy.IsSaved);
      Assert.Equal(ProjectSaverModes.SaveAndClear, dummy.ProjectSaverStoreModes);
    }
  }
}
