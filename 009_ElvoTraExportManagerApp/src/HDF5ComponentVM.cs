/*
 * Holds one HDF5 export component: a name, the objects selected as images and as a spectrum, and a
 * settable remove command.
 */
using ElvoTra.Base;

namespace ElvoTra.ExportManagerApp
{
  internal class HDF5ComponentVM : VMBase
  {
    public StringParameter Name { get; } = new StringParameter("Name");
    public ObjectSelectionVM Images { get; } = new ObjectSelectionVM("Selected as Image(s)");
    public ObjectSelectionVM Spectrum { get; } = new ObjectSelectionVM("Selected as Spectrum");
    public ActionCommand RemoveComponentCommand { get; set; }
  }
}
