/*
 * ParametersWithUnknownType replaces, through the interface, the dummy's parameter list with one
 * parameter of a type value that has no view model, so initializing the view must throw
 * ParameterTypeUnknownException. The main test builds the tree from the full dummy set and checks
 * the top-level order and the view model class for each parameter type. It then sets an int value
 * and waits for the view model to read the value back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;
using Xunit;

namespace ElvoTra.COM.Tests
{
  /// <summary>
  /// The dummy parameter set with one entry of a type that has no view model.
  /// </summary>
  public class ParametersWithUnknownType : ElvoTraControlParametersDummy, IWITecControlParameters
  {
    /// <summary>
    /// This is an explicit interface implementation, so only calls made through
    /// IWITecControlParameters get this list; every other member still comes from the dummy.
    /// </summary>
    Task<List<ElvoTraControlParameterDescription>> IWITecControlParameters.GetAllParameterDescriptions(CancellationToken ct) =>
      Task.FromResult(new List<ElvoTraControlParameterDescription> { new ElvoTraControlParameterDescription { ParameterName = "A|B", ParameterType = (ElvoTraParameterType)99 } });
  }

  public class ParameterViewTests
  {
    /// <summary>
    /// Walks the pipe-separated path from the root folder; a step that is not a folder fails the
    /// cast, and Single throws on a missing or repeated name.
    /// </summary>
    private static ParameterVMBase find(FolderParameterVM folder, string path) =>
      path.Split('|').Aggregate((ParameterVMBase)folder, (node, name) => ((FolderParameterVM)node).ParameterList.Single(x => x.Name == name));

    [Fact]
    public async Task ParameterViewBuildsTheTreeAndEditsAValue()
    {
      var locker = new ElvoTraControlParameterLocker(new AdminActionsRecorder());
      var vm = new ElvoTraControlParameterViewVM(new ElvoTraControlParametersDummy(), locker);
      await vm.Initilaize();

      Assert.Equal(new[] { "UserParameters", "MultiComm" }, vm.ParameterTree.ParameterList.Select(x => x.Name));
      Assert.IsType<BoolParameterVM>(find(vm.ParameterTree, "UserParameters|AutoSaveProject|BoolParameter"));
      Assert.IsType<EnumParameterVM>(find(vm.ParameterTree, "UserParameters|SequencerScanImage|ConsecutiveMode"));
      Assert.IsType<DoubleParameterVM>(find(vm.ParameterTree, "UserParameters|AutoSaveProject|FloatParameter"));
      Assert.IsType<StringParameterVM>(find(vm.ParameterTree, "UserParameters|AutoSaveProject|FileName"));
      Assert.IsType<TriggerParameterVM>(find(vm.ParameterTree, "MultiComm|MicroscopeControl|Video|AcquireVideoImage"));

      // The value is written in the background, then read back from the parameter.
      var fileNumber = (IntParameterVM)find(vm.ParameterTree, "UserParameters|AutoSaveProject|FileNumber");
      var readBack = new TaskCompletionSource<int>();
      // Only "Value" changes complete the task; the view model may raise other properties too.
      fileNumber.PropertyChanged += (s, e) => { if (e.PropertyName == "Value") readBack.TrySetResult(fileNumber.Value); };
      fileNumber.Value = 7;
      // The 5-second delay turns a value that never comes back into a failure instead of a hang.
      Assert.Same(readBack.Task, await Task.WhenAny(readBack.Task, Task.Delay(5000)));
      Assert.Equal(7, readBack.Task.Result);
      // A null error text shows that reading back the written value raised no error.
      Assert.Null(fileNumber.ErrorTextGetValue);

      var unknown = new ElvoTraControlParameterViewVM(new ParametersWithUnknownType(), locker);
      // The error comes from Initilaize, when the tree is built, not from the constructor.
      await Assert.ThrowsAsync<ParameterTypeUnknownException>(() => unknown.Initilaize());
    }
  }
}
